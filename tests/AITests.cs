/*
 * Drives a scripted world frame by frame with xUnit facts to check the traffic AI, its GPS trail,
 * debug beacons and breakable fences. Each fact starts with World.Start, most open a round with
 * World.Round, then move objects directly or through World.Run text commands, and advance time
 * with World.Frames or a "wait" command. The assertions read the inputs the AI leaves on
 * CarControl and BikeControl and fields of AIHandler and AIGPSHandler. Drive and Obstacle set up
 * the shared scene for the obstacle facts: a released traffic car with the player's car placed
 * relative to it.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AITests
{
    /// <summary>
    /// Looked up again on every use, so it follows whichever active object named TrafficCar exists
    /// after World.Start; with none, Find gives null and reading transform throws.
    /// </summary>
    static Transform Car { get { return GameObject.Find("TrafficCar").transform; } }

    static AIHandler AI { get { return Car.GetComponent<AIHandler>(); } }

    static CarControl Inputs { get { return Car.GetComponent<CarControl>(); } }

    static Vector3 V(float x, float z) { return new Vector3(x, 0f, z); }

    /// <summary>A round with the traffic car's brake let go of (2 s after it starts) and the player's car held still.</summary>
    static void Drive()
    {
        World.Start();
        World.Round();
        World.Run("trigger TrafficCar player");
        World.Frames(150);
    }

    /// <summary>The player's car at (x, z) from the traffic car, turned yaw; the traffic car rolls on half a unit a frame.</summary>
    static void Obstacle(float x, float z, float yaw)
    {
        // The traffic car stands at (0, −10) facing +z and the player's car at (x, z − 10), so
        // their offset is (x, z); the move command takes a position and then Euler angles.
        // Obstacle(0, 15, 180) puts the player at (0, 0, 5), facing the traffic car.
        Car.position = V(0f, -10f);
        Car.eulerAngles = Vector3.zero;
        World.Run("move player " + x + " 0 " + (z - 10f) + " 0 " + yaw + " 0");
        // Four half-unit steps leave the traffic car at (0, −8), so a 15-unit gap is 13 by the
        // time the caller asserts.
        for (int i = 0; i < 4; i++)
        {
            Car.position += Vector3.forward * 0.5f;
            World.Frames(1);
        }
    }

    [Fact]
    public void TrafficWaitsForThePlayerThenDrivesRoundTheLoop()
    {
        World.Start();
        Screen_Manager.Instance.Screen_MainGame(true);
        World.Frames(3);
        Assert.True(Motorcycle_Controller.playerCar == null);
        Assert.Equal(RigidbodyConstraints.FreezeAll, Car.rigidbody.constraints);
        Assert.Equal(0f, Inputs.motorInput);
        World.Frames(7);
        Screen_Manager.Instance.Element_MobileHUD();
        World.Frames(5);

        // Five frames after the mobile HUD appears, the car is unfrozen and heads for the first
        // waypoint in first gear at full throttle.
        Assert.Equal(RigidbodyConstraints.None, Car.rigidbody.constraints);
        Assert.Equal(V(0f, 0f), AI.StoredDestination);
        Assert.Equal(1, Inputs.gearInput);
        Assert.Equal(1f, Inputs.motorInput);
        AI.NavAgent.speed = 0.5f;
        World.Frames(2);
        Assert.Equal(0.5f, Inputs.motorInput);

        // Within 5 units of a waypoint it heads for the next, and from the last on to the first.
        Vector3[] loop = { V(0f, 0f), V(0f, 60f), V(60f, 60f), V(60f, 0f), V(0f, 0f) };
        // The 3-unit offset lies inside the 5-unit reach; at i = 3 the car stands at (63, 0), and
        // loop[4] is the first waypoint again.
        for (int i = 0; i < 4; i++)
        {
            Car.position = loop[i] + V(3f, 0f);
            World.Frames(30);
            Assert.Equal(loop[i + 1], AI.StoredDestination);
        }
        // The third argument makes xUnit compare both values after rounding them to three decimal
        // places.
        Assert.Equal(-0.25f, Inputs.steerInput, 3);

        // The traffic bike, made aggressive: into the loop's right-angle corner it brakes 0.2 and
        // pulls the handbrake on alternate frames; on a straight-on leg it brakes from its steering alone.
        Transform trafficBike = GameObject.Find("TrafficBike").transform;
        trafficBike.GetComponent<AIHandler>().aggressiveDriving = true;
        BikeControl bike = trafficBike.GetComponent<BikeControl>();
        HashSet<float> handbrake = new HashSet<float>();
        // (20, 60) lies between the waypoints (0, 60) and (60, 60); the set records every
        // handbrake value seen over twelve frames, in whatever order.
        trafficBike.position = V(20f, 60f);
        for (int i = 0; i < 12; i++)
        {
            World.Frames(1);
            handbrake.Add(bike.AI_HANDBRAKE);
        }
        Assert.Equal(1f, bike.AI_ACCEL);
        Assert.Equal(0.2f, bike.AI_BRAKE, 3);
        Assert.Equal(new HashSet<float> { 0f, 1f }, handbrake);

        handbrake.Clear();
        trafficBike.position = V(60f, 100f);
        // A yaw of 180° points it along −z, so from (60, 100) it faces down the x = 60 line toward
        // (60, 60).
        trafficBike.eulerAngles = new Vector3(0f, 180f, 0f);
        for (int i = 0; i < 12; i++)
        {
            World.Frames(1);
            handbrake.Add(bike.AI_HANDBRAKE);
        }
        Assert.Equal(0f, bike.AI_BRAKE, 3);
        Assert.Equal(new HashSet<float> { 0f }, handbrake);
    }

    [Fact]
    public void WaypointIsReachedWithin5UnitsOr32WhenAggressive()
    {
        World.Start();
        World.Round();
        // (0, −6) is 6 units from (0, 0), beyond the 5-unit reach, so the destination stays put;
        // later, (0, −30) is 30 units away, inside the aggressive 32, so it moves on to (0, 60).
        Car.position = V(0f, -6f);
        World.Frames(30);
        Assert.Equal(V(0f, 0f), AI.StoredDestination);

        AI.aggressiveDriving = true;
        Car.position = V(0f, -30f);
        World.Frames(30);
        Assert.Equal(V(0f, 60f), AI.StoredDestination);
    }

    [Fact]
    public void CalmDriverBrakesAndSteersForAHeadOnCarAheadUntilItLeaves()
    {
        Drive();
        Obstacle(0f, 15f, 180f);
        Assert.True(AI.obstacleInFront);
        Assert.Equal(0.44f, Inputs.steerInput, 3);
        Assert.Equal(0.14f, Inputs.brakeInput, 3);

        World.Run("untrigger TrafficCar player");
        Obstacle(0f, 15f, 180f);
        Assert.False(AI.obstacleInFront);
        Assert.Equal(0f, Inputs.steerInput);
    }

    [Fact]
    public void ObstaclesBesideOrBehindSteerTheCalmDriverAway()
    {
        Drive();
        // At yaw 0 the car ahead points the same way as the traffic car; this gives full braking
        // and no steering, against 0.14 brake and 0.44 steer head-on.
        Obstacle(0f, 15f, 0f);
        Assert.Equal(0f, Inputs.steerInput);
        Assert.Equal(1f, Inputs.brakeInput);
        // An x of −3 puts the player's car on the left and +3 on the right; the sign of the
        // steering flips with the side.
        Obstacle(-3f, 15f, 180f);
        Assert.True(AI.obstacleLeft);
        Assert.Equal(0.44f, Inputs.steerInput, 3);
        Obstacle(3f, 15f, 180f);
        Assert.True(AI.obstacleRight);
        Assert.Equal(-0.44f, Inputs.steerInput, 3);
        Obstacle(-3f, 15f, 0f);
        Assert.Equal(0f, Inputs.steerInput);
        Assert.Equal(1f, Inputs.brakeInput);

        // Behind, only another car's trigger counts.
        Obstacle(-3f, -5f, 0f);
        Assert.False(AI.obstacleBehindLeft);
        Motorcycle_Controller.playerCar.tag = "CarTriggers";
        Obstacle(-3f, -5f, 0f);
        Assert.Equal(0.08f, Inputs.steerInput, 3);
        Obstacle(3f, -5f, 0f);
        Assert.Equal(-0.08f, Inputs.steerInput, 3);
    }

    [Fact]
    public void StuckAggressiveDriverIsTurnedBackThenPutBackAtItsStart()
    {
        World.Start();
        World.Round();
        // The player's car is parked far off at (100, −95) with yaw 30; twenty seconds of a calm
        // round leave the 45° heading untouched.
        World.Run("move player 100 0 -95 0 30 0");
        Car.position = V(5f, -10f);
        Car.eulerAngles = new Vector3(0f, 45f, 0f);
        World.Run("wait 20");
        Assert.Equal(45f, Car.eulerAngles.y, 3);

        AI.aggressiveDriving = true;
        World.Run("trigger TrafficCar player");
        // The waits add up: 3.2 s after the trigger the car is turned to yaw 0 where it stands,
        // with its collision list empty; after 3 s more it is back at the round's start, (0, −10).
        World.Run("wait 3.2");
        Assert.Equal(0f, Car.eulerAngles.y, 3);
        Assert.Equal(V(5f, -10f), Car.position);
        Assert.Empty(AI.colls);

        World.Run("wait 3");
        Assert.Equal(V(0f, -10f), Car.position);

        // The player's own parked car is left alone.
        Assert.Equal(new Vector3(100f, 0f, -95f), Motorcycle_Controller.playerCar.transform.position);
        Assert.Equal(30f, Motorcycle_Controller.playerCar.transform.eulerAngles.y, 3);
    }

    [Fact]
    public void MissionDriversHeadForTheirTargetsAndTheBearerTurnsToIt()
    {
        World.Start();
        World.Round();
        World.Run("trigger personpoint player");
        // Five frames after the person-point trigger, four AIHandlers have an override target; the
        // one on the player's car keeps a zero stored destination.
        World.Frames(5);
        int drivers = 0;
        foreach (AIHandler ai in Object.FindObjectsOfType<AIHandler>())
        {
            if (ai.overrideTarget == null) continue;
            if (ai.transform == Motorcycle_Controller.playerCar.transform) Assert.Equal(Vector3.zero, ai.StoredDestination);
            else Assert.Equal(ai.overrideTarget.transform.position, ai.StoredDestination);
            drivers++;
        }
        Assert.Equal(4, drivers);

        Transform friend = GameObject.Find("xF_Bike_Red(Clone)").transform;
        friend.GetComponent<Motorcycle_Controller>().isBearer = true;
        friend.position = V(190f, -140f);
        World.Frames(5);
        Assert.Equal(0f, friend.eulerAngles.y, 3);
        friend.position = V(190f, -110f);
        World.Frames(5);
        Assert.InRange(friend.eulerAngles.y, 1f, 45f);
    }

    [Fact]
    public void GpsTrailHoldsThePathTenUpFollowsTheZoomAndDisableHidesIt()
    {
        World.Start();
        World.Round();
        AIGPSHandler gps = Car.GetComponent<AIGPSHandler>();
        // Each corner is raised 10 units: the car at (0, −10) and the waypoint (0, 0) become (0,
        // 10, −10) and (0, 10, 0), and DistToNextCorner is the 10 units between them.
        Assert.Equal(new[] { new Vector3(0f, 10f, -10f), new Vector3(0f, 10f, 0f) }, gps.GPSTrail.positions);
        Assert.Equal(10f, gps.DistToNextCorner);
        Assert.Equal(1f, gps.GPSTrail.startWidth);
        MinimapManager.Instance.ZoomLevel = 2;
        World.Frames(1);
        Assert.Equal(2f, gps.GPSTrail.endWidth);

        gps.DisableGPS();
        World.Frames(5);
        Assert.False(gps.GPSTrail.enabled);
        Assert.True(AI.NavAgent.isStopped);

        // Disabled before a new path is drawn, with line drawing off, it stays stopped too.
        gps.SetDestination(V(0f, 0f));
        gps.DrawLines = false;
        gps.DisableGPS();
        World.Frames(2);
        Assert.True(AI.NavAgent.isStopped);
    }

    [Fact]
    public void GpsTrailWaitsForACompletePathThenRestsUntilSetDestination()
    {
        World.Start();
        World.Round();
        AIGPSHandler gps = Car.GetComponent<AIGPSHandler>();
        // A new NavMeshPath starts with no corners and the status PathInvalid; three frames after
        // the car is moved to (0, −40), the trail still begins at the old point (0, 10, −10).
        AI.StoredPath = new NavMeshPath();
        gps.SetDestination(V(0f, 0f));
        Car.position = V(0f, -40f);
        World.Frames(3);
        Assert.Equal(new Vector3(0f, 10f, -10f), gps.GPSTrail.positions[0]);

        AI.RecoverVehicle();
        World.Frames(3);
        Assert.Equal(new Vector3(0f, 10f, -40f), gps.GPSTrail.positions[0]);
        Assert.Equal(40f, gps.DistToNextCorner);

        Car.position = V(0f, -30f);
        AI.RecoverVehicle();
        World.Frames(3);
        // Recovering again from (0, −30) keeps the distance at 40 until SetDestination is called,
        // which gives the 30 units from (0, −30) to (0, 0).
        Assert.Equal(40f, gps.DistToNextCorner);
        gps.SetDestination(V(0f, 0f));
        World.Frames(1);
        Assert.Equal(30f, gps.DistToNextCorner);
    }

    [Fact]
    public void DebugBeaconsStandAtTheDestinations()
    {
        World.Start();
        World.Round();
        AI.NavAgent.SetDestination(V(5f, 5f));
        AI.doDebug();
        // The car at (3, 0) is within reach of the first waypoint, so it moves on to (0, 60);
        // together with the agent destination (5, 5), this sets the six beacon positions expected
        // below.
        Car.position = V(3f, 0f);
        World.Frames(30);
        Vector3[] expected = { V(0f, 60f), V(5f, 5f), V(60f, 60f), V(0f, 60f), V(60f, 60f), V(5f, 5f) };
        for (int i = 0; i < 6; i++) Assert.Equal(expected[i], GameObject.Find("x_BEACON" + (i + 1)).transform.position);
    }

    [Fact]
    public void FenceTurnsSolidNearThePlayerFallsToAHardHitAndGoesNextTime()
    {
        World.Start();
        World.Round();
        GameObject fence = GameObject.Find("Fence");
        GameObject always = GameObject.Find("Fence_AlwaysOn");
        Assert.False(fence.GetComponent<Renderer>().enabled);
        Assert.True(fence.rigidbody.isKinematic && fence.collider.isTrigger);
        Assert.False(always.rigidbody.isKinematic || always.collider.isTrigger);

        // At (100, −80) the player is near enough for the fence to turn visible and solid in one
        // frame; a hit of 6 frees it, while the next fact shows that 5 leaves it frozen.
        World.Run("move player 100 0 -80");
        World.Frames(1);
        Assert.True(fence.GetComponent<Renderer>().enabled);
        Assert.False(fence.rigidbody.isKinematic || fence.collider.isTrigger);
        World.Run("hit Fence 6");
        Assert.True(FenceCollider.pendingHit);
        Assert.Equal(RigidbodyConstraints.None, fence.rigidbody.constraints);
        Assert.Equal(RigidbodyInterpolation.Interpolate, fence.rigidbody.interpolation);
        Assert.Equal(LayerMask.NameToLayer("Default"), fence.layer);

        // At (100, −200) the fence turns kinematic again but the always-on one does not; when the
        // player comes back, the fence is gone.
        World.Run("move player 100 0 -200");
        World.Frames(1);
        Assert.True(fence.rigidbody.isKinematic);
        Assert.False(always.rigidbody.isKinematic);
        World.Run("move player 100 0 -80");
        World.Frames(1);
        // This uses the overloaded == on engine objects, which in this stub counts a destroyed
        // object as null.
        Assert.True(fence == null);
    }

    [Fact]
    public void FenceStandsAHitNoFasterThanItsSpeed()
    {
        World.Start();
        World.Round();
        World.Run("move player 100 0 -80");
        World.Frames(1);
        World.Run("hit Fence 5");
        Assert.False(FenceCollider.pendingHit);
        Assert.Equal(RigidbodyConstraints.FreezeAll, GameObject.Find("Fence").rigidbody.constraints);
    }
}
