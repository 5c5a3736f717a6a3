/*
 * Runs one level of the driving game through message events. On OnLevelStart it clones the
 * template track once for every XML asset listed for the level number, scatters coins along each
 * clone, places the car at the first point of the last track built, spawns scenery and starts the
 * clock. While the level runs, FixedUpdate sends a one-second OnLevelTimeUpdate tick, records
 * recent positions where all four wheels are grounded and reports the nearest active coin.
 * OnCoinPickUp counts coins down and sends OnLevelComplete at zero, and OnTerrainTouch puts the
 * car back at the oldest stored position. OnLevelEnd either tears the level down to the menu
 * camera or respawns the coins and the car on the same tracks.
 */
using UnityEngine;
using com.ootii.Messages;
using System.Collections.Generic;

public class LevelController : MonoBehaviour
{
    public int levelNumber;
    /// <summary>
    /// When set, OnLevelStart keeps the inspector's levelNumber instead of taking the number from
    /// the message data.
    /// </summary>
    public bool OverrideLevelInEditor;
    /// <summary>
    /// Template track plus coin and timing settings. LevelTrack is cloned for every generated track
    /// and PrizePrefab is the coin. TargetTime grows by TargetTimeStepPerLength times the track
    /// length for each track. trackCoinStep is the coin spacing in normalized track position, and
    /// trackCoinSkipProb is the chance that a coin slot is skipped.
    /// </summary>
    [System.Serializable]
    public class TrackContainer
    {
        public TrackBuildR LevelTrack;
        public Transform PrizePrefab;
        public int TargetTime;
        public float TargetTimeStepPerLength = .075f;
        public float trackCoinStep = .075f;
        public float trackCoinSkipProb;
    }

    /// <summary>
    /// Maps a level number to XML text assets, each built into its own track; several entries with
    /// the same number all contribute tracks.
    /// </summary>
    [System.Serializable]
    public class TrackPrefabsContainer
    {
        public int levelNumber;
        public TextAsset[] LevelTrack;
    }

    [System.Serializable]
    public class CarContainer
    {
        public RCCCarControllerV2 playerCar;
        public RCCCarCamera playerCarCamera;
    }

    public TrackContainer ThisLevelTrack;
    public TrackPrefabsContainer[] ThisLevelXMLTracks;
    public CarContainer ThisLevelPlayerCar;
    public TerrainPrefabController TerrainPrefabController;
    private WheelHit h;
    /// <summary>
    /// Holds at most 21 positions, because one is dequeued only when more than 20 are already
    /// stored, before the next is enqueued.
    /// </summary>
    private Queue<Vector3> lastGoodPositions; //safe positions on track
    private Transform carTransform;
    private float ourTime;
    private float prevourTime;
    /// <summary>
    /// The scene's original TargetTime, restored before each generation or restart because
    /// ProcessTrackWithCoins adds to ThisLevelTrack.TargetTime for every track.
    /// </summary>
    private int sceneTargetTime;

    /// <summary>
    /// Gates FixedUpdate. It is set by GenerateEnviroment and RestartTrack, and cleared on unload
    /// and on level completion.
    /// </summary>
    bool isStartedTrack;
    /// <summary>
    /// Coins still to collect: incremented for every spawned coin and decremented by each
    /// OnCoinPickUp message.
    /// </summary>
    int coinsAmountOnLevel;
    List<Transform> coinsOnLevel;
    Transform mostCloseCoin;
    List<TrackBuildR> tracksOnLevel;
    /// <summary>
    /// Camera pose captured in Start, before any level loads, and restored when the level is
    /// unloaded to the menu.
    /// </summary>
    Vector3 cameraMenuPos;
    Vector3 cameraRotPos;
    Vector3 worldPosTrack;
    /// <summary>
    /// Captures the scene TargetTime before any track adds to it, then subscribes to the six level,
    /// sound and music messages handled below.
    /// </summary>
    private void Awake()
    {
        isStartedTrack = false;
        lastGoodPositions = new Queue<Vector3>();
        prevourTime = ourTime = 0;
        coinsOnLevel = new List<Transform>();
        sceneTargetTime = ThisLevelTrack.TargetTime;
        MessageDispatcher.AddListener("OnCoinPickUp", OnCoinPickUp, true);
        MessageDispatcher.AddListener("OnTerrainTouch", OnTerrainTouch, true);
        MessageDispatcher.AddListener("OnLevelStart", OnLevelStart, true);
        MessageDispatcher.AddListener("OnLevelEnd", OnLevelEnd, true);
        MessageDispatcher.AddListener("OnSoundUpdate", OnSoundUpdate, true);
        MessageDispatcher.AddListener("OnMusicUpdate", OnMusicUpdate, true);
    }    

