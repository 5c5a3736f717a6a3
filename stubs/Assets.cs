// Stand-ins for the other outside assets of the game's scripts, with only the members they call:
// RCC's car and camera (car physics is not rebuilt), Grid Framework's grid, the Colorful and LensDirtiness image
// effects (the renderer's: plain components), and PlayerPrefsX (a small working replacement over PlayerPrefs).
using System;
using System.Linq;
using UnityEngine;

public class RCCCarControllerV2 : MonoBehaviour
{
    public float speed;
    public WheelCollider FrontLeftWheelCollider, FrontRightWheelCollider, RearLeftWheelCollider, RearRightWheelCollider;

    public void ResetAll() => speed = 0;
}

public class RCCCarCamera : MonoBehaviour { }

/// <summary>A grid of size cells to each side of its object, spacing apart.</summary>
public class GFGrid : MonoBehaviour
{
    public Vector3 size = Vector3.one;
    public Vector3 spacing = Vector3.one;

    public Vector3 GridToWorld(Vector3 gridPoint) => transform.position + new Vector3(gridPoint.x * spacing.x, gridPoint.y * spacing.y, gridPoint.z * spacing.z);
}

public class CC_Base : MonoBehaviour { }
public class CC_RGBSplit : CC_Base { }
public class LensDirtiness : MonoBehaviour { }

public static class PlayerPrefsX
{
    public static int[] GetIntArray(string key) => PlayerPrefs.GetString(key).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray();
    public static void SetIntArray(string key, int[] value) => PlayerPrefs.SetString(key, string.Join(",", value));
    public static bool GetBool(string key) => PlayerPrefs.GetString(key) == "1";
    public static void SetBool(string key, bool value) => PlayerPrefs.SetString(key, value ? "1" : "0");
}
