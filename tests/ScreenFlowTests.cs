/*
 * Covers screen flow and game-wide state: boot, loading rounds, the back screen, interstitial-ad
 * timing, overlays, level end and retry, saved data, the StateManager gates and the panel stack.
 * Tests call Screen_Manager and GameManager directly and check the panels line of World.Screen()
 * together with the World log. Passing keepPrefs to World.Start keeps PlayerPrefs, which is how
 * saved values are seen across boots.
 */
using UnityEngine;
using Xunit;

public class ScreenFlowTests
{
    /// <summary>
    /// The second line of the screen dump is the "panels:" list.
    /// </summary>
    static string Panels() { return World.Screen().Split('\n')[1]; }

    [Fact]
    public void BootCountsThePlayRestoresTheChoicesAndShowsTheMenu()
    {
        World.Start();
        // Each boot adds one to totalplays: 1 on the first boot, 2 after the restart that keeps
        // prefs.
        Assert.Equal(1, GameManager.Instance.getIntData("totalplays"));
        GameManager.Instance.setIntData("selectedVehicle", 2);
        GameManager.Instance.setStringData("selectedColour", "blue");
        GameManager.Instance.saveData();

        World.Start(keepPrefs: true);
        Assert.Equal(2, GameManager.Instance.getIntData("totalplays"));
        Assert.Equal(2, GameManager.Instance.selectedVehicle);
        Assert.Equal("blue", GameManager.Instance.selectedColour);
        Assert.Equal("panels: MainMenu", Panels());
        Assert.True(AdHandler.bannerShown);
        Assert.Contains("LogScreen: Menu", World.Log);
        Assert.False(StateManager._currentlyLoading);
    }

    [Fact]
    public void ARoundLoadsTheCitySpawnsTheCachedCarAndTicks()
    {
        World.Start();
        GameManager.cachedVehicleID = 2;
        Screen_Manager.Instance.Screen_MainGame(true);
        // Screen_MainGame(true) shows Loading, then after the frames loads scene_TheCrazy with the
        // cached car.
        Assert.Contains("Loading", Panels());
        World.Frames(10);
        Assert.Equal("scene_TheCrazy", Application.loadedLevelName);
        Assert.Equal("Car_Taxi(Clone)", Motorcycle_Controller.playerCar.name);
        Assert.Equal("panels: Controls", Panels());
        // The Controls panel alone does not make things tick; opening the HUD does.
        Assert.False(StateManager.shouldThingsTick);

        Screen_Manager.Instance.Element_MobileHUD();
        World.Frames(2);
        Assert.Equal("panels: MobileHUD BonusText ComboText", Panels());
        Assert.True(StateManager.shouldThingsTick);

        // A drift-city round loads the drift city, and reached through the vehicle selection it ticks too
        // and registers the chase.
        Screen_Manager.Instance.Screen_MainMenu();
        World.Frames(5);
        Screen_Manager.Instance.Screen_MainGame(false);
        World.Frames(10);
        // Screen_MainGame(false) loads scene_TheCity, and vehicle selection from there stays in
        // that scene.
        Assert.Equal("scene_TheCity", Application.loadedLevelName);
        Screen_Manager.Instance.Screen_VehicleSelection();
        World.Frames(10);
        Assert.Equal("scene_TheCity", Application.loadedLevelName);
        Screen_Manager.Instance.Element_MobileHUD();
        World.Frames(2);
        Assert.True(StateManager.shouldThingsTick);
        Assert.Single(MissionManager.missions);
    }

    [Fact]
    public void EscapeOpensTheBackScreenAndEscapeOrNoClosesIt()
    {
        World.Start();
        World.Round();
        World.Run("key Escape");
        Assert.Contains("BackScreen", Panels());
        // The back screen slows time to 0.01 and hides the banner; closing it restores both.
        Assert.Equal(0.01f, Time.timeScale);
        Assert.False(AdHandler.bannerShown);

        World.Run("key Escape");
        Assert.DoesNotContain("BackScreen", Panels());
        Assert.Equal(1f, Time.timeScale);
        Assert.True(AdHandler.bannerShown);
        Assert.Contains("ResetBackscreenBanners", World.Log);

        World.Run("key Escape");
        World.Run("click btn_no");
        Assert.DoesNotContain("BackScreen", Panels());
        World.Run("key Escape");
        World.Run("click btn_rate");
        Assert.Contains("OpenURL: http://play.google.com/store/apps/details?id=com.example.drivinggame", World.Log);
        World.Run("click btn_yes");
        // btn_rate opens the store page and btn_yes asks the host to quit.
        Assert.True(EngineHost.quitRequested);
    }

