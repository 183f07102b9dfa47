/*
 * Central singleton that runs app start-up, scene loading, the stack of UI panels, saved player
 * data and the countdown to timed interstitial ads. Awake keeps the first instance; Start loads
 * saved choices and sends the "Initial" step into loadingCompleteDialogs, which opens the main
 * menu. loadScene clears the panel list, shows the loading panel, loads the scene and then calls
 * loadingCompleteDialogs with the requested name to build that scene's UI. While the player is in
 * game, Update counts the ad timer down and starts ShowInterstitial, which shows the ad and resets
 * the countdown messages.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Xml.Schema;

public class GameManager : MonoBehaviour {

    [HideInInspector]
    public static GameManager Instance;

    [Header("General Vars")]
    public string MoreGames_URL;
    public string Leaderboard_ID;
    public string Analytics_PropertyID;
    public string Analytics_BundleID;
    public string Analytics_AppName;
    public string Analytics_AppVersion;

    public GameObject RootUI;
    private int _selectedVehicle;
    private string _selectedColour;
    private bool _playerInGarage = false;
    private bool _playerInGame = false;

    private int _score = 0;

    public static bool levelWasSelected = false;

    private bool _interstitialPending;

    public bool timerEnabled;
    public bool healthEnabled;
    public bool stuntsEnabled;
    public bool combosEnabled;
    public bool tutorialEnabled;
    public float levelTime = 120;
    private float healthTotal = 0;

    public List<GameObject> availableVehicles = new List<GameObject>();
    public List<GameObject> opponentVehicles = new List<GameObject>();

    public GameObject AI_Vehicles;

    [Header("AdHandler data:")]
    public bool showPeriodicInterstitials = true;
    public bool showLevelEndInterstitial = true;
    public bool showLevelRetryInterstitial = true;
    public float adWaitTime = 2;

    /// <summary>
    /// Seconds left before the next timed interstitial; Update lowers it during play, and
    /// resetInterstitialTimer puts it back to interstitialDisplayTime.
    /// </summary>
    public static float lastInterstitialDisplayTime = 120;
    public static float interstitialDisplayTime = 120;

    private bool _isRadioOpen = false;

    [Header("Game Stuff")]
    public static GameManager self;

    /// <summary>
    /// Panels opened through displayPrefab, newest last; hideLastPrefab treats this list as a
    /// stack.
    /// </summary>
    List<GameObject> activeUIPrefabs = new List<GameObject>();
    /// <summary>
    /// Only the panels that hideAllPrefabs switched off, so unHideAllPrefabs can turn back on
    /// exactly those.
    /// </summary>
    List<GameObject> hiddenPrefabs = new List<GameObject>();

    public Vector3 spawnPosition = new Vector3(90, 1.67914f, -190);

    public int selectedVehicle {
        get {
            return _selectedVehicle;
        }
        private set {
            _selectedVehicle = value;
        }
    }

    public string selectedColour {
        get {
            return _selectedColour;
        }
        private set {
            _selectedColour = value;
        }
    }

    public bool playerInGarage {
        get {
            return _playerInGarage;
        }
        set {
            _playerInGarage = value;
        }
    }

    public bool playerInGame {
        get {
            return _playerInGame;
        }
        set {
            _playerInGame = value;
        }
    }

    public int score {
        get {
            return _score;
        }
        private set {
            _score = value;
        }
    }

    public bool interstitialPending {
        get {
            return _interstitialPending;
        }
        set {
            _interstitialPending = value;
        }
    }

    /// <summary>
    /// Reads and writes PlayerPrefs directly, and the setter saves to disk at once, unlike
    /// setIntData, which waits for saveData.
    /// </summary>
    public static int cachedVehicleID {
        get {
            return PlayerPrefs.GetInt("cached_vehicle_id");
        }
        set {
            PlayerPrefs.SetInt("cached_vehicle_id", value);
            PlayerPrefs.Save();
        }
    }

    public bool isRadioOpen {
        get {
            return _isRadioOpen;
        }
        set {
            _isRadioOpen = value;
        }
    }

    [HideInInspector]
    public bool isControlSelectVisible {
        get {
            // Checks the shared Instance's panel list rather than this object's own, and returns
            // false when there is no instance or no open panel.
            if (Instance == null)
                return false;
            if (Instance.activeUIPrefabs == null)
                return false;
            if (Instance.activeUIPrefabs.Count == 0)
                return false;
            return Instance.activeUIPrefabs.Contains(Rooter.self.Controls_Prefab);
        }
    }

    void Awake ()
    {
        // A second manager, for example one found in a scene loaded later, is destroyed before its
        // Start can run.
        if (!Instance) {
            Instance = this;
        } else {
            DestroyImmediate(this.gameObject);
            return;
        }
    }

    public static void DestroyPreview() {

        // Walks every GameObject from the end and destroys those named "PreviewT4M" and those with
        // any hide flag set.
        GameObject[] array = FindObjectsOfType<GameObject>();
        int i = array.Length - 1;
        for (; i > -1; i--) {
            if (array[i] != null && array[i].name == "PreviewT4M")
                DestroyImmediate(array[i]);
            // Checked again for null because a DestroyImmediate just above makes the Unity null
            // test true for that entry.
            if (array[i] != null && array[i].hideFlags != HideFlags.None)
                DestroyImmediate(array[i]);
        }
    }
    // Use this for initialization
    void Start () 
    {
        DestroyPreview();
        self = this;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // The play counter starts at 1, because getIntData returns 0 for a missing key, and it is
        // written to disk at once.
        int plays = getIntData("totalplays")+1;
        setIntData("totalplays", plays);
        saveData();
        Instance.Log("This is your "+plays+" play!");

        selectedVehicle = getIntData("selectedVehicle");
        selectedColour = getStringData("selectedColour");
        // A stored 0 looks the same as a missing key, so both give vehicle 1; an empty colour
        // gives "red".
        selectedVehicle = (selectedVehicle != 0) ? selectedVehicle : 1;
        selectedColour = (!string.IsNullOrEmpty(selectedColour)) ? selectedColour : "red";
        AdHandler.init(false);

        interstitialPending = false;
        RootUI.SetActive(true);
        StartCoroutine(loadingCompleteDialogs("Initial"));
    }

    public void resetInterstitialTimer() {
        lastInterstitialDisplayTime = interstitialDisplayTime;
    }
    bool fixedEmergencyLoad = false;
    bool flashed4 = false;
    bool flashed3 = false;
    bool flashed2 = false;
    bool flashed1 = false;
    bool flashed0 = false;
    // Update is called once per frame
    void Update () 
    {
        // After any purchase, timed interstitials stay off for the rest of the session.
        if (IAB_Manager.boughtOneThing())
            showPeriodicInterstitials = false;
        if (playerInGame && showPeriodicInterstitials && StateManager.advertTickable) {
            lastInterstitialDisplayTime -= Time.deltaTime;
        }
        if (playerInGame && showPeriodicInterstitials && StateManager.advertAvailable) {
            // When under 5 seconds remain and no ad is loaded, the timer is held at 5 and one load
            // is asked for; fixedEmergencyLoad stops it from asking again until an ad has been
            // shown.
            if (lastInterstitialDisplayTime < 5)
                if (!AdHandler.interstitialReady) {
                    lastInterstitialDisplayTime = 5;
                    if (!fixedEmergencyLoad) {
                        fixedEmergencyLoad = true;
                        AdHandler.showInterstitial(true);
                    }
                }
            // The else-if chain shows at most one countdown message per frame, and each flag keeps
            // its message from showing again until ShowInterstitial clears the flags.
            if (lastInterstitialDisplayTime <= 0 && !flashed0) {
                flashed0 = true;
                Instructor.flash("Ad loading...", false, false);
            } else if (lastInterstitialDisplayTime < 1 && !flashed1) {
                flashed1 = true;
                Instructor.flash("Ad in 1...", false, false);
            } else if (lastInterstitialDisplayTime < 2 && !flashed2) {
                flashed2 = true;
                Instructor.flash("Ad in 2...", false, false);
            } else if (lastInterstitialDisplayTime < 3 && !flashed3) {
                flashed3 = true;
                Instructor.flash("Ad in 3...", false, false);
            } else if (lastInterstitialDisplayTime < 4 && !flashed4) {
                flashed4 = true;
                Instructor.flash("Ad in 4...", false, false);
            }
            // The ad starts only once it is ready; until then the timer stays at or below zero and
            // this check runs again each frame.
            if (lastInterstitialDisplayTime <= 0) {
                if (AdHandler.interstitialReady) {
                    resetInterstitialTimer();
                    fixedEmergencyLoad = false;
                    interstitialPending = true;
                    StartCoroutine(ShowInterstitial(true));
                }
            }
        }
    }

    /// <summary>
    /// Sequence: mark the ad open, optionally push the loading panel, wait 2s, show the ad, wait
    /// 0.3s, take the loading panel down, wherever it stands on the stack.
    /// </summary>
    IEnumerator ShowInterstitial(bool ShowLoadScreen = false) {
        StateManager.advertOpened();
        if (ShowLoadScreen)
            displayPrefab(Rooter.self.LoadingAd_Prefab);
        yield return new WaitForSeconds(2);
        AdHandler.showInterstitialIfReady();
        // Cleared here so that the RetryLevel wait in loadingCompleteDialogs can end before
        // adWaitTime runs out.
        interstitialPending = false;
        yield return new WaitForSeconds(0.3f);
        if (ShowLoadScreen) {
            Rooter.self.LoadingAd_Prefab.SetActive(false);
            activeUIPrefabs.Remove(Rooter.self.LoadingAd_Prefab);
        }
        StateManager.advertClosed();
        // Clearing these lets the next countdown show its "Ad in N" messages again.
        flashed0 = false;
        flashed1 = false;
        flashed2 = false;
        flashed3 = false;
        flashed4 = false;
        Instructor.flash("", false, false);
        Instructor.flash("", false, false);
        Instructor.flash("", false, false);
        Instructor.stopFlashing();
    }

    public void Log(string output) {
    }

    /// <summary>
    /// Writes only to the PlayerPrefs cache; the value reaches disk when saveData runs.
    /// </summary>
    public void setStringData(string prefString, string data) {
        if (PlayerPrefs.HasKey(prefString)) {
            Instance.Log("Overwriting save data for "+prefString+"..");
        }
        PlayerPrefs.SetString(prefString, data);
    }

    public void setIntData(string prefString, int data) {
        if (PlayerPrefs.HasKey(prefString)) {
            Instance.Log("Overwriting save data for "+prefString+"..");
        }
        PlayerPrefs.SetInt(prefString, data);
    }

    public void saveData() {
        Instance.Log("Saving data!");
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns an empty string for a missing key, so callers cannot tell that case from a stored
    /// empty string.
    /// </summary>
    public string getStringData(string prefString) {
        if (PlayerPrefs.HasKey(prefString))
            return PlayerPrefs.GetString(prefString);
        return string.Empty;
    }

    public int getIntData(string prefString) {
        if (PlayerPrefs.HasKey(prefString))
            return PlayerPrefs.GetInt(prefString);
        return 0;
    }

    public void increaseScore(int amount) {
        score += amount;
    }

    public void spawnVehicle(int id) {
        // Uses id straight as a list index, so it must lie between 0 and availableVehicles.Count
        // minus 1.
        Instantiate(Instance.availableVehicles[id]);
    }

    public void exitVehicleSelect() {
        StartCoroutine(Instance.loadingCompleteDialogs("TheCityControls"));
    }

    public void updateHealth(float value) {
        if (!healthEnabled)
            return;
        healthTotal = value;
        // Each call with a value of 0 or less calls Screen_LevelEnd again; nothing here prevents
        // repeats.
        if (healthTotal <= 0) {
            Screen_Manager.Instance.Screen_LevelEnd();
        }
    }

    public void displayPrefab(GameObject inObject) {
        // Only objects with a positive instance ID are moved under RootUI and scaled to 1; others
        // keep their current parent.
        bool doScale = inObject.GetInstanceID() > 0;
        // Keeps the panel alive across scene loads, which is how the loading panel stays visible
        // while loadSceneRoutine changes scenes.
        DontDestroyOnLoad(inObject);
        ObjectHide objData = inObject.GetComponent<ObjectHide>();
        if (objData != null) {
            objData.enabled = false;
        }
        // Removes the ObjectHide component so that it does not hide the panel again once it is
        // shown.
        if (objData != null)
            DestroyImmediate(objData);
        inObject.SetActive(true);
        if (doScale) {
            inObject.transform.parent = RootUI.transform;
            inObject.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
        // The same object can be added more than once if displayPrefab is called twice, and
        // hideLastPrefab then removes only one entry.
        activeUIPrefabs.Add(inObject);
        // Asks the UI panels and rects to do full updates for the next 60 frames, so the new
        // panel's layout refreshes.
        UIPanel.fullUpdateFrames = 60;
        UIRect.fullUpdateFrames = 60;
    }

    public void hideLastPrefab() {
        int lastIndex = activeUIPrefabs.Count - 1;
        if (lastIndex >= 0) {
            activeUIPrefabs[lastIndex].SetActive(false);
            activeUIPrefabs.RemoveAt(lastIndex);
            // Closing any panel, not only the radio, clears the radio flag.
            if (isRadioOpen) {
                isRadioOpen = false;
            }
        } else {
            Instance.Log("Attempted to remove last prefab but no UI prefabs were in the scene!");
        }
    }

    /// <summary>
    /// Reactivates only the panels in hiddenPrefabs, so panels that were inactive before
    /// hideAllPrefabs stay hidden.
    /// </summary>
    public void unHideAllPrefabs() {
        foreach (GameObject go in hiddenPrefabs)
            go.SetActive(true);
        hiddenPrefabs.Clear();
    }

    public void hideAllPrefabs() {
        hiddenPrefabs.Clear();
        foreach (GameObject go in activeUIPrefabs)
            if (go.activeSelf) {
                hiddenPrefabs.Add(go);
                go.SetActive(false);
            }
    }

    public void removeAllPrefabs() {
        // Emptied first, so an unHideAllPrefabs call after this does nothing.
        hiddenPrefabs.Clear();
        foreach (GameObject go in activeUIPrefabs)
            go.SetActive(false);
        if (isRadioOpen)
            isRadioOpen = false;
        activeUIPrefabs.Clear();
    }

    public void loadScene(string levelName) {
        removeAllPrefabs();
        if (!string.IsNullOrEmpty(levelName))
            StartCoroutine(loadSceneRoutine(levelName));
        else
            Instance.Log("Attempted to load invalid scene! (" + levelName + ")");
    }

    public AsyncOperation asyncLoad;

    IEnumerator loadSceneRoutine (string levelName) {
        if (MinimapManager.Instance != null)
            MinimapManager.Instance.ClearAllMarkers();
        MissionManager.ClearMissions();
        AdHandler.hideAdvert();
        displayPrefab(Rooter.self.Loading_Prefab);
        // Two frame waits let the loading panel be drawn before the load starts and holds up the
        // frame.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // Garage and Debug load scene_Main; afterwards loadingCompleteDialogs still gets the
        // requested name, so "scene_Garage" shows the car-select panel over scene_Main.
        if (levelName == "scene_Garage" || levelName == "scene_Debug") {
            Application.LoadLevel("scene_Main");
        } else if (levelName == "scene_TheCity" || levelName == "scene_TheCrazy") {
            asyncLoad = Application.LoadLevelAsync(levelName);
            // Only these two scenes load asynchronously; the others load synchronously.
            while (!asyncLoad.isDone)
                yield return asyncLoad;
        } else {
            Application.LoadLevel(levelName);
        }
        asyncLoad = null;
        yield return null;
        // Hides the loading panel, which survived the load because displayPrefab kept it alive
        // across scene loads.
        removeAllPrefabs();
        StartCoroutine(loadingCompleteDialogs(levelName));
    }
	
    public IEnumerator loadingCompleteDialogs(string levelName) {
        switch (levelName) {
            case "scene_TheCity":
                // The city scene needs the same set-up as scene_TheCrazy, so it hands on to that
                // case.
                StartCoroutine(loadingCompleteDialogs("scene_TheCrazy"));
                break;
            case "scene_TheCrazy":
                Debug.Log("A");
                removeAllPrefabs();
                Screen_Manager.Instance.Element_ChangeControls();
                score = 0;
                playerInGame = true;
                levelWasSelected = true;
                break;
            case "scene_Main":
                GoogleAnalytics.Instance.LogScreen("Menu");
                displayPrefab(Rooter.self.MainMenu_Prefab);
                AdHandler.showAdvert(true, true);
                StateManager.loadingFinished();
                break;
            case "scene_Garage":
                GoogleAnalytics.Instance.LogScreen("Garage");
                displayPrefab(Rooter.self.CarSelect_Prefab);
                StateManager.loadingFinished();
                break;
            case "scene_Debug":
                displayPrefab(Rooter.self.Debug_Prefab);
                AdHandler.showAdvert(true, true);
                StateManager.loadingFinished();
                break;
            case "RetryLevel":
                removeAllPrefabs();
                displayPrefab(Rooter.self.Loading_Prefab);
                // Waits up to adWaitTime seconds, or less if ShowInterstitial clears
                // interstitialPending first; with the default of 2 this is about two seconds of
                // frames.
                if (showLevelRetryInterstitial) {
                    AdHandler.showInterstitial(true);
                    interstitialPending = true;
                    if (interstitialPending) {
                        float waitTime = 0f;
                        do {
                            waitTime += Time.deltaTime;
                            yield return null;
                        } while (waitTime < adWaitTime && interstitialPending);
                    }
                }
                Screen_Manager.Instance.Screen_MainGame(Screen_Manager.currentlyStunt);
                break;
            case "Initial":
                // On start-up, panels are cleared and then the main menu case does the rest.
                removeAllPrefabs();
                StartCoroutine(loadingCompleteDialogs("scene_Main"));
                break;
		}
        yield return true;
    }

    public void carChanged() {
        // Gives at least 10 seconds before a timed ad after the car changes; a larger remaining
        // time is left alone.
        if (lastInterstitialDisplayTime < 10) {
            lastInterstitialDisplayTime = 10; //Up the timer when a car is changed.
        }
    }

    public static GameObject lastCar;
    public static GameObject spawnAndEnableCar(GameObject go, bool doEnable = false) {
        GameObject obs = Instantiate(go) as GameObject;
        // Keeps the newest spawned copy in a static field so other code can reach it.
        lastCar = obs;
        // Like displayPrefab, removes ObjectHide before activating, but does not reparent or track
        // the copy.
        ObjectHide objData = obs.GetComponent<ObjectHide>();
        if (objData != null) {
            objData.enabled = false;
        }
        if (objData != null)
            DestroyImmediate(objData);
        obs.SetActive(true);
        return obs;
    }

    public void selectVehicle(int vehicleID) {
        // Accepts IDs below availableVehicles.Count, since spawnVehicle indexes the list directly
        // with its id.
        if (vehicleID < availableVehicles.Count)
            selectedVehicle = vehicleID;
    }

    public void selectColour(string colour) {
        selectedColour = colour;
    }

    private static Dictionary<string, int> ad = null;
    public static int getScreenSize() {
        // A density of 0 or less is treated as 160, so the scale factor dpi/160 is 1.
        float dpi = JarLoader.GetDensity();
        float width = Screen.width;
        if (dpi <= 0) {
            dpi = 160;
        }
        // Thresholds grow with density: at dpi 320, a width of 1600 is at least 1476 and gives 2,
        // a width of 1000 is at least 956 and gives 1, and any narrower screen is logged and still
        // gives 1.
        if (width >= (738 * (dpi/160)))
            return 2;
        else if (width >= (478 * (dpi/160)))
            return 1;
        else
            Debug.Log("Screen too small! Displaying anyway..");
        return 1;
    }
}
