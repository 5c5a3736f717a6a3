/*
 * Drives the game's menus and HUD. Each screen is a WindowElement listed in the inspector, looked
 * up by its WINDOWTYPE, and shown or hidden with an NGUI scale tween. Game code reaches this class
 * only through MessageDispatcher messages: incoming ones update the clock, score, level-select
 * stars, completion screen and sound toggle, while button handlers send level start, level end,
 * ads and settings messages. currentWindow holds the modal screen that HideCurrentWindow closes
 * next, so each flow hides it before showing another. choiseLevel carries the level picked in the
 * level menu through to the OnLevelStart message, with -1 meaning no level is picked.
 */
using UnityEngine;
using com.ootii.Messages;
using System.Linq;

public class UIController : MonoBehaviour
{
    //this class has main elements of HUD
    [System.Serializable]
    public class HUDElements
    {
        public UILabel HUDLabelTime; 
        public UILabel HUDLabelScore;
        public UILabel TargetLabel;
        /// <summary>
        /// Copied into TargetLabel once, in Start.
        /// </summary>
        public string TargetText;
    }

    /// <summary>
    /// One screen. SpecificUIElements holds parts for that type, read by index: for LEVELMENU, [0]
    /// is the grid of level buttons and [1] the play button; for LEVELDONEMENU, [0] is the score
    /// label, [1] the time label and [2] the parent of three star sprites; for HUD, [0] is the
    /// level banner.
    /// </summary>
    [System.Serializable]
    public class WindowElement
    {
        public string name;
        public Transform WindowTransform;
        public WINDOWTYPE WindowType;
        public Transform[] SpecificUIElements;
    }

    [System.Serializable]
    public class WindowAnimationOptions
    {
        /// <summary>
        /// Durations in seconds of the scale tweens in ShowWindow, HideCurrentWindow and the HUD
        /// level banner.
        /// </summary>
        public float windowShoWTime = 0.33f;
        public float windowHideTime = 0.1f;
    }

    public enum WINDOWTYPE  
    {
        MAINMENU, //start menu
        PAUSE, //game time is stopped
        SIDEMENU,
        LEVELMENU, //menu with choise of level
        LEVELDONEMENU, //level complete menu
        HUD, //main scene
        LOADING //loading screen
    }

    public HUDElements HUDElementsObject; //hud elements of object
    public WindowElement[] WindowElements; //list of all windows

    public WindowAnimationOptions WindowsOptions;

    //time var
    protected int hour, minutes, seconds;

    //score zeros (max displayed counter is 000000009)
    protected int numZeros;

    /// <summary>
    /// Set only for modal screens, never for HUD, SIDEMENU or LOADING; null when no modal screen is
    /// open.
    /// </summary>
    private WindowElement currentWindow; //current active window
    protected bool isMusicActive= true;
    protected bool isSoundActive = true;
    /// <summary>
    /// -1 means no level is picked; otherwise it holds the 1-based number parsed from the chosen
    /// button's name.
    /// </summary>
    protected int choiseLevel = -1;

    #region PRIVATE METHODS
    private void SetTime(int time)
    {
        CalculateTime(time, out hour, out minutes, out seconds);

        // Each part below 10 gets a leading zero, e.g. 01:02:05.
        HUDElementsObject.HUDLabelTime.text = (hour>=10?hour.ToString():"0"+hour.ToString())+":"+ (minutes >= 10 ? minutes.ToString() : "0" +minutes.ToString())+":"+ (seconds >= 10 ? seconds.ToString() : "0" +seconds.ToString());
    }

    private void SetScore(int score)
    {
        HUDElementsObject.HUDLabelScore.text = CalculateScore(score);
    }