    // Use this for initialization
    void Start()
    {
        cameraMenuPos = ThisLevelPlayerCar.playerCarCamera.transform.position;
        cameraRotPos = ThisLevelPlayerCar.playerCarCamera.transform.localEulerAngles;
    }

    void FixedUpdate()
    {
        if (!isStartedTrack)
            return;

        // Time.fixedTime counts seconds since start. At the first fixed step more than one second
        // after the mark, one second is reported and the mark moves to now, so with 0.02 s steps a
        // tick comes every 1.02 s.
        ourTime = Time.fixedTime;
        if (ourTime-prevourTime>1)
        {
            MessageDispatcher.SendMessage(this, "OnLevelTimeUpdate", 1, 0);
            prevourTime = ourTime;
        }        

        CheckForCarPosition();
    }

    private void LoadTrackByLevel()
    {
        GenerateTracksByLevelNumber(levelNumber);
    }

    /// <summary>
    /// Stops the level and hides the car and camera; coins are destroyed in both modes. Without a
    /// restart it destroys the Track-tagged clones, clears the scenery, restores the menu camera
    /// and reactivates the template. With a restart it reuses the tracks already built, through
    /// RestartTrack.
    /// </summary>
    private void UnloadTrack(bool isRestart)
    {
        isStartedTrack = false;
        ThisLevelPlayerCar.playerCar.gameObject.SetActive(false);
        ThisLevelPlayerCar.playerCarCamera.enabled = false;
        //DESTROY ALL COINS        
        foreach (Transform t in new List<Transform>(coinsOnLevel))
            if (t != null)
                Destroy(t.gameObject);

        if (!isRestart)
        {
            // Clones are tagged Track in GenerateTracksByLevelNumber. FindGameObjectsWithTag
            // returns only active objects, and the template is inactive at this point.
            foreach (var item in GameObject.FindGameObjectsWithTag("Track"))
                Destroy(item);
            TerrainPrefabController.ClearEnviroment();
            ThisLevelPlayerCar.playerCarCamera.transform.position = cameraMenuPos;
            ThisLevelPlayerCar.playerCarCamera.transform.localEulerAngles = cameraRotPos;
            ThisLevelTrack.LevelTrack.gameObject.SetActive(true);
        }
        else
        {
            RestartTrack();
        }
    }

