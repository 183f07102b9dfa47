/*
 * Moves the game between screens. Each public method updates GameManager's in-game and in-garage
 * flags and the StateManager gates, then shows prefabs or loads a scene. The usual first run is:
 * Screen_MainGame loads the city; Element_ChangeControls spawns the car and shows the controls
 * screen; Element_MobileHUD builds the HUD, sets loadedOnce and ends loading. Screen_Garage
 * removes the car and opens car select. Once loadedOnce is set, later passes reuse the existing
 * scene and prefabs.
 */
using UnityEngine;

public class Screen_Manager : MonoBehaviour
{
    public static Screen_Manager Instance;
    public static bool initialTimeFix = false;
    public const string SCENE_NAME_DRIFTCITY = "scene_TheCity";
    public const string SCENE_NAME_STUNTCITY = "scene_TheCrazy";
    public const string SCENE_NAME_MAIN = "scene_Main";
    public const string SCENE_NAME_GARAGE = "scene_Garage";
    public const string SCENE_NAME_DEBUG = "scene_Debug";
    public const string SCENE_NAME_LEVELEND = "scene_LevelEnd";
    
    /// <summary>
    /// Set by Screen_MainGame. Screen_VehicleSelection reloads whichever city was chosen last.
    /// </summary>
    public static string SCENE_NAME_CITY = SCENE_NAME_DRIFTCITY;
    public static bool currentlyStunt = true;
    private float lastGarageTime;
    /// <summary>
    /// Stays false until the first Element_MobileHUD. It decides whether to load a scene, spawn a
    /// car and create HUD prefabs, or reuse the existing ones.
    /// </summary>
    private bool loadedOnce = false;

    private void Awake()
    {
        if (!Instance)
        {
            Instance = this;
        }
    }

    public void Screen_MainGame(bool isStunt = false)
    {
        // Marking loading first closes the StateManager gates during the switch.
        // Element_MobileHUD's loadingFinished opens them again.
        StateManager.loadingStarted ();
        if(isStunt)
        {
            currentlyStunt = true;
            SCENE_NAME_CITY = SCENE_NAME_STUNTCITY;
        }
        else
        {
            currentlyStunt = false;
            SCENE_NAME_CITY = SCENE_NAME_DRIFTCITY;
        }

        GameManager.Instance.playerInGame = true;

        IAS_Manager.Instance.ResetMainBanners();

        // After the first load the city is already present, so only the controls screen is shown.
        // The first load loads the chosen city, SCENE_NAME_CITY.
        if (loadedOnce)
        {
            Element_ChangeControls();
        }
        else
        {
            GameManager.Instance.loadScene(SCENE_NAME_CITY);
        }
    }

    public void Screen_ReturnToGame()
    {
		Element_RemoveLast();
		StateManager.returnButtonClosed();
    }
    
    void log_garage()
    {
        float currTime = RealTime.time - lastGarageTime;
        int intTime = Mathf.CeilToInt(currTime);
    }
    
    public void openDebug()
    {
        GameManager.Instance.playerInGarage = false;
        GameManager.Instance.playerInGame = false;

		StateManager.returnButtonClosed();
        StateManager.loadingStarted ();
        GameManager.Instance.loadScene (SCENE_NAME_DEBUG);
    }
    
    // functions used by buttons and whatnot
    public void Screen_Garage()
    {
    	Debug.Log ("tracecall");
        // The garage is refused while any other overlay or a load is active; car select itself is
        // not counted.
        if(!StateManager.carSelectAvailable)
        {
            return;
        }
        
        // If a mission is running, it is ended instead and the garage does not open, so another
        // press is needed.
        if(cancelMissionIfYouHaveTo())
        {
            return;            
        }
        
        GameManager.Instance.hideAllPrefabs();
        log_garage();

        GameManager.Instance.playerInGarage = true;
        GameManager.Instance.playerInGame = false;

        StateManager.returnButtonClosed();
        StateManager.loadingStarted();

        GoogleAnalytics.Instance.LogScreen("Garage");

        // The player's vehicle is destroyed. Element_ChangeControls spawns a new one from the
        // cached vehicle ID when car select closes.
        DestroyImmediate(Motorcycle_Controller.self.gameObject);

        // The garage container's first child is enabled and the camera is moved there.
        // Element_MobileHUD disables that child again, and Element_ChangeControls reactivates the
        // current camera's object.
        GameObject.Find("xx_Garage_Container").transform.GetChild(0).gameObject.SetActive(true);
    	CamEffects.currentCamera.transform.position = GameObject.Find("xx_Garage_Container").transform.position;
    	CamEffects.self.gameObject.SetActive(false);

        // The flag is set before the prefab appears, so Element_ChangeControls later takes its
        // car-select branch.
        StateManager.carSelectOpen();
        GameManager.Instance.displayPrefab (Rooter.self.CarSelect_Prefab);
        
        
    }
    
    public void Screen_MainMenu()
    {
        StateManager.returnButtonClosed();
        StateManager.loadingStarted ();
        GameManager.Instance.playerInGame = false;
        GameManager.Instance.loadScene (SCENE_NAME_MAIN);
    }

    public void Screen_VehicleSelection()
    {
        GameManager.Instance.playerInGame = false;
        GameManager.Instance.loadScene (SCENE_NAME_CITY);
    }

    public void Screen_LevelEnd()
    {
        GameManager.Instance.playerInGame = false;
        Combo_Handler.Instance.submitComboScore ();
        GameManager.Instance.loadScene (SCENE_NAME_LEVELEND);
    }
    