    [Fact]
    public void AfterTwoMinutesOfPlayTheAdCountsDownAndShows()
    {
        World.Start();
        World.Round();
        World.Run("wait 120");
        // After 120 seconds of play a countdown starts at 4 and the interstitial is ready.
        Assert.Contains("Ad in 4...", Instructor_Text());
        Assert.True(AdHandler.interstitialReady);
        World.Run("wait 4");
        Assert.EndsWith("Ad loading...", Instructor_Text());
        // When the countdown ends, the label reads "Ad loading..." and the LoadingAd panel shows;
        // 2.5 seconds later the ad is shown and the panel goes.
        Assert.Contains("LoadingAd", Panels());
        World.Run("wait 2.5");
        Assert.Contains("showInterstitialIfReady: shown", World.Log);
        Assert.DoesNotContain("LoadingAd", Panels());
        Assert.True(GameManager.lastInterstitialDisplayTime > 110);
    }

    static string Instructor_Text() { return GameObject.Find("InstructorLabel").GetComponent<UILabel>().text; }

    [Fact]
    public void WithNoAdReadyTheTimerHoldsAtFiveAndAsksOnce()
    {
        World.Start();
        World.Round();
        World.Run("wait 2.1");
        GameManager.lastInterstitialDisplayTime = 4.9f;
        World.Frames(1);
        // A timer at 4.9 is clamped to 5 on the next frame.
        Assert.Equal(5f, GameManager.lastInterstitialDisplayTime);
        AdHandler.interstitialReady = false;
        World.Frames(3);
        Assert.Equal(5f, GameManager.lastInterstitialDisplayTime);
        // With no ad ready the timer holds at 5 and the interstitial is requested once over those
        // frames.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(World.Log, "interstitial requested"));

        GameManager.Instance.carChanged();
        Assert.Equal(10f, GameManager.lastInterstitialDisplayTime);
        GameManager.lastInterstitialDisplayTime = 50f;
        GameManager.Instance.carChanged();
        // carChanged moved the timer from 5 to 10 but left 50 unchanged.
        Assert.Equal(50f, GameManager.lastInterstitialDisplayTime);
    }

    [Fact]
    public void OverlaysOpenAndCloseInARound()
    {
        World.Start();
        World.Round();
        Screen_Manager s = Screen_Manager.Instance;
        s.Element_ConfirmEndLevel();
        s.Element_ConfirmEndLevel();
        // A second Element_ConfirmEndLevel does not stack another panel, and the back screen is
        // unavailable while it shows.
        Assert.Equal("panels: MobileHUD BonusText ComboText ConfirmLevelEnd", Panels());
        Assert.False(StateManager.backscreenAvailable);
        s.Screen_ReturnToGame();
        Assert.Equal("panels: MobileHUD BonusText ComboText", Panels());

        s.Element_ToggleRadio();
        Assert.Contains("Radio", Panels());
        s.Element_ToggleRadio();
        Assert.DoesNotContain("Radio", Panels());
        s.Element_RemoveLast();
        // Element_RemoveLast removes only the top panel, here ComboText.
        Assert.Equal("panels: MobileHUD BonusText", Panels());
        s.Element_MoreGames();
        Assert.Contains("OpenURL: https://example.com/more-games", World.Log);

        GameManager.Instance.setIntData("tutorial", 3);
        s.Element_ManualTutorial();
        // The manual tutorial set the tutorial value from 3 to 2 and removed BonusText.
        Assert.Equal(2, GameManager.Instance.getIntData("tutorial"));
        Assert.Equal("panels: MobileHUD", Panels());
    }

    [Fact]
    public void LevelEndSavesTheHighScoreAndRetryStartsANewRound()
    {
        World.Start();
        World.Round();
        Score_Handler.Instance.increaseScore(70);
        GameManager.Instance.updateHealth(0);
        // With health disabled, zero health does not end the level or save a high score.
        Assert.Equal(0, GameManager.Instance.getIntData("highscore"));
        GameManager.Instance.healthEnabled = true;
        GameManager.Instance.updateHealth(0);
        World.Frames(5);
        Assert.Equal("scene_LevelEnd", Application.loadedLevelName);
        Assert.Equal(70, GameManager.Instance.getIntData("highscore"));
        Assert.Contains("label RunScoreLabel: Score: 70", World.Screen());
        Assert.Contains("label HighScoreLabel: 70", World.Screen());

        Screen_Manager.Instance.Element_RetryLevel();
        Assert.Contains("interstitial requested", World.Log);
        // Retry first asks for an interstitial and shows Loading; the new round loads after
        // adWaitTime.
        Assert.Equal("panels: Loading", Panels());
        World.Run("wait " + (GameManager.Instance.adWaitTime + 0.2f));
        World.Frames(10);
        Assert.Equal("scene_TheCrazy", Application.loadedLevelName);
        Assert.Equal("panels: Controls", Panels());

        Screen_Manager.Instance.Element_MobileHUD();
        World.Run("call Score_Handler.increaseScore 20");
        Screen_Manager.Instance.Screen_LevelEnd();
        World.Frames(5);
        // A later run of 20 leaves the high score at 70.
        Assert.Contains("label HighScoreLabel: 70", World.Screen());

        Screen_Manager.Instance.openDebug();
        World.Frames(5);
        Assert.Equal("panels: Debug", Panels());
        Screen_Manager.Instance.Screen_MainMenu();
        World.Frames(5);
        Assert.Equal("panels: MainMenu", Panels());
        Screen_Manager.Instance.Screen_VehicleSelection();
        World.Frames(10);
        // Vehicle selection reached from the main menu loads scene_TheCrazy.
        Assert.Equal("scene_TheCrazy", Application.loadedLevelName);
    }