    /// <summary>
    /// stars has one entry per level button in grid order and must be at least as long as the
    /// grid's child count. A negative value locks the button: its collider is turned off and child
    /// 0 is shown instead of child 1. 0 unlocks it with no stars, and 1 to 3 also light the star
    /// sprites at children 3, 4 and 5.
    /// </summary>
    private void SetStarsLevelUI(int[] stars)
    {
        WindowElement currWindow = FindWindowByTag(WINDOWTYPE.LEVELMENU);

        Transform gr = currWindow.SpecificUIElements[0];

        for (int i = 0; i < gr.childCount;i++)
        {
            Transform child = gr.GetChild(i);

            // The last child is the number label, set to the 1-based index.
            child.GetChild(child.childCount - 1).GetComponent<UILabel>().text = (i+1).ToString();

            if (stars[i] > 0)
            {
               child.GetComponent<BoxCollider2D>().enabled=true;

                child.GetChild(0).gameObject.SetActive(false);
                child.GetChild(1).gameObject.SetActive(true);

                child.GetChild(3).gameObject.SetActive(true);
                child.GetChild(3).gameObject.GetComponent<UISprite>().spriteName = "star_menu1";

                if (stars[i] >1)
                {
                   
                    child.GetChild(4).gameObject.SetActive(true);
                    child.GetChild(4).gameObject.GetComponent<UISprite>().spriteName = "star_menu1";

                    if (stars[i] > 2)
                    {
                     
                        child.GetChild(5).gameObject.SetActive(true);
                        child.GetChild(5).gameObject.GetComponent<UISprite>().spriteName = "star_menu1";
                    }
                }
            }
            else if (stars[i] == 0)
            {
                child.GetComponent<BoxCollider2D>().enabled = true;

                child.GetChild(0).gameObject.SetActive(false);
                child.GetChild(1).gameObject.SetActive(true);
            }
            else
            {
                child.GetComponent<BoxCollider2D>().enabled = false;

                child.GetChild(0).gameObject.SetActive(true);
                child.GetChild(1).gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Fills the completion screen from points, elapsed seconds and stars earned. It then swaps the
    /// HUD for the side menu and the completion screen, which becomes currentWindow.
    /// </summary>
    private void SetCompleteMenu(int currPoints, int currTime, int currStars)//set UI complete menu
    {
        WindowElement currWindow = FindWindowByTag(WINDOWTYPE.LEVELDONEMENU);

        //set score
        currWindow.SpecificUIElements[0].GetComponent<UILabel>().text = CalculateScore(currPoints);


        //set timer
        CalculateTime(currTime, out hour, out minutes, out seconds);
        currWindow.SpecificUIElements[1].GetComponent<UILabel>().text = (hour >= 10 ? hour.ToString() : "0" + hour.ToString()) + ":" + (minutes >= 10 ? minutes.ToString() : "0" + minutes.ToString()) + ":" + (seconds >= 10 ? seconds.ToString() : "0" + seconds.ToString());

        //make all stars invisible
        for (int i = 0; i < 3; i++)
        {
            // All three sprites are reset first so that stars from an earlier completion do not
            // stay lit.
            currWindow.SpecificUIElements[2].GetChild(i).GetComponent<UISprite>().spriteName = "star_menu1_inactive";
        }
        //activate needed stars
        for (int i = 0; i < currStars; i++)
        {

            // Reuses a TweenScale already on the star or adds one; the finished handler destroys
            // it so the next completion starts fresh.
            TweenScale tw = currWindow.SpecificUIElements[2].GetChild(i).gameObject.GetComponent<TweenScale>();

            if (!tw)
                tw = currWindow.SpecificUIElements[2].GetChild(i).gameObject.AddComponent<TweenScale>();

            tw.to = Vector3.one*1.25f;
            tw.from = Vector3.one;
            tw.duration = 0.5f;
            tw.style = UITweener.Style.PingPong;
            tw.PlayForward();
           
            tw.delay = i+1;
            tw.AddOnFinished(delegate { Destroy(tw); });
            currWindow.SpecificUIElements[2].GetChild(i).GetComponent<UISprite>().spriteName = "star_menu1";

        }
      

        ShowWindow(WINDOWTYPE.HUD, false);
        ShowWindow(WINDOWTYPE.SIDEMENU);

        //show level complete
        ShowWindow(WINDOWTYPE.LEVELDONEMENU);
    }
    #endregion

    #region MONOBEHAVIOUR METHODS
    // Use this for initialization
    void Awake()
    {
        //init default 
        hour = 0;
        minutes = 0;
        seconds = 0;

        choiseLevel = -1;
    }

    // Use this for initialization
    void Start()
    {
       // Clones the first level button so the grid holds LEVELAMOUNTACTIVE buttons, with the
       // clones named "2" upward; OnButtonClick_Choiselevel parses these names as level numbers.
       WindowElement currWindow = FindWindowByTag(WINDOWTYPE.LEVELMENU);

       Transform child = currWindow.SpecificUIElements[0].GetChild(0);

       for (int i = 1; i < PlayerController.LEVELAMOUNTACTIVE; i++)
       {
            Transform child2 = Instantiate(child);
            child2.parent = currWindow.SpecificUIElements[0];
            child2.position = Vector3.zero;
            child2.localScale = Vector3.one;
            child2.gameObject.name = (i + 1).ToString();
       }
      

       // Lays out the clones after they are parented to the grid.
       currWindow.SpecificUIElements[0].GetComponent<UIGrid>().Reposition();

       // The side menu is shown first and the main menu second, so the main menu becomes
       // currentWindow.
       ShowWindow(WINDOWTYPE.SIDEMENU);

       //show main menu
       ShowWindow(WINDOWTYPE.MAINMENU);

        HUDElementsObject.TargetLabel.text = HUDElementsObject.TargetText;
    }

    void OnEnable()
    {
        // Payloads: time as int seconds, score as int, profile as int[] of stars per level, level
        // complete as int[] {points, seconds, stars}, sound as bool.
        MessageDispatcher.AddListener("OnLevelTimeUpdateUI", OnLevelTimeUpdateUI, true);
        MessageDispatcher.AddListener("OnCoinPickUpUI", OnCoinPickUpUI, true);
        MessageDispatcher.AddListener("OnProfileLoaded", OnProfileLoaded, true);
        MessageDispatcher.AddListener("OnLevelCompleteUI", OnLevelCompleteUI, true);
        MessageDispatcher.AddListener("OnSoundUpdateUI", OnSoundUpdateUI, true);
    }

    void OnDisable()
    {
        MessageDispatcher.RemoveListener("OnLevelTimeUpdateUI", OnLevelTimeUpdateUI);
        MessageDispatcher.RemoveListener("OnCoinPickUpUI", OnCoinPickUpUI, true);
        MessageDispatcher.RemoveListener("OnProfileLoaded", OnProfileLoaded, true);
        MessageDispatcher.RemoveListener("OnLevelCompleteUI", OnLevelCompleteUI, true);
        MessageDispatcher.RemoveListener("OnSoundUpdateUI", OnSoundUpdateUI, true);
    }
    #endregion

    #region LISTENERS
    void OnLevelTimeUpdateUI(IMessage rMessage)
    {
        SetTime((int)rMessage.Data);
    }

    void OnCoinPickUpUI(IMessage rMessage)
    {
        SetScore((int)rMessage.Data);
    }

    void OnProfileLoaded(IMessage rMessage)
    {
        int[] currResult = rMessage.Data as int[];

        SetStarsLevelUI(currResult);
    }

    void OnLevelCompleteUI(IMessage rMessage)
    {
        int[] currResult = rMessage.Data as int[];
      
        // Expects at least three entries, in the order points, seconds, stars.
        SetCompleteMenu(currResult[0], currResult[1], currResult[2]);
    }

    void OnSoundUpdateUI(IMessage rMessage)
    {
        Debug.Log("OnSoundUpdateUI" + rMessage.Data.ToString());
        // The toggle shows the saved bool sent. Data that is not a bool makes the unboxing cast
        // throw.
        FindWindowByTag(WINDOWTYPE.SIDEMENU).SpecificUIElements[0].GetComponent<UIToggle>().value = (bool)rMessage.Data;
    }
    #endregion

    #region CLICK METHODS
    public void OnButtonClick_Pause()
    {
        ShowWindow(WINDOWTYPE.HUD, false);
        ShowWindow(WINDOWTYPE.SIDEMENU);
        ShowWindow(WINDOWTYPE.PAUSE);
        // Slows scaled time to 0.21 rather than 0; Resume and the play, restart and back-to-menu
        // buttons set it back to 1.
        Time.timeScale = 0.21f;
    }

    public void OnButtonClick_Resume()
    {
        ShowWindow(WINDOWTYPE.PAUSE, false);
        ShowWindow(WINDOWTYPE.SIDEMENU,false);
        ShowWindow(WINDOWTYPE.HUD);
        Time.timeScale = 1f;
    }

    public void OnButtonClick_Music()
    {
        isMusicActive = !isMusicActive;
    }

    public void OnButtonClick_Sound()
    {
        isSoundActive = !isSoundActive;
    }

    public void OnButtonClick_FB()
    {
        Application.OpenURL("https://facebook.com");
    }

    public void OnButtonClick_Twi()
    {
        Application.OpenURL("https://twitter.com");
    }

	public void OnButtonClick_Start()
	{
		HideCurrentWindow();

		// The callback runs after the show tween finishes and reads currentWindow at that point,
		// which ShowWindow has set to the level menu. It disables the play button at
		// SpecificUIElements[1] while no level is picked.
		ShowWindow(WINDOWTYPE.LEVELMENU, true, delegate {
			if (choiseLevel == -1)
                (currentWindow.SpecificUIElements[1]).GetComponent<UIButton>().isEnabled = false;
		});

	}

    public void OnButtonClick_BackToMenu()
    {
		HideCurrentWindow();

        ShowWindow(WINDOWTYPE.MAINMENU);
    }

    public void OnButtonClick_Choiselevel(GameObject g, UIToggle tg)
    {
        // Unchecking a level toggle clears the choice and disables play.
        if (!tg.value)
        {
            (FindWindowByTag(WINDOWTYPE.LEVELMENU).SpecificUIElements[1]).GetComponent<UIButton>().isEnabled = false;
            choiseLevel = -1;
            return;
        }

        // int.Parse throws if the button's name is not a number, so the names set in Start matter.
        choiseLevel = int.Parse(g.name);
        // The result is -1 only for a button named "-1"; otherwise play is enabled on
        // currentWindow, which is expected to be the level menu.
        if (choiseLevel == -1)
            (currentWindow.SpecificUIElements[1]).GetComponent<UIButton>().isEnabled = false;
        else
            (currentWindow.SpecificUIElements[1]).GetComponent<UIButton>().isEnabled = true;

    }

    /// <summary>
    /// isContinue is true when coming from the completion screen: ShowAds runs 0.5 s after the
    /// loading screen appears and starts the level 0.5 s later, while a fresh start calls
    /// StartLevelHelper at once. Time.timeScale is reset first so these Invoke delays, which use
    /// scaled time, run at normal speed.
    /// </summary>
    public void OnButtonClick_Playlevel(bool isContinue=false)
	{
        Time.timeScale = 1;

        HideCurrentWindow();

        ShowWindow(WINDOWTYPE.SIDEMENU, false);

        Debug.Log("playing on level"+choiseLevel);

        ShowWindow(WINDOWTYPE.LOADING);

        if (!isContinue)
        {
            //animate loading screen and start level
            StartLevelHelper();
        }
        else
        {
            Invoke("ShowAds", 0.5f);
        }
    }

    /// <summary>
    /// Hiding the completion screen through ShowWindow clears currentWindow, so the
    /// HideCurrentWindow in OnButtonClick_Playlevel then does nothing.
    /// </summary>
    public void OnButtonClick_ContinuePlaylevel()
    {
         ShowWindow(WINDOWTYPE.HUD);

        Time.timeScale = 1;


        ShowWindow(WINDOWTYPE.LEVELDONEMENU, false);

        // Moves to the next level. For example, with LEVELAMOUNTACTIVE at 5, finishing level 5
        // makes choiseLevel 6, which returns to the level menu instead.
        choiseLevel += 1;
        if (choiseLevel > PlayerController.LEVELAMOUNTACTIVE)
        {
            OnButtonClick_BackToMenuFromGame();
            return;
        }

        // OnLevelEnd carries false here and on the back-to-menu path; it carries true only on
        // restart.
        MessageDispatcher.SendMessage(this, "OnLevelEnd", false, 0);

        OnButtonClick_Playlevel(true);

    }

    public void OnButtonClick_Restartlevel()
    {
        HideCurrentWindow();

        ShowWindow(WINDOWTYPE.SIDEMENU, false);

        ShowWindow(WINDOWTYPE.HUD);

        Time.timeScale = 1;

        MessageDispatcher.SendMessage(this, "OnLevelEnd", true, 0);
    }

    public void OnButtonClick_BackToMenuFromGame()
    {
        Time.timeScale = 1;

        HideCurrentWindow();

        ShowWindow(WINDOWTYPE.HUD, false);

        ShowWindow(WINDOWTYPE.SIDEMENU);

        // Showing the level menu also sends OnStarsUpdate from ShowWindow.
        ShowWindow(WINDOWTYPE.LEVELMENU);

        MessageDispatcher.SendMessage(this, "OnLevelEnd", false, 0);
    }

    public void OnButtonClick_EffectsToggle(UIToggle tg)
    {
        // Each toggle sends its new checked state as the message data.
        MessageDispatcher.SendMessage(this, "OnEffectsUpdate", tg.value, 0);
    }

    public void OnButtonClick_SoundToggle(UIToggle tg)
    {
        MessageDispatcher.SendMessage(this, "OnSoundUpdate", tg.value, 0);
    }

    public void OnButtonClick_MusicToggle(UIToggle tg)
    {
        MessageDispatcher.SendMessage(this, "OnMusicUpdate", tg.value, 0);
    }
    #endregion

    #region Helper Methods
    /// <summary>
    /// Acts on the first window whose type matches and ignores types with no entry. The HUD is only
    /// switched on or off and its callback runs at once, with no tween.
    /// </summary>
    private void ShowWindow(WINDOWTYPE type,bool isShow=true, Callback callback=null)
    {
        foreach (WindowElement window in WindowElements)
        {
            if (window.WindowType == type)
            {
				if(type == WINDOWTYPE.HUD)
				{
					window.WindowTransform.gameObject.SetActive(isShow);
					if(callback != null)
						callback();
					break;
				}

               
                window.WindowTransform.gameObject.SetActive(isShow);
                // Starts the scale opposite to the target, zero when showing and one when hiding,
                // so the tween covers the full range.
                window.WindowTransform.localScale = !isShow ? Vector3.one : Vector3. zero;
                TweenScale tw = TweenScale.Begin(window.WindowTransform.gameObject, isShow ? WindowsOptions.windowShoWTime : WindowsOptions.windowHideTime, isShow ? Vector3.one : Vector3. zero);

                // onFinished is cleared in both branches so handlers added by earlier calls on the
                // same object do not fire again; when given, callback runs once after the tween
                // ends.
                if (callback != null)
                {
					tw.AddOnFinished(delegate {
						callback();
						tw.onFinished.Clear();
					});
                }
                else
                    tw.onFinished.Clear();

                tw.method = UITweener.Method.EaseInOut;
				// Only modal screens become currentWindow; the HUD, side menu and loading screen
				// never do.
				if(type != UIController.WINDOWTYPE.HUD && type !=UIController.WINDOWTYPE.SIDEMENU && type !=UIController.WINDOWTYPE.LOADING )
                	currentWindow = window;

                if (type == WINDOWTYPE.LEVELMENU)
                {
                    MessageDispatcher.SendMessage("OnStarsUpdate");
                }

                // Any hide through this path, including the side menu or loading screen, clears
                // currentWindow.
                if (!isShow)
                    currentWindow = null;

                break;
            }
        }
    }

    /// <summary>
    /// Shrinks the current modal screen and deactivates it when the tween ends. currentWindow is
    /// cleared at once so a following ShowWindow can set a new one.
    /// </summary>
    void HideCurrentWindow()
    {
        if (currentWindow != null)
        {
            TweenScale currTween = TweenScale.Begin(currentWindow.WindowTransform.gameObject, WindowsOptions.windowHideTime, Vector3.zero);
            currTween.AddOnFinished(delegate
                {
                    currTween.gameObject.SetActive(false);
                    currTween.onFinished.Clear();
                });
            currentWindow = null;
        }
    }

    /// <summary>
    /// Returns the first match or null; callers index the result without a check, so every type
    /// they use needs an entry.
    /// </summary>
    WindowElement FindWindowByTag(WINDOWTYPE type)
    {
       foreach (WindowElement window in WindowElements)
        {
            if (window.WindowType == type)
                return window;
        }

        return null;
    }
    //get time and calculate it
    void CalculateTime(int time, out int hours, out int minutes, out int seconds)
    {
        // Splits total seconds into hours, minutes and seconds, with minutes briefly holding the
        // seconds left after whole hours. For example, 3725 gives 1 h with 125 s left, which
        // splits into 2 min and 5 s.
        hours = minutes = seconds = 0;

        if (time >= 3600)
        {
            hours = time / 3600;
            minutes = time - hours * 3600;
        }
        else
        {
            minutes = time;
        }

        if (minutes >= 60)
        {
            seconds = minutes % 60;
            minutes = minutes / 60;
        }
        else
        {
            seconds = minutes;
            minutes = 0;
        }
    }

    //get score number and calculate zeros and summ results
    string CalculateScore(int score)
    {
        string zero = string.Empty;
        // Left-pads to nine characters: 42 becomes 000000042, and a score with nine or more digits
        // gets no padding.
        numZeros = Mathf.Clamp(9 - score.ToString().Length, 0, 10);

        for (int i = 0; i < numZeros; i++)
        {
            zero += "0";
        }
        zero += score;

        return zero;
    }

    /// <summary>
    /// Called by Invoke from OnButtonClick_Playlevel; it sends OnShowAds, then starts the level 0.5
    /// s later.
    /// </summary>
    void ShowAds()
    {

        MessageDispatcher.SendMessage("OnShowAds");

        Invoke("StartLevelHelper",0.5f);

    }

    /// <summary>
    /// Swaps the loading screen for the HUD; because the HUD has no tween, the callback sends
    /// OnLevelStart with choiseLevel immediately.
    /// </summary>
    void StartLevelHelper()
    {
        ShowWindow(WINDOWTYPE.LOADING, false);

        ShowWindow(WINDOWTYPE.HUD, true, delegate {
            MessageDispatcher.SendMessage(this, "OnLevelStart", choiseLevel, 0);
        });

        // The HUD's SpecificUIElements[0] grows to full scale, then, once that tween finishes,
        // shrinks back to zero after a 3 s delay.
        GameObject levelToDisplay = FindWindowByTag(UIController.WINDOWTYPE.HUD).SpecificUIElements[0].gameObject;
        TweenScale currTW = TweenScale.Begin(levelToDisplay, WindowsOptions.windowShoWTime, Vector3.one);

        currTW.AddOnFinished(delegate {

            TweenScale currTW2 = TweenScale.Begin(levelToDisplay, WindowsOptions.windowShoWTime, Vector3.zero);
            currTW2.delay = 3f;
            currTW.onFinished.Clear();
        });

    }
    #endregion
}