    /// <summary>
    /// Respawns the level on the tracks in tracksOnLevel. The car goes 5 units above the first
    /// point of the last track, facing that track's start direction. Coin state and TargetTime are
    /// reset, and coins are regenerated for every track. tracksOnLevel must already hold at least
    /// one track from an earlier generation.
    /// </summary>
    private void RestartTrack()
    {
        ThisLevelPlayerCar.playerCar.gameObject.SetActive(true);
        ThisLevelPlayerCar.playerCarCamera.enabled = true;
        SetPlayerCarStartPosition(new Vector3(0, 5, -150), Vector3.zero);
        SetPlayerCarStartPosition(tracksOnLevel[tracksOnLevel.Count - 1].track.points[0].worldPosition+new Vector3(0,5,0), tracksOnLevel[tracksOnLevel.Count - 1].track.GetTrackDirection(0));
        coinsOnLevel.Clear();
        lastGoodPositions.Clear();
        this.coinsAmountOnLevel = 0;
        // Reset before ProcessTrackWithCoins adds each track's time again; otherwise the target
        // would grow with every restart.
        ThisLevelTrack.TargetTime = sceneTargetTime;
        foreach (var track in tracksOnLevel)
        {
            ProcessTrackWithCoins(track);
        }
        // Restarts the one-second tick from now, so the first tick comes one second into the run.
        prevourTime = Time.fixedTime;
        isStartedTrack = true;
    }
    /// <summary>
    /// Clones the template once per XML asset of every entry whose levelNumber matches, so several
    /// matching entries add up. Each clone gets its coins right after it is built. If no entry
    /// matches, no track is made and the car is not moved, but scenery is still generated and the
    /// level starts.
    /// </summary>
    private void GenerateTracksByLevelNumber(int lvl)
    {
        if (tracksOnLevel==null)
            tracksOnLevel = new List<TrackBuildR>();
        else
        {
            tracksOnLevel.Clear();
        }
        coinsOnLevel.Clear();
        lastGoodPositions.Clear();
        this.coinsAmountOnLevel = 0;
        ThisLevelTrack.TargetTime = sceneTargetTime;

        TrackBuildR track = null;
        foreach (var item in ThisLevelXMLTracks)
        {
            if (item.levelNumber==lvl)
            {
                foreach (var track_item in item.LevelTrack)
                {
                    track = Instantiate(ThisLevelTrack.LevelTrack);
                    track.FromXML(string.Empty, track_item.text);
                    // Roof, wall and boundary heights are zeroed on the clone before
                    // ForceFullRecalculation, so the rebuilt track uses them.
                    track.track.includeColliderRoof = false;
                    track.track.trackColliderWallHeight = 0;

                    for (int i = 0; i < track.track.points.Length; i++)
                    {
                        track.track.points[i].boundaryHeight = 0;
                    }

                    track.gameObject.SetActive(true);
                    track.ForceFullRecalculation();
                    // Layer is set before ProcessTrackWithCoins, whose raycasts only hit the Track
                    // layer.
                    track.gameObject.layer = LayerMask.NameToLayer("Track");
                    track.gameObject.tag = "Track";
                    
                    tracksOnLevel.Add(track);
                    ProcessTrackWithCoins(track);
                }
            }
        }
        // track holds the last clone built, so the car starts on the last track of the last
        // matching entry.
        if (track!=null)
            SetPlayerCarStartPosition(track.track.points[0].worldPosition + new Vector3(0, 5, 0), track.track.GetTrackDirection(0));
        // Template hidden so only the clones take part in play; UnloadTrack reactivates it.
        ThisLevelTrack.LevelTrack.gameObject.SetActive(false);
        GenerateEnviroment();
    }
    /// <summary>
    /// Loads Resources/Levels/level plus the number into the template track itself, rather than
    /// into clones.
    /// </summary>
    private void LoadTrackByLevelNumber (int levelnumber)
    {
        ThisLevelTrack.LevelTrack.Clear();
        string ourLevelText;
        TextAsset file;
        string ourfilename = "level"+levelnumber.ToString();
        file = (TextAsset)Resources.Load("Levels/" + ourfilename.Replace(".txt", string.Empty), typeof(TextAsset));
        ourLevelText = file.text;

        if (ourLevelText != string.Empty)
        {
            ThisLevelTrack.LevelTrack.FromXML(string.Empty, ourLevelText);

            ThisLevelTrack.LevelTrack.gameObject.layer = LayerMask.NameToLayer("Track");
            ThisLevelTrack.LevelTrack.ForceFullRecalculation();
        }
    }

