// The host's part of the scenes: the objects the editor's scenes would hold, built in code. Art is a
// blank placeholder, a named empty object.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Scenes
{
    /// <summary>
    /// There is one billing item and one car-select drag button for each id, so three of each.
    /// </summary>
    public static readonly string[] ProductIDs = { "car_0", "car_1", "car_2" };

    /// <summary>Starts a fresh world with its saved data in prefsFile, and loads scene_Main.</summary>
    public static void Start(string prefsFile)
    {
        // The engine is booted before any scene is registered or loaded.
        EngineHost.Boot(prefsFile);
        // The root survives later loads, so it is built only while Rooter.self is null; each load
        // of scene_Main still gets a fresh Screen_Manager.
        EngineHost.RegisterScene("scene_Main", () => { if (Rooter.self == null) Root(); Make("Screen_Manager").AddComponent<Screen_Manager>(); });
        // Both city scenes are built by the same City method.
        EngineHost.RegisterScene("scene_TheCrazy", City);
        EngineHost.RegisterScene("scene_TheCity", City);
        EngineHost.RegisterScene("scene_LevelEnd", LevelEnd);
        Application.LoadLevel("scene_Main");
    }

    static GameObject Make(string name, Transform parent = null, bool active = true, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = new GameObject(name);
        // The parent is set before the position, so x, y and z are relative to the parent;
        // activation comes last.
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, z);
        // A child made active under an inactive parent stays hidden until that parent is switched
        // on.
        go.SetActive(active);
        return go;
    }

    static UILabel Label(string name, Transform parent, string text = "")
    {
        UILabel label = Make(name, parent).AddComponent<UILabel>();
        label.text = text;
        return label;
    }

    static Collider Trigger(GameObject go)
    {
        Collider c = go.AddComponent<Collider>();
        c.isTrigger = true;
        return c;
    }

    /// <summary>The root kept across loads: the UI and its panels, the managers and the vehicles.</summary>
    static void Root()
    {
        GameObject root = Make("Root");
        Rooter rooter = root.AddComponent<Rooter>();
        root.AddComponent<GoogleAnalytics>();
        root.AddComponent<IAS_Manager>();
        IAB_Manager billing = root.AddComponent<IAB_Manager>();
        // One empty item-details entry is added for each product id, holding only its ProductID.
        foreach (string id in ProductIDs) billing.ItemDetailsList.Add(new IAB_Manager.ItemDetails { ProductID = id });
        GameManager game = root.AddComponent<GameManager>();
        root.AddComponent<Backscreen_Manager>();
        root.AddComponent<Combo_Handler>();
        Instructor instructor = root.AddComponent<Instructor>();
        // Indexed by car id: with 3 stars saved, car 1 (which needs 2) is unlocked, while car 2
        // shows "1 more stars needed".
        instructor.carStars = new[] { 0, 2, 4 };

        game.MoreGames_URL = "https://example.com/more-games";
        game.Analytics_BundleID = "com.example.drivinggame";
        game.stuntsEnabled = true;
        game.combosEnabled = true;

        // The UI root and every panel under it start inactive; Screenshot lists only the panels
        // that are active themselves, in this child order.
        Transform ui = Make("UI Root", root.transform, false).transform;
        game.RootUI = ui.gameObject;
        rooter.MainMenu_Prefab = Make("MainMenu", ui, false);
        rooter.Controls_Prefab = Make("Controls", ui, false);
        // The HUD object serves both as the Rooter's prefab and as the parent of the score and
        // instructor labels.
        GameObject hud = rooter.MobileHUD_Prefab = Make("MobileHUD", ui, false);
        hud.AddComponent<mobileHUD_handler>();
        Score_Handler score = Label("ScoreLabel", hud.transform).gameObject.AddComponent<Score_Handler>();
        score.prependScoreLabel = true;
        score.animateScoreUpdate = true;
        score.gameObject.AddComponent<UITweener>();
        instructor.label = Label("InstructorLabel", hud.transform);
        rooter.BonusText_Prefab = Make("BonusText", ui, false);
        rooter.ComboText_Prefab = Make("ComboText", ui, false);
        rooter.ConfirmLevelEnd_Prefab = Make("ConfirmLevelEnd", ui, false);
        rooter.Radio_Prefab = Make("Radio", ui, false);
        GameObject back = rooter.BackScreen_Prefab = Make("BackScreen", ui, false);
        foreach (Backscreen_Handler.buttons b in Enum.GetValues(typeof(Backscreen_Handler.buttons)))
        {
            // One button per enum value, named after it, for example btn_ plus the value's name.
            Backscreen_Handler button = Make("btn_" + b, back.transform).AddComponent<Backscreen_Handler>();
            button.button = b;
        }
        rooter.LoadingAd_Prefab = Make("LoadingAd", ui, false);
        rooter.Loading_Prefab = Make("Loading", ui, false);
        rooter.Debug_Prefab = Make("Debug", ui, false);
        rooter.CarSelect_Prefab = CarSelect(ui);

        Transform vehicles = Make("Vehicles", root.transform).transform;
        // Three player vehicles, matching carStars and ProductIDs by index: two bikes and a taxi,
        // with rising slider figures.
        game.availableVehicles = new List<GameObject> { Vehicle("Bike_Red", vehicles, true, 0.6f), Vehicle("Bike_Blue", vehicles, true, 0.7f), Vehicle("Car_Taxi", vehicles, false, 0.8f) };
        // Opponents are built the same way but are kept in their own list.
        game.opponentVehicles = new List<GameObject> { Vehicle("Gang_Bike", vehicles, true, 0.7f), Vehicle("Gang_Car", vehicles, false, 0.8f) };
    }

    /// <summary>The garage's car select: its buttons, labels, sliders and one drag button a car.</summary>
    static GameObject CarSelect(Transform ui)
    {
        GameObject panel = Make("CarSelect", ui, false);
        CarDisplay display = panel.AddComponent<CarDisplay>();
        Moo_Purchase purchase = display.mooPurchase = panel.AddComponent<Moo_Purchase>();
        purchase.sub_cars = Make("sub_cars", panel.transform, false);
        foreach (string name in new[] { "prev", "next", "back_normal" })
            Button("btn_" + name, panel, name, "buttonPressed");
        display.btn_play = Button("btn_playCar", panel, "playCar", "buttonPressed").gameObject;
        // The buy button sends an empty string to buyItem; the component is kept as
        // buyButtonString and its object as btn_buy.
        display.buyButtonString = Button("btn_buy", panel, "", "buyItem");
        display.btn_buy = display.buyButtonString.gameObject;
        display.txt_bought = Label("txt_bought", panel.transform, "Bought");
        display.txt_unlocked = Label("txt_unlocked", panel.transform, "Unlocked");
        display.txt_locked = Label("txt_locked", panel.transform, "Locked");
        display.infoLabel = Label("txt_info", panel.transform);
        display.sliderSpeed = Make("slider_speed", panel.transform).AddComponent<UISlider>();
        display.sliderAccel = Make("slider_accel", panel.transform).AddComponent<UISlider>();
        display.sliderClimb = Make("slider_climb", panel.transform).AddComponent<UISlider>();
        display.centerComponent = Make("car_buttons", panel.transform).AddComponent<UICenterOnChild>();
        display.dragButtons = new List<GameObject>();
        for (int i = 0; i < ProductIDs.Length; i++)
        {
            // Drag buttons sit 200 units apart along x (0, 200 and 400) under the centering
            // component.
            GameObject drag = Make("drag_car_" + i, display.centerComponent.transform, true, i * 200f);
            drag.AddComponent<UIWidget>();
            display.dragButtons.Add(drag);
        }
        return panel;
    }

    static ClickSendString Button(string name, GameObject panel, string text, string method)
    {
        ClickSendString button = Make(name, panel.transform).AddComponent<ClickSendString>();
        // Tapping the button sends method(text) to the panel through ClickSendString.OnClick.
        button.target = panel;
        button.myString = text;
        button.functionName = method;
        return button;
    }

    /// <summary>A vehicle to be copied, inactive: the player's scripts, the AI's and the physics' stand-ins.</summary>
    static GameObject Vehicle(string name, Transform parent, bool bike, float figure)
    {
        // Templates are built inactive under Vehicles at (90, 1.68, -190), to be copied rather
        // than driven.
        GameObject go = Make(name, parent, false, 90f, 1.68f, -190f);
        go.tag = "AIVehicle";
        go.AddComponent<ObjectHide>();
        go.AddComponent<Rigidbody>();
        go.AddComponent<Collider>();
        Motorcycle_Controller mc = go.AddComponent<Motorcycle_Controller>();
        // Only non-bikes are marked convertible.
        mc.isConvertible = !bike;
        mc.seats = new[] { Make("Seat", go.transform, true, 0f, 1f, 0f).transform };
        mc._garageCameraDistance = 6f;
        mc._garageCameraHeight = 2f;
        mc._garageCameraTargHeight = 0.8f;
        mc._garageSliderSpeed = figure;
        mc._garageSliderAccel = figure - 0.1f;
        // The garage sliders are derived from figure: 0.7 gives speed 0.7, acceleration 0.6 and
        // traction 0.5.
        mc._garageSliderTraction = figure - 0.2f;
        go.AddComponent<CarMain>();
        AIHandler ai = Driver(go, bike);
        ai.aggressiveDriving = true;
        ai.enabled = false;
        // The AI and its GPS trail start disabled on every template.
        ai.NavGPS.enabled = false;
        // spawnVehicle sets CarControl on every vehicle, bikes too.
        if (bike) go.AddComponent<CarControl>();
        go.AddComponent<CVehicle>();
        return go;
    }

    /// <summary>A city: cameras, the minimap, the mission, the traffic, the fences and the garage.</summary>
    static void City()
    {
        // Each city load builds its own Screen_Manager.
        Make("Screen_Manager").AddComponent<Screen_Manager>();
        GameObject cam = Make("GameCamera", null, true, 90f, 10f, -200f);
        cam.AddComponent<Camera>();
        cam.AddComponent<CamEffects>();

        GameObject miniCam = Make("MinimapCamera");
        // A pitch of 90 degrees points the minimap camera straight down.
        miniCam.transform.eulerAngles = new Vector3(90f, 0f, 0f);
        MinimapCamera minimapCamera = miniCam.AddComponent<MinimapCamera>();
        minimapCamera.SelfCamera = miniCam.AddComponent<Camera>();
        MinimapManager minimap = Make("MinimapManager").AddComponent<MinimapManager>();
        minimap.markerRoot = Make("Minimap", minimap.transform).transform;
        // Markers inside the view land within 100 UI units of the minimap centre, and off-view
        // markers are drawn at that distance.
        minimap.mapRadius = 100f;

        MissionManager missions = Make("MissionManager").AddComponent<MissionManager>();
        missions.gameObject.AddComponent<AudioSource>();
        List<AudioClip> clips = new List<AudioClip>();
        // One clip per MissionSounds value, named after it, in the order Enum.GetValues returns.
        foreach (MissionManager.MissionSounds s in Enum.GetValues(typeof(MissionManager.MissionSounds))) clips.Add(new AudioClip(s.ToString()));
        missions.clips = clips.ToArray();
        missions.doTaxiSounds = true;
        Mission();

        GameObject traffic = Make("Traffic");
        SimpleTrafficSpawner spawner = traffic.AddComponent<SimpleTrafficSpawner>();
        Transform loop = Make("Loop_0", traffic.transform).transform;
        // Corners of a 60-unit square, in driving order: waypoint 0 at (0,0) through waypoint 3 at
        // (60,0).
        float[,] points = { { 0, 0 }, { 0, 60 }, { 60, 60 }, { 60, 0 } };
        for (int i = 0; i < points.GetLength(0); i++) Make("Waypoint_" + i, loop, true, points[i, 0], 0f, points[i, 1]);
        spawner.groups = new[] { loop };
        Traffic("TrafficCar", false, 0, 0f);
        // The bike starts 10 units to the side of the car and from waypoint 2 instead of waypoint
        // 0.
        Traffic("TrafficBike", true, 2, 10f);
        // Six beacons named x_BEACON1 to x_BEACON6.
        for (int i = 1; i <= 6; i++) Make("x_BEACON" + i);

        Fence("Fence", 100f, false);
        // The second fence is always enabled; the first passes false.
        Fence("Fence_AlwaysOn", 110f, true);

        GameObject garage = Make("xx_Garage_Container", null, true, 0f, 0f, -400f);
        // The garage set starts inactive; its camera sits 2 up and 6 back, the same figures the
        // vehicles' garage camera fields hold.
        GameObject set = Make("GarageSet", garage.transform, false);
        GameObject garageCamera = Make("GarageCamera", set.transform, true, 0f, 2f, -6f);
        garageCamera.AddComponent<Camera>();
        garageCamera.AddComponent<GarageCamera>();
        // The spawn point sits inside a parent that is named separately.
        Make("named_turntable_spawnpoint", Make("named_turntable_parent", set.transform).transform);
    }

    /// <summary>One chase mission: its children, two starts a team, pickups, dropoffs, targets and dummies.</summary>
    static void Mission()
    {
        GameObject go = Make("Mission_Chase", null, true, 200f, 0f, -200f);
        // The mission root carries a trigger collider of its own.
        Trigger(go);
        MissionHandler mission = go.AddComponent<MissionHandler>();
        mission.myName = "chase";
        Transform t = go.transform;
        // The endpoint is a trigger placed at (50, 0, 50) from the mission, with TriggerUp on it.
        Trigger(Make("endpoint", t, true, 50f, 0f, 50f)).gameObject.AddComponent<TriggerUp>();
        Make("startpoint", t, true, 0f, 0f, 10f);
        // Entering the person point runs CStartPlayer, which starts a mission only when none is
        // current.
        Trigger(Make("personpoint", t, true, 0f, 0f, 5f)).gameObject.AddComponent<CStartPlayer>();
        Make("carperson", t, true, 0f, 0f, 5f);
        // Friendly starts are 10 units to one side and other starts 10 to the other, two for each
        // team.
        mission.starts_friendly = new[] { Make("start_friendly_0", t, true, -10f, 0f, 0f), Make("start_friendly_1", t, true, -10f, 0f, 10f) };
        mission.starts_other = new[] { Make("start_other_0", t, true, 10f, 0f, 0f), Make("start_other_1", t, true, 10f, 0f, 10f) };
        mission.pickup_locations = new[] { Make("pickup_0", t, true, 0f, 0f, 100f), Make("pickup_1", t, true, 100f, 0f, 100f) };
        mission.dropoffs_friendly = new[] { Make("dropoff_friendly_0", t, true, -100f, 0f, 0f), Make("dropoff_friendly_1", t, true, -100f, 0f, 100f) };
        mission.dropoffs_others = new[] { Make("dropoff_other_0", t, true, 200f, 0f, 0f), Make("dropoff_other_1", t, true, 200f, 0f, 100f) };
        // The player's target is friendly and the AI's is not.
        mission.playerTarget = Target("target_player", t, true);
        mission.aiTarget = Target("target_ai", t, false);
        mission.dummy_contra = Make("dummy_contra", t);
        mission.dummy_dropoff_friendly = Make("dummy_dropoff_friendly", t);
        mission.dummy_dropoff_other = Make("dummy_dropoff_other", t);
    }

    static MissionTarget Target(string name, Transform parent, bool friendly)
    {
        GameObject go = Make(name, parent);
        Trigger(go);
        MissionTarget target = go.AddComponent<MissionTarget>();
        target.isFriendly = friendly;
        return target;
    }

    /// <summary>A traffic car or bike on loop 0, driven by AIHandler from its own first waypoint, with the trigger other drivers see it by.</summary>
    static void Traffic(string name, bool bike, int firstWaypoint, float x)
    {
        GameObject go = Make(name, null, true, x, 0f, -10f);
        go.tag = "AIVehicle";
        // Freezing every axis keeps traffic cars from being moved by physics.
        go.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
        Trigger(go);
        GameObject triggers = Make("CarTriggers", go.transform);
        // Other drivers find this car through the child tagged CarTriggers, which also carries a
        // trigger.
        triggers.tag = "CarTriggers";
        Trigger(triggers);
        AIHandler ai = Driver(go, bike);
        // Current and initial waypoint start equal, so the driver begins at its own first
        // waypoint.
        ai.currentWaypoint = ai.initialWaypoint = firstWaypoint;
    }

    /// <summary>An AI driver with its navigation agent, its GPS trail and the bike's or the car's controls.</summary>
    static AIHandler Driver(GameObject go, bool bike)
    {
        NavMeshAgent agent = go.AddComponent<NavMeshAgent>();
        AIHandler ai = go.AddComponent<AIHandler>();
        ai.NavAgent = agent;
        AIGPSHandler gps = ai.NavGPS = go.AddComponent<AIGPSHandler>();
        // The AI and its GPS share one navigation agent, and the GPS refers back to the AI.
        gps.NavAgent = agent;
        gps.SelfAI = ai;
        gps.GPSTrail = go.AddComponent<LineRenderer>();
        // Bikes get BikeControl only; cars get CarControl and CarDamage.
        if (bike) ai.bikeScript = go.AddComponent<BikeControl>();
        else
        {
            ai.CarControlScript = go.AddComponent<CarControl>();
            ai.CarDamageScript = go.AddComponent<CarDamage>();
        }
        return ai;
    }

    /// <summary>A fence on the Ignore Raycast layer, held upright until the player's car knocks it over.</summary>
    static void Fence(string name, float x, bool alwaysEnabled)
    {
        GameObject go = Make(name, null, true, x, 0f, -100f);
        // The fence is on the Ignore Raycast layer.
        go.layer = LayerMask.NameToLayer("Ignore Raycast");
        go.AddComponent<FenceCollider>().m_alwaysEnabled = alwaysEnabled;
        // Its rigidbody is frozen on every axis.
        go.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeAll;
        go.AddComponent<Collider>();
        go.AddComponent<Renderer>();
    }

    /// <summary>The level end: the run's score and the high score.</summary>
    static void LevelEnd()
    {
        Make("Screen_Manager").AddComponent<Screen_Manager>();
        GameObject panel = Make("LevelEndPanel");
        // The run's score label has the score prepended, while the second label shows the high
        // score.
        Label("RunScoreLabel", panel.transform).gameObject.AddComponent<Score_Handler>().prependScoreLabel = true;
        Label("HighScoreLabel", panel.transform).gameObject.AddComponent<Score_Handler>().highscore = true;
    }
}