    [Fact]
    public void TheScoreLabelShowsTheScoreAndGoesWithStuntsOff()
    {
        World.Start();
        World.Round();
        UITweener tween = GameObject.Find("ScoreLabel").GetComponent<UITweener>();
        Score_Handler.Instance.increaseScore(5);
        Score_Handler.Instance.increaseScore(5);
        Assert.Equal(10, GameManager.Instance.score);
        Assert.Contains("label ScoreLabel: Score: 10", World.Screen());
        // The score tween plays once per increase.
        Assert.Equal(2, tween.timesPlayed);

        // A new round's label starts at the new score.
        World.Retry();
        // After a retry the label restarts at the new round's score of 0.
        Assert.Contains("label ScoreLabel: Score: 0", World.Screen());

        World.Start();
        GameManager.Instance.stuntsEnabled = false;
        World.Round();
        // With stunts off before the round, no ScoreLabel is created.
        Assert.Null(GameObject.Find("ScoreLabel"));
    }

    [Fact]
    public void SavedDataLastsAndSettingsFollowTheirRules()
    {
        World.Start();
        GameManager g = GameManager.Instance;
        g.setIntData("laps", 4);
        g.setStringData("name", "ace");
        g.saveData();
        World.Start(keepPrefs: true);
        Assert.Equal(4, GameManager.Instance.getIntData("laps"));
        Assert.Equal("ace", GameManager.Instance.getStringData("name"));
        // A key never saved reads as 0.
        Assert.Equal(0, GameManager.Instance.getIntData("missing"));

        GameManager.Instance.selectVehicle(3);
        // Selecting vehicle 3 gives 1, while 2 is accepted as given.
        Assert.Equal(1, GameManager.Instance.selectedVehicle);
        GameManager.Instance.selectVehicle(2);
        Assert.Equal(2, GameManager.Instance.selectedVehicle);
        GameManager.Instance.selectColour("green");
        Assert.Equal("green", GameManager.Instance.selectedColour);

        Screen.width = 1280;
        Assert.Equal(2, GameManager.getScreenSize());
        JarLoader.density = 320;
        Assert.Equal(1, GameManager.getScreenSize());
        Screen.width = 400;
        // Width 1280 gives size 2; with density 320 the result is 1, and it stays 1 at width 400.
        Assert.Equal(1, GameManager.getScreenSize());
    }

    [Fact]
    public void GatesCloseForOverlaysAndAdvertsWaitTwoSecondsAfterEach()
    {
        World.Start();
        Assert.False(StateManager.advertTickable);
        World.Run("wait 2.1");
        // Adverts may tick only after the first two seconds.
        Assert.True(StateManager.advertTickable);

        StateManager.carSelectOpen();
        Assert.True(StateManager.carSelectAvailable);
        Assert.False(StateManager.controlSelectAvailable);
        StateManager.carSelectClosed();
        Assert.True(StateManager.returnButtonAvailable);
        Assert.False(StateManager.advertTickable);
        World.Run("wait 1.9");
        Assert.False(StateManager.advertTickable);
        World.Run("wait 0.2");
        // Closing car select restarts the two-second wait: still false at 1.9 seconds and true at
        // 2.1.
        Assert.True(StateManager.advertTickable);

        StateManager.loadingStarted();
        Assert.False(StateManager.carSelectAvailable);
        // Loading closes both the car-select and advert gates.
        Assert.False(StateManager.advertTickable);
        StateManager.loadingFinished();
        StateManager.returnButtonOpen();
        Assert.False(StateManager.backscreenAvailable);
    }

    [Fact]
    public void PanelsStackHideAndComeBack()
    {
        World.Start();
        GameManager g = GameManager.Instance;
        g.displayPrefab(Rooter.self.Radio_Prefab);
        g.displayPrefab(Rooter.self.Debug_Prefab);
        Assert.Equal("panels: MainMenu Radio Debug", Panels());
        g.hideLastPrefab();
        // hideLastPrefab removes only the top of the stack.
        Assert.Equal("panels: MainMenu Radio", Panels());

        Rooter.self.MainMenu_Prefab.SetActive(false);
        g.hideAllPrefabs();
        Assert.Equal("panels:", Panels());
        g.unHideAllPrefabs();
        // Unhiding brings back Radio but not MainMenu, which was deactivated before
        // hideAllPrefabs.
        Assert.Equal("panels: Radio", Panels());

        g.removeAllPrefabs();
        Assert.Equal("panels:", Panels());
        g.hideLastPrefab();
        g.unHideAllPrefabs();
        // After removeAllPrefabs the stack is empty, and hiding or unhiding shows no panel.
        Assert.Equal("panels:", Panels());
    }
}
