// The start program's scene: builds in code the scene that the game's scripts expect, as the engine would load it
// (every field set before the first Awake), and runs its first frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.ootii.Messages;
using UnityEngine;

public partial class Game
{
    /// <summary>
    /// Handles to the scene's controllers and widgets, kept so that the commands in Program.cs and
    /// Screen can reach them directly instead of searching the scene.
    /// </summary>
    public UIController UI;
    public PlayerController Player;
    public LevelController Level;
    public SettingsEffectController Settings;
    public TerrainPrefabController Terrain;
    public RuntimeMeshBatcherController Batcher;
    public Transform LevelGrid;
    public UIToggle SoundToggle, MusicToggle, EffectsToggle;

    /// <summary>Starts the game afresh: a new scene on the saved profile, run until its menus show.</summary>
    public static Game Start()
    {
        // The engine is reset before the dispatcher is cleared and the new scene is built, so
        // nothing from an earlier start lingers. Engine.Run takes seconds of game time here as it
        // does for SettleTime and wait, so one second passes before the game is handed back.
        Engine.Reset();
        // This drops the old scene's listeners and held messages before the new scene's scripts
        // register theirs; otherwise handlers of a dead scene would still be called.
        MessageDispatcher.ClearListeners();
        var game = new Game();
        game.Build();
        Engine.Run(1);
        return game;
    }