    public void Element_RetryLevel()
    {
        AdHandler.hideAdvert();
        StartCoroutine(
            GameManager.Instance.loadingCompleteDialogs ("RetryLevel"));
    }

    /// <summary>
    /// Returns true only when a mission was active and this call has ended it; callers then stop.
    /// </summary>
    public bool cancelMissionIfYouHaveTo()
    {
        if(MissionManager.currentMission != null)
        {
            MissionManager.MissionEnded(MissionManager.currentMission, true);
            return true;
        }
        
        return false;
    }

    public void Element_ChangeControls()
    {
        // The availability check is skipped on the first load and when leaving car select, because
        // loading or the open car select would make controlSelectAvailable false in those cases.
        if(!loadedOnce || StateManager.isCarSelectOpen)
        {
        }
        else
        {
            if(!StateManager.controlSelectAvailable)
            {
                return;
            }
        }


        // From car select: spawn the cached vehicle and hide car select. On the first load: spawn
        // it and remove all prefabs. On later loads outside car select, the existing car is kept.
        if(StateManager.isCarSelectOpen)
        {
            GameManager.spawnAndEnableCar(GameManager.Instance.availableVehicles[GameManager.cachedVehicleID], false);
            GameManager.Instance.hideLastPrefab();
        }
        else
        {
            if(!loadedOnce)
            {
                GameManager.spawnAndEnableCar(GameManager.Instance.availableVehicles[GameManager.cachedVehicleID], false);
                GameManager.Instance.removeAllPrefabs();
            }

        }

        CamEffects.currentCamera.gameObject.SetActive(true);
    	
        GameManager.Instance.setIntData("selectedVehicle", GameManager.Instance.selectedVehicle);

        GoogleAnalytics.Instance.LogEvent("Selected Vehicle", "Vehicle ID: " + GameManager.Instance.selectedVehicle);

        // The banner is shown only on screens at least 620 pixels wide; otherwise the overlap is
        // logged. For example, a width of 480 reports 140 pixels.
        if (Screen.width >= 620)
        {
            AdHandler.showAdvert(true, true);
        }
        else
        {
            GoogleAnalytics.Instance.LogEvent("Banner overlap", "Device width was " + Screen.width + " meaning " + (620 - Screen.width) +" pixels of the buttons were being overlapped!");
        }

        // Control select stays open from here until Element_MobileHUD closes it.
        StateManager.carSelectClosed();
        StateManager.controlSelectOpened();

        // When ClearSettings.inScreenieMode is set, the controls screen is skipped and the HUD is
        // shown directly.
        if (ClearSettings.inScreenieMode && Instance != null)
        {
            Instance.Element_MobileHUD();
        }
        else
        {
            GameManager.Instance.displayPrefab (Rooter.self.Controls_Prefab);
        }
    }

    public void Element_MobileHUD()
    {	
        mobileHUD_handler.refresh();

	    // Hides the prefab shown last, normally the controls screen.
	    GameManager.Instance.hideLastPrefab();

		GameObject.Find("xx_Garage_Container").transform.GetChild(0).gameObject.SetActive(false);

        // The first time, this creates the HUD plus the optional bonus and combo text. Later it
        // unhides the prefabs that Screen_Garage hid.
        if (!loadedOnce)
        {
            GameManager.Instance.displayPrefab (Rooter.self.MobileHUD_Prefab);

            if (GameManager.Instance.stuntsEnabled)
            {
                GameManager.Instance.displayPrefab (Rooter.self.BonusText_Prefab);
            }

            if (GameManager.Instance.combosEnabled)
            {
                GameManager.Instance.displayPrefab (Rooter.self.ComboText_Prefab);
            }
        }
        else
        {
            GameManager.Instance.unHideAllPrefabs();
        }

        loadedOnce = true;

		// Closing control select and loading reopens the StateManager gates for other overlays.
		StateManager.controlSelectClosed();
		StateManager.loadingFinished();
    }

    public void Element_ManualTutorial()
    {
        // Lowers the stored tutorial value by one before showing the HUD.
        GameManager.Instance.setIntData("tutorial", (GameManager.Instance.getIntData("tutorial") - 1));
        Element_MobileHUD();
    }

    public void Element_ConfirmEndLevel()
    {
        // The confirm dialog opens only when no overlay is active. returnButtonOpen then blocks
        // the others until returnButtonClosed runs, as in Screen_ReturnToGame.
        if(!StateManager.returnButtonAvailable)
        {
            return;
        }

		StateManager.returnButtonOpen();
        GameManager.Instance.displayPrefab (Rooter.self.ConfirmLevelEnd_Prefab);
    }
    
    public void Element_ToggleRadio()
    {
        if (!GameManager.Instance.isRadioOpen)
        {
            GameManager.Instance.isRadioOpen = true;
            GameManager.Instance.displayPrefab (Rooter.self.Radio_Prefab);
            GoogleAnalytics.Instance.LogEvent ("Radio Show/Hide", "Radio Shown");
        }
        else
        {
            // hideLastPrefab clears isRadioOpen, so the next toggle opens the radio again.
            GameManager.Instance.hideLastPrefab();
            GoogleAnalytics.Instance.LogEvent ("Radio Show/Hide", "Radio Hidden");
        }
    }

    public void Element_RemoveLast()
    {
        GameManager.Instance.hideLastPrefab();
    }

    public void Element_MoreGames()
    {
        GoogleAnalytics.Instance.LogEvent ("MoreGames Clicks", "Game start screen");
        Application.OpenURL (GameManager.Instance.MoreGames_URL);
    }
}