    /// <summary>
    /// Final step of generation: scenery first, then the car and camera are enabled and the clock
    /// starts from now.
    /// </summary>
    private void GenerateEnviroment()
    {
        TerrainPrefabController.GenerateEnviromentObject();
        ThisLevelPlayerCar.playerCar.gameObject.SetActive(true);

        ThisLevelPlayerCar.playerCarCamera.enabled = true;
        prevourTime = Time.fixedTime;
        isStartedTrack = true;
    }
    /// <summary>
    /// Walks normalized positions from 0.2 to 0.8 in trackCoinStep steps. With a step of 0.075 that
    /// gives 0.2, 0.275 and so on up to 0.8: nine slots, though float rounding can drop the last
    /// one. Each slot is skipped with probability trackCoinSkipProb. Otherwise a point 1.25 units
    /// above the track is probed with raycasts on the Track layer to choose the coin's offset.
    /// Finally it adds floor(TargetTimeStepPerLength × trackLength) to TargetTime; for example,
    /// 0.075 × 1000 adds 75.
    /// </summary>
    private void ProcessTrackWithCoins(TrackBuildR track)
    {
        // GetTrackPosition is added to the track's world position, so its result is treated as
        // relative to the track object.
        worldPosTrack = track.transform.position;
        var pos = .25f;
        var step = ThisLevelTrack.trackCoinStep;
        Vector3 spawnPosition = Vector3.zero;
        float coinspawnrandom = 0;
        // Reseeding with the frame count means tracks processed in the same frame get the same
        // random sequence.
        Random.seed = Time.frameCount;
        
        pos = 0.2f;
        for (; pos <= .8f; pos += step)
        {
            coinspawnrandom = Random.Range(0f,1f);
            if (coinspawnrandom<ThisLevelTrack.trackCoinSkipProb)            
                continue;            

            spawnPosition = worldPosTrack+track.track.GetTrackPosition(pos) + new Vector3(0, 1.25f, 0);
            //check for track below coin
            if (Physics.Raycast(spawnPosition, Vector3.down, 2, 1 << LayerMask.NameToLayer("Track")))
            {
                // Track lies within 2 units below. If there is also track within 4 units to the
                // left or right, the coin is lowered to the sampled track point and its collider
                // radius is doubled. Otherwise it floats 2 units above that point (1.25 + 0.75).
                Transform coin = null;
                //check for track left
                if (Physics.Raycast(spawnPosition, Vector3.left, 4, 1 << LayerMask.NameToLayer("Track")))
                {
                    coin = Instantiate(ThisLevelTrack.PrizePrefab, spawnPosition + new Vector3(0, -1.25f, 0), ThisLevelTrack.PrizePrefab.rotation);
                    coin.gameObject.name = "coin_LeftDown" + spawnPosition.ToString();
                    coinsAmountOnLevel++;
                    coinsOnLevel.Add(coin);
                    coin.GetComponent<SphereCollider>().radius *= 2;
                }
                //check for track right
                else if (Physics.Raycast(spawnPosition, Vector3.right, 4, 1 << LayerMask.NameToLayer("Track")))
                {
                    coin = Instantiate(ThisLevelTrack.PrizePrefab, spawnPosition + new Vector3(0, -1.25f, 0), ThisLevelTrack.PrizePrefab.rotation);
                    coin.gameObject.name = "coin_RightDown" + spawnPosition.ToString();
                    coinsAmountOnLevel++;
                    coinsOnLevel.Add(coin);
                    coin.GetComponent<SphereCollider>().radius *= 2;
                }
                else
                {
                    //default coin spawn
                    coin = Instantiate(ThisLevelTrack.PrizePrefab, spawnPosition + new Vector3(0, .75f, 0), ThisLevelTrack.PrizePrefab.rotation);
                    coin.gameObject.name = "coin_" + spawnPosition.ToString();
                    coinsAmountOnLevel++;
                    coinsOnLevel.Add(coin);
                }
            }
            else
            {
                //check for track left
                if (Physics.Raycast(spawnPosition, Vector3.left, 4, 1 << LayerMask.NameToLayer("Track")))
                {
                    // No track within 2 units below. Track within 4 units to the left shifts the
                    // coin 5 units left; track to the right shifts it 5 units right, at the probe
                    // height.
                    Transform coin = Instantiate(ThisLevelTrack.PrizePrefab, spawnPosition + new Vector3(-5, 0, 0), ThisLevelTrack.PrizePrefab.rotation);
                    coin.gameObject.name = "coin_Left" + spawnPosition.ToString();
                    coinsAmountOnLevel++;
                    coinsOnLevel.Add(coin);
                }
                //check for track right
                else if (Physics.Raycast(spawnPosition, Vector3.right, 4, 1 << LayerMask.NameToLayer("Track")))
                {
                    Transform coin = Instantiate(ThisLevelTrack.PrizePrefab, spawnPosition + new Vector3(5, 0, 0), ThisLevelTrack.PrizePrefab.rotation);
                    coin.gameObject.name = "coin_Right" + spawnPosition.ToString();
                    coinsAmountOnLevel++;
                    coinsOnLevel.Add(coin);
                }
                //probably jump to new line
                else if (!Physics.Raycast(spawnPosition, Vector3.down, 4, 1 << LayerMask.NameToLayer("Track")) &&
                    !Physics.Raycast(spawnPosition, Vector3.left, 4, 1 << LayerMask.NameToLayer("Track")) &&
                    !Physics.Raycast(spawnPosition, Vector3.right, 4, 1 << LayerMask.NameToLayer("Track")))
                {
                    // Reached only when no track lies within 4 units below, left or right. The
                    // coin drops 2 units and gets a doubled collider radius.
                    Transform coin = Instantiate(ThisLevelTrack.PrizePrefab, spawnPosition + new Vector3(0, -2, 0), ThisLevelTrack.PrizePrefab.rotation);
                    coin.gameObject.name = "coin_UP" + spawnPosition.ToString();
                    coin.GetComponent<SphereCollider>().radius *= 2;
                    coinsAmountOnLevel++;
                    coinsOnLevel.Add(coin);
                }
                else
                {
                    // Track lies 2 to 4 units below. The coin stays at probe height, shifted along
                    // world x by up to ±6.5 units (±0.65 × 10).
                    spawnPosition += new Vector3((Random.Range(-.65f, .65f) * 10), 0, 0);
                    coinsOnLevel.Add(Instantiate(ThisLevelTrack.PrizePrefab, spawnPosition, ThisLevelTrack.PrizePrefab.rotation));
                    coinsAmountOnLevel++;
                }
            }
        }
        // Each track adds its own time; the level's tracks are processed from the scene's TargetTime
        // again on every start and restart.
        ThisLevelTrack.TargetTime += Mathf.FloorToInt(ThisLevelTrack.TargetTimeStepPerLength * track.track.trackLength);
    }