    void Build()
    {
        // The root stays inactive until the end of Build, so no component added beneath it runs
        // Awake before every field below is set.
        GameObject scene = new GameObject("Scene");
        scene.SetActive(false);
        Transform root = scene.transform;

        UI = Add<UIController>(root, "UI Root");
        Transform ui = UI.transform;
        // Window makes an inactive child, so every window starts hidden until UIController shows
        // it.
        Transform mainMenu = Window(ui, "MainMenu");
        // A button's name picks its handler: "Start" is wired to UIController.OnButtonClick_Start.
        Button(mainMenu, "Start");

        Transform pause = Window(ui, "Pause");
        Button(pause, "Resume");
        Button(pause, "Restartlevel");
        Button(pause, "BackToMenuFromGame");

        Transform sideMenu = Window(ui, "SideMenu");
        // Each toggle starts on and calls the given UIController handler with itself whenever its
        // value changes.
        SoundToggle = Toggle(sideMenu, "SoundToggle", UI.OnButtonClick_SoundToggle);
        MusicToggle = Toggle(sideMenu, "MusicToggle", UI.OnButtonClick_MusicToggle);
        EffectsToggle = Toggle(sideMenu, "EffectsToggle", UI.OnButtonClick_EffectsToggle);
        foreach (string name in new[] { "FB", "Twi", "Music", "Sound" })
            Button(sideMenu, name);

        Transform levelMenu = Window(ui, "LevelMenu");
        LevelGrid = Add<UIGrid>(levelMenu, "Grid").transform;
        // The first level button; UIController clones it into ten. Its last child is the number label.
        Transform first = Child(LevelGrid, "1").transform;
        first.gameObject.AddComponent<BoxCollider2D>();
        first.gameObject.AddComponent<UIToggle>();
        // The child order is read by Screen: child 0 (Locked) marks a locked level, children 3 to
        // 5 are the stars, and the Number label added last is the last child.
        foreach (string name in new[] { "Locked", "Unlocked", "Frame", "Star1", "Star2", "Star3" })
            Add<UISprite>(first, name).gameObject.SetActive(!name.StartsWith("Star"));
        Label(first, "Number", "1");
        // The Playlevel transform is kept because it becomes element 1 of the level menu's window
        // element, which Screen uses to report whether play is enabled.
        Transform play = Button(levelMenu, "Playlevel");
        Button(levelMenu, "BackToMenu");

        Transform levelDone = Window(ui, "LevelDone");
        // Score, Time and Stars become elements 0, 1 and 2 of the LEVELDONEMENU window element, in
        // that order, and Screen reads them by those indexes.
        Transform doneScore = Add<UILabel>(levelDone, "Score").transform;
        Transform doneTime = Add<UILabel>(levelDone, "Time").transform;
        Transform doneStars = Child(levelDone, "Stars").transform;
        for (int i = 1; i <= 3; i++)
            Add<UISprite>(doneStars, "Star" + i);
        Button(levelDone, "ContinuePlaylevel");
        Button(levelDone, "Restartlevel");
        Button(levelDone, "BackToMenuFromGame");

        Transform hud = Window(ui, "HUD");
        Transform levelTitle = Add<UILabel>(hud, "LevelTitle").transform;
        // With a zero scale the title counts as not visible to Visible until something scales it
        // up.
        levelTitle.localScale = Vector3.zero;
        UI.HUDElementsObject = new UIController.HUDElements
        {
            HUDLabelTime = Label(hud, "Time", "00:00:00"),
            HUDLabelScore = Label(hud, "Score", "000000000"),
            TargetLabel = Add<UILabel>(hud, "Target"),
            TargetText = "Collect every coin"
        };
        Button(hud, "Pause");

        Transform loading = Window(ui, "Loading");
        UI.WindowsOptions = new UIController.WindowAnimationOptions();
        // These window elements are the list of windows that Screen reports, in this order;
        // FindWindow looks an element up here by its type.
        UI.WindowElements = new[]
        {
            WindowElement(UIController.WINDOWTYPE.MAINMENU, mainMenu),
            WindowElement(UIController.WINDOWTYPE.PAUSE, pause),
            WindowElement(UIController.WINDOWTYPE.SIDEMENU, sideMenu, SoundToggle.transform),
            WindowElement(UIController.WINDOWTYPE.LEVELMENU, levelMenu, LevelGrid, play),
            WindowElement(UIController.WINDOWTYPE.LEVELDONEMENU, levelDone, doneScore, doneTime, doneStars),
            WindowElement(UIController.WINDOWTYPE.HUD, hud, levelTitle),
            WindowElement(UIController.WINDOWTYPE.LOADING, loading),
        };

        Player = Add<PlayerController>(root, "Player");

        Level = Add<LevelController>(root, "Level");
        Level.gameObject.AddComponent<AudioSource>();
        TrackBuildR template = Add<TrackBuildR>(Level.transform, "TrackTemplate");
        // The coin prefab is worth 100 points and carries a collider, as CoinController's trigger
        // needs.
        GameObject coin = new GameObject("Coin", true);
        coin.AddComponent<CoinController>().points = 100;
        coin.AddComponent<SphereCollider>();
        Level.ThisLevelTrack = new LevelController.TrackContainer { LevelTrack = template, PrizePrefab = coin.transform, TargetTime = 5 };
        // This builds one track container for each level from 1 to
        // PlayerController.LEVELAMOUNTACTIVE, passing each level number to LevelTracks.
        Level.ThisLevelXMLTracks = Enumerable.Range(1, PlayerController.LEVELAMOUNTACTIVE).Select(LevelTracks).ToArray();

        // The car starts inactive; TakeCoin, HitTerrain and Screen only act on it once something
        // activates it.
        GameObject car = Child(root, "Car", false);
        RCCCarControllerV2 carController = car.AddComponent<RCCCarControllerV2>();
        // This plain collider is what TakeCoin hands to the coin's OnTriggerEnter; since it sits
        // on the same object as RCCCarControllerV2, the coin's check passes.
        car.AddComponent<Collider>();
        WheelCollider Wheel(string name) => Add<WheelCollider>(car.transform, name);
        carController.FrontLeftWheelCollider = Wheel("FrontLeftWheel");
        carController.FrontRightWheelCollider = Wheel("FrontRightWheel");
        carController.RearLeftWheelCollider = Wheel("RearLeftWheel");
        carController.RearRightWheelCollider = Wheel("RearRightWheel");
        RCCCarCamera carCamera = Add<RCCCarCamera>(root, "Camera");
        carCamera.transform.position = new Vector3(0, 30, -60);
        Level.ThisLevelPlayerCar = new LevelController.CarContainer { playerCar = carController, playerCarCamera = carCamera };

        Settings = Add<SettingsEffectController>(root, "Settings");
        Settings.lensDirtnessEffect = carCamera.gameObject.AddComponent<LensDirtiness>();
        Settings.RGBSplitEffect = carCamera.gameObject.AddComponent<CC_RGBSplit>();
        // Screen reports these additional effects as on only when both are enabled.
        Settings.AdditionalEffects = new[] { carCamera.gameObject.AddComponent<CC_Base>(), carCamera.gameObject.AddComponent<CC_Base>() };
        Settings.DirectionalLight = Add<Light>(root, "Directional Light");

        Terrain = Add<TerrainPrefabController>(root, "Terrain");
        Terrain.TerrainObject = Terrain.gameObject.AddComponent<Terrain>();
        Terrain.gameObject.AddComponent<TerrainTouchController>();
        // Following GFGrid's rule of size cells to each side, spacing apart, the grid at (-150, 0,
        // 100) reaches 6 × 20 = 120 each way: x from -270 to -30 and z from -20 to 220.
        Terrain.TerrainRectField = new[] { Grid(Terrain.transform, new Vector3(-150, 0, 100)), Grid(Terrain.transform, new Vector3(150, 0, 100)) };
        Terrain.TileSize = 3;
        // The mask holds only the bit of the layer named "Track".
        Terrain.checkForIntersection = new LayerMask { value = 1 << LayerMask.NameToLayer("Track") };
        // Both scenery prefabs carry the EnviromentPrefab tag, which the batcher and Screen both
        // search for.
        Terrain.Prefabs = new List<GameObject> { Scenery("Tree"), Scenery("Rock") };
        Level.TerrainPrefabController = Terrain;

        Batcher = Add<RuntimeMeshBatcherController>(root, "Batcher");
        // Activating the root runs Awake on every component built above, now that all their fields
        // are set.
        scene.SetActive(true);
    }

