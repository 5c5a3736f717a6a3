// The start program: does the engine's part. It starts the game, then reads commands from standard input, one a
// line, turns each into the click, pickup or collision a player would cause, and prints the screen after it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

public partial class Game
{
    /// <summary>
    /// This text is printed at start and is also returned in place of a screen for any command it
    /// does not list.
    /// </summary>
    public const string Commands = "commands: click NAME | level N | toggle sound|music|effects | coin | terrain | wait SECONDS";
    /// <summary>Game time that passes after every command, so that tweens and delayed messages land.</summary>
    const float SettleTime = .4f;

    public static void Main()
    {
        Game game = Start();
        Console.WriteLine(Commands);
        Console.WriteLine(game.Screen());
        // Commands are read until standard input ends, when ReadLine returns null.
        for (string line; (line = Console.ReadLine()) != null;)
            Console.WriteLine(game.Do(line));
    }

    /// <summary>Runs one command, lets the settle time pass and returns what it said and the screen.</summary>
    public string Do(string command)
    {
        // Because empty entries are removed, runs of spaces are harmless. An empty line leaves no
        // words, so FirstOrDefault gives null and falls to the default case.
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string argument = words.Length > 1 ? words[1] : "";
        string said;
        try
        {
            switch (words.FirstOrDefault())
            {
                case "click": said = Click(argument); break;
                case "level": said = ChooseLevel(argument); break;
                case "toggle": said = Switch(argument); break;
                case "coin": said = TakeCoin(); break;
                case "terrain": said = HitTerrain(); break;
                // "wait 2" lets 2 seconds pass here and SettleTime after, 2.4 seconds in all. A
                // number that will not parse throws, and the catch below reports it.
                case "wait": said = null; Engine.Run(float.Parse(argument, CultureInfo.InvariantCulture)); break;
                // An unknown command returns straight away, so no game time passes and no screen
                // is printed.
                default: return Commands;
            }
        }
        catch (Exception e)
        {
            // The inner exception is preferred because handlers run through MethodInfo.Invoke
            // arrive wrapped in another exception.
            said = "error: " + (e.InnerException ?? e).Message;
        }
        // The settle time passes even after an error, so the screen that follows reflects any work
        // done before the throw.
        Engine.Run(SettleTime);
        return (said == null ? "" : said + "\n") + Screen();
    }

    /// <summary>Shown: active, and neither it nor a parent scaled down to nothing.</summary>
    static bool Visible(Transform t)
    {
        // Only the x scale is checked, on the transform itself and on each parent up to the root.
        for (Transform p = t; p != null; p = p.parent)
            if (p.localScale.x <= 0)
                return false;
        return t.gameObject.activeInHierarchy;
    }

    /// <summary>Presses the button on the screen wired to OnButtonClick_NAME; a disabled one takes no press.</summary>
    string Click(string name)
    {
        // Restartlevel and BackToMenuFromGame exist in two windows each, so the button is picked
        // by being visible, not by name alone.
        UIButton button = UnityEngine.Object.FindObjectsOfType<UIButton>().FirstOrDefault(b => b.gameObject.name == name && Visible(b.transform));
        if (button == null)
            return "no button " + name + " on the screen";
        if (!button.isEnabled)
            return "button " + name + " is disabled";
        // The list is copied first, so a handler that changes the button's handlers does not break
        // the loop.
        foreach (Action press in button.onClick.ToArray())
            press();
        return null;
    }

    /// <summary>Clicks level button N: one whose collider is off takes no click; else its toggle flips.</summary>
    string ChooseLevel(string number)
    {
        // The level is matched by the button object's name, not by the text of its number label.
        Transform button = LevelButtons.FirstOrDefault(b => b.gameObject.name == number);
        if (button == null || !Visible(button))
            return "no level button " + number + " on the screen";
        if (!button.GetComponent<BoxCollider2D>().enabled)
            return "level button " + number + " takes no click";
        UIToggle toggle = button.GetComponent<UIToggle>();
        // The toggle is flipped before the handler runs, and the handler then receives the
        // button's object and its toggle.
        toggle.value = !toggle.value;
        UI.OnButtonClick_Choiselevel(button.gameObject, toggle);
        return null;
    }

    string Switch(string name)
    {
        UIToggle toggle = name == "sound" ? SoundToggle : name == "music" ? MusicToggle : name == "effects" ? EffectsToggle : null;
        if (toggle == null || !Visible(toggle.transform))
            return "no toggle " + name + " on the screen";
        // Setting the value runs the toggle's onChange, which calls the UIController handler wired
        // in Build.
        toggle.value = !toggle.value;
        return null;
    }

    /// <summary>
    /// This reads the grid's children at call time, so it includes any buttons added after Build.
    /// </summary>
    IEnumerable<Transform> LevelButtons => Enumerable.Range(0, LevelGrid.childCount).Select(LevelGrid.GetChild);

    UIController.WindowElement FindWindow(UIController.WINDOWTYPE type) => UI.WindowElements.First(w => w.WindowType == type);

    RCCCarControllerV2 Car => Level.ThisLevelPlayerCar.playerCar;

