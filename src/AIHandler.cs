/*
 * Drives an AI car or bike each physics step. A pending updateReason makes it take its target from
 * an override MissionTarget or from SimpleTrafficSpawner's waypoint for currentGroup and
 * currentWaypoint, and ask NavAgent to calculate StoredPath. Aggressive drivers steer toward the
 * path's next corner, others straight at the target. The steer, speed, brake and handbrake values
 * are then adjusted for obstacles that trigger colliders have collected, for reversing timers and
 * for sharp turns. They are written to CarControl or BikeControl, and an aggressive vehicle that
 * barely moves for three seconds is recovered.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIHandler : MonoBehaviour {
	
	public int GroupID { get; set; }

	public bool aggressiveDriving;
	public bool playerTeam;
	
    public MissionTarget overrideTarget;

    public NavMeshAgent NavAgent;

	public AIGPSHandler NavGPS;

	public AIHandler.AITypes AIBehaviour;

	public CarControl CarControlScript;
	public CarDamage CarDamageScript;
	public BikeControl bikeScript;
	
	public TextMesh PositionLabelMesh;

    /// <summary>
    /// Created in Start and filled by CalculatePath in FixedUpdate; AIGPSHandler draws this same
    /// path.
    /// </summary>
    [HideInInspector]
	public NavMeshPath StoredPath;

	public int TotalPointsVisited;
	
	bool IsReversing;
	public float reverseAngle;
	float lastStuckCheckTime;
	public int LastWaypointID { get; set; }
	public int AIID { get; set; }

	private float lastRestoredTime;	

	bool FireActive;
	bool SmokeActive;

	Vector3 InitialPosition;
	Quaternion InitialRotation;

	public bool IsVehicleDestroyed { get; set; }

	/// <summary>
	/// The initial pose saved here is what RecoverVehicle restores, and _transform must be set
	/// before FixedUpdate uses it. _myController stays null unless aggressiveDriving is set, which
	/// disables the bearer turn.
	/// </summary>
	void Start() {
		_transform = transform;
		TotalPointsVisited = 0;
		IsReversing = false;
		StoredDestination = Vector3.zero;
		IsVehicleDestroyed = false;
		lastStuckCheckTime = 0f;
		rigidbody.velocity = Vector3.zero;
		rigidbody.angularVelocity = Vector3.zero;
		InitialPosition = transform.position;
		InitialRotation = transform.rotation;
		if (aggressiveDriving) {
			_myController = GetComponent<Motorcycle_Controller>();
		}
		
    StoredPath = new NavMeshPath();
	}

	void OnDisable() {
		if (CarDamageScript != null) {
			CarDamageScript.DoBounce();
		}
	}

	/// <summary>
	/// Rotation is always restored; position and waypoint index only when ResetPosition is true.
	/// Replacing colls empties the obstacle list. The recover reason makes the next step
	/// recalculate the path without advancing the waypoint, since only nearCorner increments it.
	/// </summary>
	public void RecoverVehicle(bool ResetPosition = false) {
		if (ResetPosition) {
			transform.position = InitialPosition;
			currentWaypoint = initialWaypoint;
		}
		
		transform.rotation = InitialRotation;
		lastRestoredTime = Time.time;
		colls = new List<Collider>();
		updateReason = reasonType.recover;
	}
	
	public bool onMesh;
	public bool lastOnMehsh;
	public bool lastOnMesh;
	public bool gotValidCorners;
	private Motorcycle_Controller _myController;
	
	/// <summary>
	/// Nothing runs until Motorcycle_Controller.playerCar exists; the first step after that frees
	/// all rigidbody constraints, once.
	/// </summary>
	void FixedUpdate() {
		fixedFrameCount++;
		if (Motorcycle_Controller.playerCar == null) {
			return;
		}

		if (!freeEverything) {
			freeEverything = true;
			rigidbody.constraints = RigidbodyConstraints.None;
		}
		
    if (!gotStartPos) {
      gotStartPos = true;
      _startPos = transform.position;
      NavAgent.autoRepath = true;
    }
		
		// Non-aggressive values decay by half each step instead of resetting. WantedSpeed is
		// rewritten below unless the vehicle is destroyed, so a destroyed one coasts on 1, 0.5,
		// 0.25 and so on.
		if (aggressiveDriving) {
			WantedAngle = 0f;
			WantedSpeed = 0f;
			WantedHandbrake = 0f;
			WantedBrake = 0f;
		} else {
			WantedAngle*=0.5f;
			WantedSpeed*=0.5f;
			WantedHandbrake*=0.5f;
			WantedBrake*=0.5f;
		}

    // While the timer is positive it counts down by the physics step and the vehicle gets all-zero
    // inputs, skipping path updates, steering and the stuck check.
    if (reverseOverrideTimer > 0f) {
			reverseOverrideTimer -= Time.fixedDeltaTime;
			
			WantedAngle = 0f;
			WantedBrake = 0f;
			WantedHandbrake = 0f;
			WantedSpeed = 0f;
			
			UpdateCarController();
			return;
		}
		
		bool IsCarTouchGround = false;
		float localSpeed = 0f;

		IsReversing = false;
		if (CarControlScript != null) {
			IsCarTouchGround = CarControlScript.isOnRoad();
		}else {
			IsCarTouchGround = bikeScript.isOnRoad();
		}
		
		// These defaults are used by non-aggressive drivers and whenever the path check below
		// fails.
		Vector3 localWaypoints = StoredDestination;
		Vector3 afterWaypoint = AfterDestination;
		
		bool gotWaypoint = false;
		bool gotAfterWaypoint = false;
		// This tests the agent's own path, not StoredPath.
		bool isPathComplete = !NavAgent.pathPending && NavAgent.pathStatus == NavMeshPathStatus.PathComplete;
		uint navLayerMask = uint.MaxValue;

		lastOnMesh = onMesh;

		onMesh = true;

		if (aggressiveDriving) {
			// onMesh is true only if the navmesh lies within 1 unit of the vehicle; other drivers
			// always count as on the mesh.
			onMesh = NavMesh.SamplePosition(_transform.position, out nullHit, 1f , (int)navLayerMask);
		}

		if (aggressiveDriving && isPathComplete && StoredPath != null && StoredPath.corners.Length > 0 && onMesh) {
			// The loop only tests the length: two corners set gotWaypoint and three or more also
			// set gotAfterWaypoint. Corner 0 is the path start, so corner 1 is the next turn and
			// corner 2 the one after.
			for (int i=0; i < StoredPath.corners.Length; i++) {

				if (i == 1) {
					gotWaypoint = true;
					if (debugMode) {
						Debug.Log("StoredA "+ StoredPath.corners[i]);
					}
				}
				
				if (i == 2) {
					gotAfterWaypoint = true;
					if (debugMode) {
						Debug.Log("StoredB "+ StoredPath.corners[i]);
					}
				}
			}

			if (gotWaypoint && gotAfterWaypoint) {
				localWaypoints = StoredPath.corners[1];
				afterWaypoint = StoredPath.corners[2];
			} else if (gotWaypoint && !gotAfterWaypoint){
				localWaypoints = StoredPath.corners[1];
				afterWaypoint = StoredDestination;
			} else {
				localWaypoints = StoredDestination;
				afterWaypoint = AfterDestination;
			}
		}
		

		// Within 20 units (400 is 20 squared) the yaw is turned directly toward the target. A
		// point 90 degrees to the right gives 0.25, and with a 0.02 s step 0.02 × 0.25 × 200 × 6
		// turns 6 degrees that step.
		if (aggressiveDriving && _myController != null && _myController.isBearer) {
			//Rotate towards dest
			float bearerSqrDistance = (StoredDestination - _transform.position).sqrMagnitude;
			if (bearerSqrDistance < 400f) {
				float angleToDestination = relativeAngleToPoint(StoredDestination);
				_transform.localEulerAngles += Vector3.up * Time.fixedDeltaTime * angleToDestination * artificialTurnForce * 6.0f;
			}
		}


		float testDistance = (StoredDestination - _transform.position).sqrMagnitude;
		
		// Squared radii avoid a square root: 32 units for aggressive drivers, 5 for others.
		float sqrReachRadius = aggressiveDriving ? 32f*32f : 5f*5f;
		bool close = testDistance < sqrReachRadius;
		
		// While close, only every seventh physics step asks for a nearCorner update, so the
		// waypoint index advances at most once per seven steps.
		if (close && fixedFrameCount%7 == 0) {
			updateReason = reasonType.nearCorner;
		}
		
		// The reason is cleared before work starts, so any new reason set later this step triggers
		// the next update. The default enum value init is not dontupdate, so the very first step
		// calculates a path.
		if (updateReason != reasonType.dontupdate) {
			reasonType goingToDo =updateReason;
			updateReason = reasonType.dontupdate;
			
			if (debugMode) {
				Debug.Log("Update: Reason == "+goingToDo);
			}
			
			bool shouldIncrement = goingToDo == reasonType.nearCorner;
			StoredDestination = overrideTarget != null ? overrideTarget.transform.position : SimpleTrafficSpawner.posForWaypoint(currentGroup, currentWaypoint);	
			// With an override target there is no next waypoint, so the leg after it is taken as straight on.
			AfterDestination = overrideTarget != null ? StoredDestination + (StoredDestination - _transform.position) : SimpleTrafficSpawner.posForWaypoint(currentGroup, currentWaypoint + 1);
			NavAgent.CalculatePath(StoredDestination, StoredPath);
			
			// Every vehicle with a GPS draws lines, but the GPS is only given a new destination in
			// debug mode.
			if (NavGPS != null) {
				NavGPS.DrawLines = true;
			}
			if (NavGPS != null && debugMode) {
				NavGPS.SetDestination(StoredDestination);
			}
			
			if (shouldIncrement) {
				// The destination was taken from the old index, so the increment only affects the
				// next update.
				currentWaypoint++;
			}
			
		}
		
		// For aggressive drivers a complete path requests a recalculation on the next step. When
		// onMesh changes, the agent is warped onto the body so the two stay together.
		if (isPathComplete && aggressiveDriving) {
			updateReason = reasonType.completed;
			if (onMesh != lastOnMesh) {
				NavAgent.Warp(_transform.position);
				if (debugMode) {
					Debug.Log("SWITCH");
				}
			}
			
		}
		
		// A fraction of a full turn, within −0.5 to 0.5; a point 45 degrees to the left gives
		// −0.125.
		WantedAngle = relativeAngleToPoint(localWaypoints);

		if (aggressiveDriving) {
			Vector3 forwardPosition = (StoredDestination - _transform.position).normalized;
			Vector3 afterForwardPosition = (AfterDestination - StoredDestination).normalized;
			// 0 when the next two legs are in line, 1 when they are at right angles and 2 when the
			// next leg turns back; bikes brake harder as it grows.
			angleBetweenWaypoints = 1.0f - Vector3.Dot(forwardPosition, afterForwardPosition);
		}

		if (doBeacon) {
			// Only after doDebug; each step searches the scene by name for six marker objects and
			// places them on the current targets.
			GameObject.Find("x_BEACON1").transform.position = StoredDestination;
			GameObject.Find("x_BEACON2").transform.position = NavAgent.destination;
			GameObject.Find("x_BEACON3").transform.position = AfterDestination;
			GameObject.Find("x_BEACON4").transform.position = localWaypoints;
			GameObject.Find("x_BEACON5").transform.position = afterWaypoint;
			GameObject.Find("x_BEACON6").transform.position = NavAgent.steeringTarget;
		}

		// _reverseTime counts down and is clamped at exactly −1, which the equality test below
		// relies on. While it is −1, _timeSinceReverse grows from −1; otherwise it is held at −1.
		// CanStillReverse therefore turns true only 2 s after reversing ends, and 2 s after start.
		if (_reverseTime > -1f) {
			_reverseTime -= Time.fixedDeltaTime;
			
			if (_reverseTime <= -1f) {
				_reverseTime = -1f;
			}
		}
		
		if (_reverseTime == -1f) {
			_timeSinceReverse += Time.fixedDeltaTime;
		} else {
			_timeSinceReverse = -1f;
		}
		
		bool IsStillReversing = _reverseTime > -1f;
		bool CanStillReverse = _timeSinceReverse > 1f;
		
		// Refreshes the obstacle flags from colls before they are read below.
		ProcessTriggers();
		
		float magicAngle = 0.44f;
		float magicAngle2 = 0.08f;
		float brakeAmount = 0.4f;
		
		// Squared displacement per step over the step time, not a true speed: moving 0.5 units in
		// 0.02 s gives 0.25 / 0.02 = 12.5. On the first step lastPosition is still zero.
		localSpeed = (lastPosition - _transform.position).sqrMagnitude / Time.fixedDeltaTime;
		
		// headOnAngleSet is the yaw difference in degrees to the first obstacle found; beyond 45
		// either way the other vehicle points well away from this heading.
		bool headOnAngleOver45 = Mathf.Abs(headOnAngleSet) > 45f;
		
		thinksHeadOn = headOnAngleOver45;

		brakeAmount = localSpeed;
		
		// Aggressive drivers double the steer offsets to 0.88 and 0.16 and never brake for
		// obstacles.
		if (aggressiveDriving) {
			magicAngle *= 2f;
			magicAngle2 *= 2f;
			brakeAmount = 0;
		}
		
		if (!IsStillReversing) {
		
		
		// Front only or one side: brake, plus a fixed steer offset if the angle test passes (+ for
		// left, − for right). Left and right together change nothing. Obstacles behind only add a
		// small bias to the path steering.
		if (obstacleInFront && !obstacleLeft && !obstacleRight) {

			WantedBrake = brakeAmount;
			
			if (headOnAngleOver45) {
				WantedAngle = magicAngle;
			}
			
		} else if (obstacleLeft || obstacleRight) {
			
			if (obstacleLeft && !obstacleRight) {
				
				if (headOnAngleOver45) {
					WantedAngle = magicAngle;
					WantedBrake = brakeAmount;
				} else {
					WantedBrake = brakeAmount;
				}
			} else if (obstacleRight && !obstacleLeft) {
				
				if (headOnAngleOver45) {
					WantedAngle = -magicAngle;
					WantedBrake = brakeAmount;
				} else {
					WantedBrake = brakeAmount;
				}
			}
			
		} else if (obstacleBehindLeft) {
			WantedAngle += magicAngle2;
		} else if (obstacleBehindRight) {
			WantedAngle += -magicAngle2;
		}
		} else {
			IsReversing = true;
			WantedBrake = 0f;
			WantedHandbrake = 0f;
			// This speed survives only for a destroyed vehicle; otherwise it is replaced below by
			// the negated agent speed.
			WantedSpeed = 0.84f;
			WantedAngle = reverseAngle;
		}
		
		bool brakeOnSharpSteer = false;
		
		if (bikeScript != null) {
			brakeOnSharpSteer = true;
		}
		
		if (!aggressiveDriving) {
			brakeOnSharpSteer = true;
		}
		
		// Bikes and non-aggressive cars brake on steering beyond 0.2. localSpeed 12.5 gives 5,
		// clamped to 0.14.
		if (Mathf.Abs(WantedAngle) > 0.2f && brakeOnSharpSteer) {
			WantedBrake = Mathf.Clamp(Mathf.Abs(localSpeed * 0.4f),0f,(0.08f + 0.06f));
		}
		
		bool aggressiveCar = false;
		
		if (CarControlScript != null && aggressiveDriving) {
			aggressiveCar = true;
		}
		
		if (aggressiveCar) {
			if (close) {
				// Near the target, each step has a 20% chance of half handbrake.
				WantedHandbrake = Random.value > 0.8f ? 0.5f : 0f;
			}
			
			
			// Scaled ×8 and clamped, so 0.1 becomes 0.8 and anything past 0.125 (45 degrees)
			// saturates.
			WantedAngle = Mathf.Clamp(WantedAngle*8f,-1f,1f);
		}

		// Braking is suppressed until CanStillReverse is true.
		bool shouldSetToZero = !CanStillReverse && WantedBrake > 0f;
		
		if (shouldSetToZero) {
			WantedBrake = 0f;
		}
		
		if (!IsVehicleDestroyed) {
			WantedSpeed = 1f * NavAgent.speed;
			
			if (IsReversing) {
				WantedSpeed*= -1f;
			}
		}
		
		bool stuckCheckDue = Time.time > lastStuckCheckTime + 3f;
		
		// Every 3 s an aggressive vehicle that moved under √2 units (2 squared) is recovered. If
		// the previous recovery was under 20 s ago it is also put back at its start position and
		// waypoint.
		if (aggressiveDriving && stuckCheckDue) {
			lastStuckCheckTime = Time.time;
			float sqrMoved = (lastStuckCheckPosition - transform.position).sqrMagnitude;
			if (sqrMoved < 2f) {
				
				if (Time.time < lastRestoredTime + 20f) {
					Debug.Log("recover + position");
					RecoverVehicle(true);
				} else {
					Debug.Log("recover + no position");
					RecoverVehicle(false);
				}
				
			}
			lastStuckCheckPosition = transform.position;
		}
		
		lastAutoMove = NavAgent.updatePosition;
		// Kept for the next step's localSpeed.
		lastPosition = _transform.position;
		lastPositionSet = true;
		UpdateCarController();
	}

  /// <summary>
  /// Each axis difference is wrapped into −180 to 180; yaw 350 to 10 gives −340, then 20.
  /// </summary>
  Vector3 EulerAnglesBetween(Quaternion From, Quaternion To) {
    Vector3 ret = To.eulerAngles - From.eulerAngles;
    ret.x += ret.x > 180f ? -360 : ret.x < -180f ? 360 : 0;
    ret.y += ret.y > 180f ? -360 : ret.y < -180f ? 360 : 0;
    ret.z += ret.z > 180f ? -360 : ret.z < -180f ? 360 : 0;
    return ret;
  }

	/// <summary>
	/// Cars get clamped inputs and gear 1. Bikes replace WantedBrake with the larger of corner
	/// sharpness × 0.2 and |steer| × 0.284: angleBetweenWaypoints 1 gives 0.2. Above 0.5 (legs more
	/// than 60 degrees apart), full handbrake is set on even render frames. Steering ×20 saturates
	/// at 0.05 (18 degrees).
	/// </summary>
	void UpdateCarController() {
		if (CarControlScript != null) {
			CarControlScript.gearInput = 1;
			CarControlScript.motorInput = Mathf.Clamp(WantedSpeed,-1,1);
			CarControlScript.steerInput = Mathf.Clamp(WantedAngle,-1,1);
			CarControlScript.brakeInput = Mathf.Clamp01(WantedBrake);
			CarControlScript.handbrakeInput = Mathf.Clamp01(WantedHandbrake);
		} else {
			float realAngle2Brake = angleBetweenWaypoints * 0.20f;
			float realAngle2Steer = Mathf.Abs(WantedAngle) * 0.2f  * 1.42f;
			
			WantedBrake = realAngle2Brake > realAngle2Steer ? realAngle2Brake : realAngle2Steer;
			
			if (angleBetweenWaypoints > 0.5) {
				if (Time.frameCount % 2 == 0) {
					WantedHandbrake = 1f;
				}
			}
			
			bikeScript.AI_STEER = Mathf.Clamp(WantedAngle * 20f,-1,1);
			bikeScript.AI_ACCEL = Mathf.Clamp(WantedSpeed * 0.4f,-1,1);
			bikeScript.AI_BRAKE = Mathf.Clamp01(WantedBrake);
			bikeScript.AI_HANDBRAKE = Mathf.Clamp01(WantedHandbrake);
		}
	}
	
	/// <summary>
	/// Result lies in −180 to 180: 370 gives 10, −90 stays −90, exactly 360 gives 0.
	/// </summary>
	float fixAngle(float inAngle) {
		while (inAngle > 360f) {
			inAngle-=360f;
		}
		while (inAngle < 0) {
			inAngle+=360f;
		}
    if (inAngle > 180f) {
      inAngle -= 360f;
    }
		return inAngle;
	}
	
	/// <summary>
	/// Atan2(x, z) gives the world bearing clockwise from +z, matching Unity yaw; height is
	/// ignored.
	/// </summary>
	float relativeAngleToPoint(Vector3 inPoint) {
		Vector3 dirToPoint = inPoint - _transform.position;
		float converted = Mathf.Atan2(dirToPoint.x,dirToPoint.z) * Mathf.Rad2Deg;
		converted -= _transform.eulerAngles.y;
		
		return fixAngle(converted)/360f;
	}
	
	bool debugMode;
	
	public void doDebug() {
		debugMode = true;
		doBeacon = true;
	}
	
	public bool obstacleInFront;
	public bool obstacleLeft;
	public bool obstacleRight;
	public bool obstacleBehind;
	public bool obstacleBehindLeft;
	public bool obstacleBehindRight;
	
	public bool headOnAngle;
	public float headOnAngleSet;
	private NavMeshHit nullHit;
	
	public List<Collider>	colls = new List<Collider>();
	
	/// <summary>
	/// Positions are in local space, so transform scale affects the thresholds: z above −0.2 counts
	/// as front, x beyond ±0.64 as a side. Results depend on list order: obstacleInFront is set
	/// only while no earlier collider set a side flag, and headOnAngleSet uses 0 as unset, so a
	/// collider at exactly the same yaw lets a later one overwrite it. Behind, only CarTriggers
	/// count.
	/// </summary>
	public void ProcessTriggers() {
		obstacleInFront = false;
		obstacleLeft = false;
		obstacleRight = false;
		obstacleBehind = false;
		obstacleBehindLeft = false;
		obstacleBehindRight = false;
		
		headOnAngle = false;
		headOnAngleSet = 0f;
		
		foreach(Collider co in colls) {
		
		if (co == null) {
			continue;
		}
		
		Vector3 vectLocal = transform.InverseTransformPoint(co.transform.position);
		
		if (vectLocal.z > -0.2f) {
			//front
			
			if (!obstacleLeft && !obstacleRight) {
				obstacleInFront = true;
				if (headOnAngleSet == 0f) {
					headOnAngleSet = roughAngleDelta(co);
				}
			}
			
			if (vectLocal.x < -0.64) {
				obstacleLeft = true;
				if (headOnAngleSet == 0f) {
					headOnAngleSet = roughAngleDelta(co);
				}
			}
			if (vectLocal.x > 0.64f) {
				obstacleRight = true;
				if (headOnAngleSet == 0f) {
					headOnAngleSet = roughAngleDelta(co);
				}
			}
		} else {
			//back
			if (co.CompareTag("CarTriggers")) {
				if (vectLocal.x < -0.64) {
					obstacleBehindLeft = true;
				}
				
				if (vectLocal.x > 0.64f) {
					obstacleBehindRight = true;
				}
				
				if (!obstacleBehindLeft && !obstacleBehindRight) {
					obstacleBehind = true;
				}
			}
		}
		}

	}

	float roughAngleDelta (Collider inCollider) {
		return fixAngle (inCollider.transform.eulerAngles.y - _transform.eulerAngles.y);
	}
	
	/// <summary>
	/// Only these two tags are tracked, and duplicates are not added.
	/// </summary>
	public void OnTriggerEnter(Collider coll) { 
		if ((coll.CompareTag("AIVehicle") || coll.CompareTag("CarTriggers"))) {
			if (!colls.Contains(coll)) {
				colls.Add(coll);
			}
		}
	}
	
	public void OnTriggerExit(Collider coll) {
		if ((coll.CompareTag("AIVehicle") || coll.CompareTag("CarTriggers"))) {
			colls.Remove(coll);
		}
	}
	
	public bool thinksHeadOn;
	
	private float reverseOverrideTimer;
	
	public float _reverseTime = -1f;
	public float _timeSinceReverse = -1f;

	public Vector3 StoredDestination = Vector3.zero;
	public Vector3 AfterDestination = Vector3.zero;
	private float AccelerationMultiplier = 1f;
	private Vector3 lastStuckCheckPosition = Vector3.zero;
	
	public int initialWaypoint;
	public int currentWaypoint;
	public int currentGroup;

	public float WantedAngle;
	public float WantedSpeed;
	public float WantedHandbrake;
	public float WantedBrake;
	public float angleBetweenWaypoints;
    private bool gotStartPos;
    private Vector3 _startPos;
    /// <summary>
    /// dontupdate means no path recalculation is pending.
    /// </summary>
    public reasonType updateReason;

	bool freeEverything;

	int fixedFrameCount;

	public float artificialTurnForce = 200f;

	Vector3 nextPlusOne;
	Vector3 lastPosition = Vector3.zero;
	Transform _transform;

	bool lastPositionSet;

	bool lastAutoMove;

	bool doBeacon;
	
	public enum AITypes {
		ChasePlayer,
		FleePlayer,
		SequencePath,
		RandomPath,
		RaceMode
	}
	
	public enum reasonType {
		init,
		nearCorner,
		recover,
		completed,
		targetMoved,
		dontupdate
	}
}