    /// <summary>Every XML track of a level: Levels/levelN, then Levels/levelN_2 and on while there are more.</summary>
    static LevelController.TrackPrefabsContainer LevelTracks(int level)
    {
        var tracks = new List<TextAsset>();
        // Loading stops at the first missing file, where Resources.Load gives null and the pattern
        // fails. For level 3 with files level3 and level3_2 this yields two tracks; if level3
        // itself is missing, the array is empty even when level3_2 exists.
        for (int k = 1; Resources.Load("Levels/level" + level + (k > 1 ? "_" + k : ""), typeof(TextAsset)) is TextAsset xml; k++)
            tracks.Add(xml);
        return new LevelController.TrackPrefabsContainer { levelNumber = level, LevelTrack = tracks.ToArray() };
    }

    static GameObject Child(Transform parent, string name, bool active = true)
    {
        GameObject child = new GameObject(name);
        child.transform.parent = parent;
        child.SetActive(active);
        return child;
    }

    /// <summary>
    /// This creates the child (active by default) and returns the new component.
    /// </summary>
    static T Add<T>(Transform parent, string name) where T : Component, new() => Child(parent, name).AddComponent<T>();

    static UILabel Label(Transform parent, string name, string text)
    {
        UILabel label = Add<UILabel>(parent, name);
        label.text = text;
        return label;
    }

    static Transform Window(Transform parent, string name) => Child(parent, name, false).transform;

    /// <summary>
    /// Each element takes its name from the window object, and the trailing transforms become its
    /// SpecificUIElements in the order they are given.
    /// </summary>
    static UIController.WindowElement WindowElement(UIController.WINDOWTYPE type, Transform window, params Transform[] elements) =>
        new UIController.WindowElement { name = window.gameObject.name, WindowTransform = window, WindowType = type, SpecificUIElements = elements };

    /// <summary>A button named after the UIController method it is wired to, OnButtonClick_NAME.</summary>
    Transform Button(Transform parent, string name)
    {
        // The method is looked up once at build time, as a public method of UIController.
        MethodInfo method = typeof(UIController).GetMethod("OnButtonClick_" + name);
        UIButton button = Add<UIButton>(parent, name);
        // At click time the method runs on UI with each of its parameters' default values, so a
        // handler with only optional parameters is called with their defaults.
        button.onClick.Add(() => method.Invoke(UI, method.GetParameters().Select(p => p.DefaultValue).ToArray()));
        return button.transform;
    }

    static UIToggle Toggle(Transform parent, string name, Action<UIToggle> handler)
    {
        UIToggle toggle = Add<UIToggle>(parent, name);
        // The value is set before the handler is added, so building the toggle does not call the
        // UIController handler.
        toggle.value = true;
        toggle.onChange.Add(() => handler(toggle));
        return toggle;
    }

    static GFGrid Grid(Transform terrain, Vector3 position)
    {
        GFGrid grid = Add<GFGrid>(terrain, "Grid");
        grid.transform.position = position;
        grid.size = new Vector3(6, 0, 6);
        grid.spacing = new Vector3(20, 1, 20);
        return grid;
    }

    static GameObject Scenery(string name) => new GameObject(name, true) { tag = "EnviromentPrefab" };
}
