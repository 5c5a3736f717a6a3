/*
 * Keeps the player's progress and the current run's score, stored in PlayerPrefs as three parallel
 * int arrays indexed by level minus one. A star value of -1 marks a locked level, and 0 to 3 the
 * stars of an unlocked one. During a level it sums time ticks and coin values from messages and
 * echoes the totals to the UI. On OnLevelComplete it grades the time against the target, stores
 * the result, unlocks the next level and sends OnLevelCompleteUI. OnLevelEnd zeroes the run
 * totals.
 */
using System.Collections.Generic;
using UnityEngine;
using com.ootii.Messages;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Length of the stored arrays when a new profile is created.
    /// </summary>
    public const int LEVELAMOUNT = 100;
    public const int LEVELAMOUNTACTIVE = 10;

    protected int currentPoints;
    protected int currentTimeInSeconds;
    protected int currentStars; 

    protected List<int> levelPoints;
    protected List<int> levelTimeSec;
    protected List<int> levelStars;

    private void Awake()
    {
        MessageDispatcher.AddListener("OnLevelTimeUpdate", OnLevelTimeUpdate, true);
        MessageDispatcher.AddListener("OnCoinPickUp", OnCoinPickUpUpdate, true);
        MessageDispatcher.AddListener("OnLevelComplete", OnLevelComplete, true);
        MessageDispatcher.AddListener("OnLevelEnd", OnLevelEnd, true);
        MessageDispatcher.AddListener("OnStarsUpdate", OnStarsUpdate, true); //by menu
        MessageDispatcher.AddListener("OnSoundUpdate", OnSoundUpdate, true);//by menu
    }
    // Use this for initialization
    void Start()
    {
        ReadValues();
    }
    /// <summary>
    /// The player key marks an existing profile. A new one gets level 1 unlocked (0), levels 2 to
    /// 100 locked (-1) and sound on, and is saved at once. In both cases the star array is sent as
    /// OnProfileLoaded after ten frame times.
    /// </summary>
    void ReadValues()
    {
        if (PlayerPrefs.HasKey("player"))
        {
            levelPoints = new List<int>(PlayerPrefsX.GetIntArray("levelPoints"));
            levelTimeSec = new List<int>(PlayerPrefsX.GetIntArray("levelTimeSec"));
            levelStars = new List<int>(PlayerPrefsX.GetIntArray("levelStars"));

            if (PlayerPrefs.HasKey("Sound"))
            {
                // The stored sound setting is pushed to the UI only for an existing profile.
                MessageDispatcher.SendMessage(this, "OnSoundUpdateUI", PlayerPrefsX.GetBool("Sound"), 0);
            }
        }
        else
        {
            PlayerPrefs.SetString("player", "player");
            levelPoints = new List<int>(LEVELAMOUNT);
            levelTimeSec = new List<int>(LEVELAMOUNT);
            levelStars = new List<int>(LEVELAMOUNT);

            levelPoints.Add(0);
            levelTimeSec.Add(0);
            levelStars.Add(0);
            
            for (int i = 1; i < LEVELAMOUNT; i++)
            {
                levelPoints.Add(-1);
                levelTimeSec.Add(-1);
                levelStars.Add(-1);
            }
            PlayerPrefsX.SetBool("Sound", true);

            SaveValues();
        }
        MessageDispatcher.SendMessage(this, "OnProfileLoaded", levelStars.ToArray(), Time.deltaTime*10);
    }
    void SaveValues()
    {        
        PlayerPrefsX.SetIntArray("levelPoints", levelPoints.ToArray());
        PlayerPrefsX.SetIntArray("levelTimeSec", levelTimeSec.ToArray());
        PlayerPrefsX.SetIntArray("levelStars", levelStars.ToArray());
        PlayerPrefs.Save();
    }
    
    void ProcessPoints(int amount)
    {
        currentPoints += amount;
        MessageDispatcher.SendMessage(this, "OnCoinPickUpUI", currentPoints, 0);
    }
    void ProcessTime(int seconds)
    {
        currentTimeInSeconds += seconds;
        MessageDispatcher.SendMessage(this, "OnLevelTimeUpdateUI", currentTimeInSeconds, 0);
    }
    /// <summary>
    /// Grades time over target: tResult = time − target. Under 8 gives 3 stars, under 16 gives 2,
    /// under 32 gives 1, otherwise 0. For example, 100 s against a target of 90 gives 10, so 2
    /// stars; finishing under the target is negative and gives 3.
    /// </summary>
    void CalculateStars(int targetTime)
    {
        var tResult = currentTimeInSeconds - targetTime;
        currentStars = 0;
        //best time
        if (tResult < 32)
        {
            currentStars = 1;
            if (tResult < 16)
            {
                currentStars = 2;
                if (tResult < 8)
                {
                    currentStars = 3;
                }
            }            
        }
    }
    /// <summary>
    /// level is 1-based, as sent by LevelController.
    /// </summary>
    void SubmitScore(int level, int targetTime)
    {
        CalculateStars(targetTime);
        // Levels beyond LEVELAMOUNT are appended to the end instead of written at level − 1.
        if (level > LEVELAMOUNT)
        {
            levelPoints.Add(currentPoints);
            levelTimeSec.Add(currentTimeInSeconds);
            levelStars.Add(currentStars);
        }
        else
        {
            // The new result replaces the stored one without comparing the two.
            levelPoints[level-1] = currentPoints;
            levelTimeSec[level - 1 ] = currentTimeInSeconds;
            levelStars[level - 1] = currentStars;
            #region unlock next level
            // Setting index `level` (the next level) to 0 unlocks it, unless it is the last one or
            // is unlocked already.
            if (level < levelPoints.Count && levelStars[level] == -1)
            {
                levelPoints[level] = 0;
                levelTimeSec[level] = 0;
                levelStars[level] = 0;
            }
            #endregion
        }
        SaveValues();
        var result = new int[] { currentPoints, currentTimeInSeconds, currentStars };
        MessageDispatcher.SendMessage(this, "OnLevelCompleteUI", result, Time.deltaTime);
    }
    void ClearScore()
    {
        // Zeroes the run totals, then pushes 0 to both UI displays through ProcessPoints and
        // ProcessTime.
        currentPoints = currentStars = currentTimeInSeconds = 0;
        ProcessPoints(0);
        ProcessTime(0);
    }
    void ReturnStars()
    {
        MessageDispatcher.SendMessage(this, "OnProfileLoaded", levelStars.ToArray(), Time.deltaTime * 10);
    }
    void OnLevelTimeUpdate(IMessage rMessage)
    {
        ProcessTime((int)rMessage.Data);
    }
    void OnCoinPickUpUpdate(IMessage rMessage)
    {
        // Data is the point value to add; LevelController counts the same message as one coin.
        ProcessPoints((int)rMessage.Data);
    }
    void OnStarsUpdate(IMessage rMessage)
    {
        ReturnStars();
    }
    void OnLevelComplete(IMessage rMessage)
    {
        // Data is {level, targetTime}.
        int[] result = rMessage.Data as int[];
        SubmitScore(result[0], result[1]);
    }
    void OnLevelEnd(IMessage rMessage)
    {
        ClearScore();
    }
    void OnSoundUpdate(IMessage rMessage)
    {
        Debug.Log("OnSoundUpdate" + rMessage.Data.ToString());
        // Persisted at once, so the setting survives even if no level is completed.
        PlayerPrefsX.SetBool("Sound", (bool)rMessage.Data);
        PlayerPrefs.Save();
    }
}