    /// <summary>
    /// Resets and disables the car controller, turns the car along rot with pitch and roll removed,
    /// and moves it to v. The controller is re-enabled later through RestoreCarComponentState.
    /// </summary>
    private void SetPlayerCarStartPosition(Vector3 v,Vector3 rot)
    {
        ThisLevelPlayerCar.playerCar.ResetAll();
        ThisLevelPlayerCar.playerCar.speed = 0;
        ThisLevelPlayerCar.playerCar.enabled = false;

        carTransform = ThisLevelPlayerCar.playerCar.transform;
        carTransform.localRotation = Quaternion.LookRotation(rot);
        // Keeps only yaw, so the car is placed upright even when the track direction slopes.
        carTransform.localEulerAngles = new Vector3(0,carTransform.localEulerAngles.y,0);
        carTransform.position = v;

        // The delay is ten times the current frame's duration; for example, 0.2 s at 50 fps.
        Invoke("RestoreCarComponentState", Time.deltaTime * 10);
    }
    /// <summary>
    /// Stores the car position only while all four wheels are grounded. It then sends the nearest
    /// active coin as OnCloseCoinDetected.
    /// </summary>
    private void CheckForCarPosition()
    {
        // && stops at the first wheel that is off the ground; h itself is not read afterwards.
        if (ThisLevelPlayerCar.playerCar.FrontLeftWheelCollider.GetGroundHit(out h) &&
            ThisLevelPlayerCar.playerCar.FrontRightWheelCollider.GetGroundHit(out h) &&
            ThisLevelPlayerCar.playerCar.RearLeftWheelCollider.GetGroundHit(out h) &&
            ThisLevelPlayerCar.playerCar.RearRightWheelCollider.GetGroundHit(out h))
        {
            if (lastGoodPositions.Count>20)
            {
                lastGoodPositions.Dequeue();
            }
            lastGoodPositions.Enqueue(carTransform.position);
        }

        // When no active coin is left, mostCloseCoin is not updated and its previous value is sent
        // again.
        var min = float.MaxValue;
        foreach (Transform i in coinsOnLevel)
        {
            if (i == null)
                continue;
            if (i.gameObject.activeSelf)
            {
                if (Vector3.Distance(i.position, carTransform.position) < min)
                {
                    mostCloseCoin = i;
                    min = Vector3.Distance(i.position, carTransform.position);
                }
            }                
        }
        MessageDispatcher.SendMessage(this, "OnCloseCoinDetected", mostCloseCoin, 0);
    }
    /// <summary>
    /// Called by string name through Invoke in SetPlayerCarStartPosition, so renaming it stops the
    /// car from being re-enabled.
    /// </summary>
    void RestoreCarComponentState()
    {
        //do not remove
        ThisLevelPlayerCar.playerCar.enabled = true;
    }

