/*
 * Drives the car-selection garage through the World harness, each test beginning with World.Start.
 * Tests open the garage through Screen_Manager and wait a few frames for it to build, then click
 * buttons by object name. They read the result back from found GameObjects, the info label and
 * statics such as CarDisplay.currentCarID and GameManager.cachedVehicleID. Car ownership comes
 * from IAB_Manager test purchases or from mission stars saved in PlayerPrefs.
 */
using UnityEngine;
using Xunit;

public class GarageTests
{
    /// <summary>
    /// Enters a round, opens the garage and waits two frames before reading the CarDisplay from the
    /// car-select prefab.
    /// </summary>
    static CarDisplay Garage()
    {
        World.Round();
        Screen_Manager.Instance.Screen_Garage();
        World.Frames(2);
        return Rooter.self.CarSelect_Prefab.GetComponent<CarDisplay>();
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so a deactivated button or label counts as not
    /// shown.
    /// </summary>
    static bool Shown(string name) { return GameObject.Find(name) != null; }

    static string Info() { return GameObject.Find("txt_info").GetComponent<UILabel>().text; }

    [Fact]
    public void TheGarageCancelsARunningMissionFirstThenShowsTheCachedCar()
    {
        World.Start();
        GameManager.cachedVehicleID = 2;
        World.Round();
        World.Run("trigger personpoint player");
        // With a mission running, the first garage request only cancels the mission and leaves the
        // HUD up; the second call below is what opens CarSelect.
        Screen_Manager.Instance.Screen_Garage();
        Assert.Null(MissionManager.currentMission);
        Assert.Contains("MobileHUD", World.Screen());

        Screen_Manager.Instance.Screen_Garage();
        World.Frames(2);
        Assert.Contains("panels: CarSelect\n", World.Screen());
        Assert.True(Shown("GarageCamera"));
        Assert.False(Shown("GameCamera"));
        Transform turntable = GameObject.Find("named_turntable_parent").transform;
        // Child 1 of the turntable holds the displayed car; cached vehicle 2 shows the taxi
        // prefab's clone.
        Assert.Equal("Car_Taxi(Clone)", turntable.GetChild(1).name);
        UISlider speed = GameObject.Find("slider_speed").GetComponent<UISlider>();
        float slider = speed.value;
        AssertTurns(turntable);
        // The speed slider must rise by at least 0.01 over the 30 turning frames but stay at or
        // below 0.8.
        Assert.InRange(speed.value, slider + 0.01f, 0.8f);
        Vector3 camera = GameObject.Find("GarageCamera").transform.position - turntable.GetChild(1).position;
        // The garage camera sits 2 units above the car and 6 units from it horizontally, each
        // checked to three decimal places.
        Assert.Equal(2f, camera.y, 3);
        Assert.Equal(6f, new Vector3(camera.x, 0, camera.z).magnitude, 3);

        // Out of the garage, a level end and a retry: the new round ticks, and the garage shows the car again.
        World.Run("click btn_back_normal");
        World.Frames(2);
        World.Retry();
        // After the retry, the chase is registered exactly once in the new round.
        Assert.Single(MissionManager.missions);
        Screen_Manager.Instance.Screen_Garage();
        World.Frames(2);
        turntable = GameObject.Find("named_turntable_parent").transform;
        Assert.Equal("Car_Taxi(Clone)", turntable.GetChild(1).name);
        AssertTurns(turntable);
    }

    /// <summary>
    /// Records the turntable's local yaw, runs 30 frames and expects it larger; a yaw that wrapped
    /// past 360 in that time would read smaller and fail.
    /// </summary>
    static void AssertTurns(Transform turntable)
    {
        float angle = turntable.localEulerAngles.y;
        World.Frames(30);
        Assert.True(turntable.localEulerAngles.y > angle);
    }

    [Fact]
    public void BrowsingWrapsRoundAndEachCarShowsItsState()
    {
        World.Start();
        CarDisplay garage = Garage();
        Assert.True(Shown("btn_playCar"));
        Assert.False(Shown("btn_buy") || Shown("txt_bought") || Shown("txt_unlocked") || Shown("txt_locked"));
        // Car 0 is playable from the start and carries no status text.
        Assert.Equal("", Info());

        World.Run("click btn_next");
        Assert.Equal(1, CarDisplay.currentCarID);
        Assert.False(Shown("btn_playCar"));
        Assert.True(Shown("btn_buy"));
        // At 0 stars car 1 needs 2 more, so its threshold is 2 stars.
        Assert.Equal("[FF0000]2 more stars needed[-]\n(Or buy now!)", Info());

        World.Run("click btn_next");
        World.Run("click btn_next");
        // From car 1, two nexts go 1 → 2 → 0, so there are three cars and browsing wraps forward.
        Assert.Equal(0, CarDisplay.currentCarID);
        World.Run("click btn_prev");
        // Prev from car 0 wraps back to car 2.
        Assert.Equal(2, CarDisplay.currentCarID);
    }

    [Fact]
    public void BillingRefusesThePurchaseUntilATestMarksTheCarBought()
    {
        World.Start();
        Garage();
        World.Run("click btn_next");
        World.Run("click btn_buy");
        // The billing layer logs the purchase of car_1 as refused, and the car stays locked.
        Assert.Contains("purchaseItem(car_1): refused", World.Log);
        World.Run("click btn_prev");
        // Stepping away and back redraws car 1's state, which is how the test sees changes.
        World.Run("click btn_next");
        Assert.False(Shown("btn_playCar"));

        // After a forced purchase, the same prev/next redraw shows car 1 bought, playable and
        // marked unlocked.
        IAB_Manager.markBoughtForTest("car_1");
        World.Run("click btn_prev");
        World.Run("click btn_next");
        Assert.True(Shown("btn_playCar"));
        Assert.True(Shown("txt_bought"));
        Assert.False(Shown("btn_buy"));
        Assert.Equal("[00FF00]Unlocked![-]", Info());
    }

    [Fact]
    public void PlayingACarOrGoingBackSpawnsItAndReturnsToTheRound()
    {
        World.Start();
        IAB_Manager.markBoughtForTest("car_2");
        Garage();
        // Prev from car 0 wraps to car 2, the one just marked bought.
        World.Run("click btn_prev");
        World.Run("click btn_playCar");
        World.Frames(2);
        Assert.Equal(2, GameManager.cachedVehicleID);
        Assert.Equal(2, GameManager.Instance.selectedVehicle);
        Assert.Equal("Car_Taxi(Clone)", Motorcycle_Controller.playerCar.name);
        // Playing a car spawns it and shows the Controls panel; the HUD only appears once
        // Element_MobileHUD is called.
        Assert.Contains("panels: Controls\n", World.Screen());
        Screen_Manager.Instance.Element_MobileHUD();
        Assert.Contains("panels: MobileHUD BonusText ComboText\n", World.Screen());
        Assert.False(Shown("GarageCamera"));

        Screen_Manager.Instance.Screen_Garage();
        World.Frames(2);
        World.Run("click btn_next");
        World.Run("click btn_back_normal");
        World.Frames(2);
        // Browsing to car 0 and pressing back does not change the cached vehicle or the spawned
        // car.
        Assert.Equal(2, GameManager.cachedVehicleID);
        Assert.Equal("Car_Taxi(Clone)", Motorcycle_Controller.playerCar.name);

        // The next visit shows the car played, not the last one browsed.
        Screen_Manager.Instance.Element_MobileHUD();
        Screen_Manager.Instance.Screen_Garage();
        World.Frames(2);
        Assert.Equal(2, CarDisplay.currentCarID);
    }

    [Fact]
    public void StarsSavedByTheMissionsUnlockACar()
    {
        World.Start();
        PlayerPrefs.SetInt("mission_chase", (int)MissionHandler.CompletionTypes.ThreeStar);
        // Writing the pref alone leaves totalStars at 0; the unlock below shows the saved rating
        // is counted by the time the garage checks cars.
        Assert.Equal(0, CollectyCoin.totalStars);
        Garage();
        World.Run("click btn_next");
        Assert.True(Shown("btn_playCar"));
        Assert.False(Shown("btn_buy") || Shown("txt_bought"));
        // A ThreeStar rating counts as 3 stars, which meets car 1's threshold of 2.
        Assert.Equal("[00FF00]Unlocked![-]", Info());
        World.Run("click btn_next");
        // Car 2 needs 4 stars: 4 − 3 = 1 more.
        Assert.Equal("[FF0000]1 more stars needed[-]\n(Or buy now!)", Info());
    }
}