    /// <summary>The car drives into the nearest coin still on: it is moved there and the trigger delivered.</summary>
    string TakeCoin()
    {
        // FindObjectsOfType skips inactive objects, so coins already taken (and switched off) are
        // never chosen.
        CoinController coin = UnityEngine.Object.FindObjectsOfType<CoinController>()
            .OrderBy(c => Vector3.Distance(c.transform.position, Car.transform.position)).FirstOrDefault();
        if (!Car.gameObject.activeInHierarchy || coin == null)
            return "no coin to take";
        Car.transform.position = coin.transform.position;
        // This invokes CoinController.OnTriggerEnter with the car's collider, just as a physics
        // trigger would.
        coin.gameObject.SendMessage("OnTriggerEnter", Car.GetComponent<Collider>());
        return null;
    }

    /// <summary>The car leaves the track, its wheels off the ground, tumbles and hits the terrain.</summary>
    string HitTerrain()
    {
        if (!Car.gameObject.activeInHierarchy)
            return "no car on the track";
        WheelCollider[] wheels = { Car.FrontLeftWheelCollider, Car.FrontRightWheelCollider, Car.RearLeftWheelCollider, Car.RearRightWheelCollider };
        // The wheels read as off the ground for the 0.2 seconds run below, so scripts that check
        // isGrounded see the car airborne.
        foreach (WheelCollider wheel in wheels)
            wheel.isGrounded = false;
        Car.transform.position += new Vector3(15, -6, 0);
        Car.transform.localEulerAngles = new Vector3(30, Car.transform.localEulerAngles.y + 70, 80);
        Engine.Run(.2f);
        // TerrainTouchController answers this by sending "OnTerrainTouch" with the car's object.
        Terrain.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = Car.gameObject });
        // The wheels are grounded again once the collision has been delivered.
        foreach (WheelCollider wheel in wheels)
            wheel.isGrounded = true;
        return null;
    }

    public string Screen()
    {
        var screen = new StringBuilder();
        // Windows are listed in the order of UI.WindowElements.
        screen.AppendLine("windows: " + string.Join(" ", UI.WindowElements.Where(w => Visible(w.WindowTransform)).Select(w => w.WindowType)));
        UIController.WindowElement levelMenu = FindWindow(UIController.WINDOWTYPE.LEVELMENU), levelDone = FindWindow(UIController.WINDOWTYPE.LEVELDONEMENU);
        if (Visible(levelMenu.WindowTransform))
        {
            // Each entry reads like "2 open**": the label of the last child, locked or open from
            // child 0, and one star for each of children 3 to 5 that is active with the sprite
            // star_menu1.
            var buttons = LevelButtons.Select(b =>
                b.GetChild(b.childCount - 1).GetComponent<UILabel>().text + (b.GetChild(0).gameObject.activeSelf ? " locked" : " open")
                + new string('*', Enumerable.Range(3, 3).Count(i => b.GetChild(i).gameObject.activeSelf && b.GetChild(i).GetComponent<UISprite>().spriteName == "star_menu1")));
            // Element 1 of the level menu's window element is the Playlevel button.
            screen.AppendLine("levels: " + string.Join(", ", buttons) + "; play " + (levelMenu.SpecificUIElements[1].GetComponent<UIButton>().isEnabled ? "enabled" : "disabled"));
        }
        if (Visible(FindWindow(UIController.WINDOWTYPE.HUD).WindowTransform))
            screen.AppendLine($"hud: time {UI.HUDElementsObject.HUDLabelTime.text}, score {UI.HUDElementsObject.HUDLabelScore.text}, target {UI.HUDElementsObject.TargetLabel.text}");
        if (Visible(levelDone.WindowTransform))
            screen.AppendLine($"level done: score {levelDone.SpecificUIElements[0].GetComponent<UILabel>().text}, time {levelDone.SpecificUIElements[1].GetComponent<UILabel>().text}, stars "
                + Enumerable.Range(0, 3).Count(i => levelDone.SpecificUIElements[2].GetChild(i).GetComponent<UISprite>().spriteName == "star_menu1"));
        string OnOff(bool on) => on ? "on" : "off";
        screen.AppendLine($"side menu: sound {OnOff(SoundToggle.value)}, music {OnOff(MusicToggle.value)}, effects {OnOff(EffectsToggle.value)}");
        // The invariant formatting keeps decimal points as "." in these numbers, whatever the
        // machine's culture.
        screen.AppendLine(FormattableString.Invariant($"settings: volume {AudioListener.volume}, music {(Level.GetComponent<AudioSource>().mute ? "muted" : "playing")}, ")
            + $"lens dirt {OnOff(Settings.lensDirtnessEffect.enabled)}, rgb split {OnOff(Settings.RGBSplitEffect.enabled)}, additional effects {OnOff(Settings.AdditionalEffects.All(e => e.enabled))}, "
            + FormattableString.Invariant($"quality {QualitySettings.GetQualityLevel()}, frame rate {Application.targetFrameRate}, scenery skip chance {Terrain.randomSkipChance}"));
        if (Car.gameObject.activeInHierarchy)
            screen.AppendLine($"car: position {Car.transform.position}, rotation {Car.transform.localEulerAngles}");
        // Only the batcher's first child, the first group made by CombineMeshes, is counted.
        int batched = Batcher.transform.childCount > 0 ? Batcher.transform.GetChild(0).childCount : 0;
        screen.Append($"world: tracks {GameObject.FindGameObjectsWithTag("Track").Length}, template {(Level.ThisLevelTrack.LevelTrack.gameObject.activeSelf ? "shown" : "hidden")}, "
            + $"coins left {UnityEngine.Object.FindObjectsOfType<CoinController>().Length}, scenery {GameObject.FindGameObjectsWithTag("EnviromentPrefab").Length} ({batched} under the batcher)");
        return screen.ToString();
    }
}