    /// <summary>
    /// Each pickup message counts as one coin, whatever its data. At zero the clock stops, and
    /// OnLevelComplete carries {levelNumber, TargetTime} after a delay of one frame time.
    /// </summary>
    void OnCoinPickUp(IMessage rMessage)
    {
        coinsAmountOnLevel--;
        if (coinsAmountOnLevel == 0)
        {
            Debug.Log("LEVEL COMPLETE EVENT!");
            isStartedTrack = false;
            MessageDispatcher.SendMessage(this, "OnLevelComplete", new int[] { levelNumber, ThisLevelTrack.TargetTime }, Time.deltaTime);
        }
    }
    /// <summary>
    /// Returns the car to the oldest stored grounded position, one unit up, facing the direction of
    /// the nearest generated track at its nearest point. Does nothing until a grounded position has
    /// been stored.
    /// </summary>
    void OnTerrainTouch(IMessage rMessage)
    {
        if (lastGoodPositions == null || lastGoodPositions.Count == 0)
            return;
        Vector3 lastGoodPos = lastGoodPositions.Peek();
        Debug.Log(lastGoodPos);
        // The heading comes from the generated track nearest to the stored position.
        TrackBuildR nearestTrack = null;
        float nearestDistance = float.MaxValue, distance = 0;
        foreach (var track in tracksOnLevel)
        {
            var trackPoint = track.track.GetNearestPoint(lastGoodPos);
            // GetNearestPoint gives a track parameter. Turning it back into a world point lets
            // tracks at different positions be compared by real distance.
            var trackDistance = Vector3.Distance(track.transform.position + track.track.GetTrackPosition(trackPoint), lastGoodPos);
            if (trackDistance < nearestDistance)
            {
                nearestTrack = track;
                nearestDistance = trackDistance;
                distance = trackPoint;
            }
        }
        Debug.Log(distance);
        SetPlayerCarStartPosition(lastGoodPos + Vector3.up, nearestTrack.track.GetTrackDirection(distance));
    }
    void OnLevelStart(IMessage rMessage)
    {
        if (!OverrideLevelInEditor)
            this.levelNumber = (int)rMessage.Data;
        LoadTrackByLevel();
    }
    void OnLevelEnd(IMessage rMessage)
    {
        // Data true means restart on the same tracks; false tears the level down to the menu.
        bool isRestart = (bool)rMessage.Data;
        UnloadTrack(isRestart);
    }
    void OnSoundUpdate(IMessage rMessage)
    {
        bool result = (bool)rMessage.Data;
        if (!result)
        {
            // The global listener volume mutes or restores all audio at once.
            AudioListener.volume = 0;
        }
        else
        {
            AudioListener.volume = 1;
        }
    }
    void OnMusicUpdate(IMessage rMessage)
    {
        // Only this object's AudioSource is muted; data true means play.
        GetComponent<AudioSource>().mute = !(bool)rMessage.Data;
    }
}
