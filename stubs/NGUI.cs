// Stand-in for NGUI, the UI library of the game's scripts: a small working replacement with only the members that
// the scripts and the start program call.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text = "";
}

public class UISprite : MonoBehaviour
{
    public string spriteName = "";
}

public class UIButton : MonoBehaviour
{
    public bool isEnabled = true;
    /// <summary>What a press of the button runs.</summary>
    public List<Action> onClick = new List<Action>();
}

public class UIToggle : MonoBehaviour
{
    /// <summary>Runs whenever the value changes, also when code sets it.</summary>
    public List<Action> onChange = new List<Action>();
    bool state;

    public bool value
    {
        get => state;
        set
        {
            if (state == value)
                return;
            state = value;
            foreach (Action handler in onChange.ToArray())
                handler();
        }
    }
}

/// <summary>Lays its children out in rows of maxPerLine cells.</summary>
public class UIGrid : MonoBehaviour
{
    public int maxPerLine = 5;
    public float cellWidth = 100, cellHeight = 100;

    public void Reposition()
    {
        for (int i = 0; i < transform.childCount; i++)
            transform.GetChild(i).position = transform.position + new Vector3(i % maxPerLine * cellWidth, -(i / maxPerLine) * cellHeight, 0);
    }
}

/// <summary>
/// Plays from the start each frame after its delay; a Once tween switches itself off at the end and then runs its
/// finish handlers, which may restart it or clear the list; a PingPong tween goes back and forth and never ends.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, PingPong }
    public enum Method { Linear, EaseInOut }

    public Style style;
    public Method method;
    public float duration = 1;
    public float delay;
    public List<Action> onFinished = new List<Action>();
    float factor, startTime;
    bool begun;

    public void AddOnFinished(Action handler) => onFinished.Add(handler);

    public void PlayForward()
    {
        factor = 0;
        begun = false;
        enabled = true;
    }

    void Update()
    {
        if (!begun)
        {
            begun = true;
            startTime = Time.time + delay;
        }
        if (Time.time < startTime)
            return;
        factor += duration > 0 ? Time.deltaTime / duration : 1;
        float f = style == Style.PingPong ? 1 - Math.Abs(1 - factor % 2) : Math.Min(factor, 1);
        Sample(method == Method.EaseInOut ? f * f * (3 - 2 * f) : f);
        if (style == Style.Once && factor >= 1)
        {
            enabled = false;
            foreach (Action handler in onFinished.ToArray())
                handler();
        }
    }

    protected abstract void Sample(float f);
}

public class TweenScale : UITweener
{
    public Vector3 from, to;

    protected override void Sample(float f) => transform.localScale = from + (to - from) * f;

    /// <summary>Scales the object from its present scale to the given one, reusing the object's tween.</summary>
    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale tween = go.GetComponent<TweenScale>() ?? go.AddComponent<TweenScale>();
        tween.from = go.transform.localScale;
        tween.to = scale;
        tween.duration = duration;
        tween.PlayForward();
        return tween;
    }
}
