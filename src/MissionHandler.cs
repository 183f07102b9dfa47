/*
 * Runs a team chase mission for motorcycles and keeps the mission's saved star rating. Once
 * ticking starts, LateUpdate registers the mission with MissionManager. begin() then resets the
 * bonus flags and the start time, and setupChase() spawns both teams and points them at the first
 * pickup. Each time a car touches a MissionTarget, teamHitTarget moves the package between
 * carriers and counts deliveries. It alternates between state_get_contraband and
 * state_got_contraband, using the shared _bearer, lastStateChangeTime, lastSnagTime and numWins.
 * end() folds the late, flip and beaten flags into the star flags and saves the result through
 * currentCompletion in PlayerPrefs.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionHandler : MonoBehaviour {
	/// <summary>
	/// Counts deliveries by either team, so every round uses the next pickup and dropoff index no
	/// matter who scored.
	/// </summary>
	public int numWins;
	public int currentHighestScore;
	public int playerScore;
	public int enemyScore;

	/// <summary>
	/// Seconds of boost given to a non-AI carrier when it picks up the package or scores.
	/// </summary>
	private float boostTime = 4f;

	/// <summary>
	/// Wraps numWins into an index for the pickup and dropoff arrays, e.g. 3 pickups and numWins 4
	/// give index 1. pickup_locations must be non-empty. The setter stores the raw value unwrapped.
	/// </summary>
	public int modWins {
		get {
			return numWins % pickup_locations.Length;
		}
		set {
			numWins = value;
		}
	}

	/// <summary>
	/// Equals the number of friendly dropoffs; the finish check in teamHitTarget uses
	/// pickup_locations.Length instead.
	/// </summary>
	public int maxScore {
		get {
			return dropoffs_friendly.Length;
		}
	}

	public enum MissionState {
		state_disabled,
		state_ended,
		state_get_contraband,
		state_got_contraband,
		state_delivered
	}
	public MissionState _currentState;
	/// <summary>
	/// Every write also stamps lastStateChangeTime, which teamHitTarget reads for its one-second
	/// debounce.
	/// </summary>
	public MissionState currentState {
		get {return _currentState;}
		set { 
			_currentState = value;
			lastStateChangeTime = Time.time;
		}
	}

	/// <summary>
	/// Start points, one car per entry; slot 0 of starts_friendly is where the player car is
	/// placed.
	/// </summary>
	public GameObject[] starts_friendly;
	public GameObject[] starts_other;

	/// <summary>
	/// Indexed by modWins, which runs up to pickup_locations.Length - 1, so each dropoff array
	/// needs at least that many entries.
	/// </summary>
	public GameObject[] dropoffs_friendly;
	public GameObject[] dropoffs_others;

	public GameObject[] pickup_locations;

	/// <summary>
	/// Both teams steer toward these two targets; teamHitTarget retargets them to a pickup, a
	/// dropoff or the carrier.
	/// </summary>
	public MissionTarget playerTarget;
	public MissionTarget aiTarget;

	public GameObject dummy_contra;
	public GameObject dummy_dropoff_friendly;
	public GameObject dummy_dropoff_other;

	/// <summary>
	/// After spawnStuff, index 0 of friendlies holds the player car; deSpawn depends on that to
	/// skip it.
	/// </summary>
	private List<Motorcycle_Controller> friendlies = new List<Motorcycle_Controller> ();
	private List<Motorcycle_Controller> others = new List<Motorcycle_Controller> ();

	public int goodCar = 0;
	public int badCar = 1;

	/// <summary>
	/// Time of the last steal; steals closer than one second apart are ignored.
	/// </summary>
	private float lastSnagTime;
	private float lastStateChangeTime;

	/// <summary>
	/// Current package carrier, null until the first pickup; it keeps pointing at the last carrier
	/// after a score clears isBearer.
	/// </summary>
	private Motorcycle_Controller _bearer;

	public int myGroup;

	public string myName = "unset";

	/// <summary>
	/// The order matters: spawnStuff fills the team lists before updateMarkers and updateTargets
	/// walk them. Both targets then start on pickup 0, where the package dummy is placed.
	/// </summary>
	public void setupChase(bool isRetry = false) {
		currentHighestScore = 0;
		playerScore = 0;
		enemyScore = 0;

		numWins = 0;
		Instructor.lastTotalScore = -1f;

		currentState = MissionState.state_get_contraband;

		dummy_contra.SetActive (true);
		dummy_dropoff_friendly.SetActive (false);
		dummy_dropoff_other.SetActive (false);

		dummy_contra.transform.position = pickup_locations [0].transform.position;

		//throw things at the wall :P
		spawnStuff (isRetry);

		updateMarkers ();
		playerTarget.setTarget (pickup_locations [0].transform, false);
		aiTarget.setTarget (pickup_locations [0].transform, false);

		updateTargets ();

		playerTarget.gameObject.SetActive (true);
		aiTarget.gameObject.SetActive (true);
	}

	/// <summary>
	/// Only a fresh start marks the player as a team member and destroys earlier AI cars; a retry
	/// goes straight to rebuilding the lists.
	/// </summary>
	public void spawnStuff(bool isRetry = false) {
		if (!isRetry) {
			//put the player into the friendly team
			Motorcycle_Controller.playerCar.isInTeam = true;
			Motorcycle_Controller.playerCar.isPlayerTeam = true;
			deSpawn ();
		}

		friendlies = new List<Motorcycle_Controller> ();
		others = new List<Motorcycle_Controller> ();


		//for each start point, spawn a car
		for(int i = 0; i < starts_friendly.Length; i++) {
			Motorcycle_Controller newCar = null;
			// The first friendly slot reuses the player car, so one fewer friendly AI is spawned
			// than there are friendly starts.
			if (i == 0) {
				newCar = Motorcycle_Controller.playerCar;
			} else {
				newCar = spawnVehicle (true);
			}

			friendlies.Add (newCar);

			newCar.transform.position = starts_friendly [i].transform.position;
			newCar.transform.rotation = starts_friendly [i].transform.rotation;

			//targets can change at any time.
			newCar.GetComponent<AIHandler> ().overrideTarget = playerTarget;

			newCar.gameObject.SetActive (true);

			newCar.setInitialArrowConditions ();
		}

		for(int i = 0; i < starts_other.Length; i++) {
			Debug.LogError ("Still spawning...");
			Motorcycle_Controller newCar = spawnVehicle (false);

			others.Add (newCar);

			newCar.transform.position = starts_other [i].transform.position;
			newCar.transform.rotation = starts_other [i].transform.rotation;

			//targets can change at any time.
			newCar.GetComponent<AIHandler> ().overrideTarget = aiTarget;

			newCar.gameObject.SetActive (true);

			newCar.setInitialArrowConditions ();
		}
	}

	public Motorcycle_Controller bearer {
		get {
			return _bearer;
		}
	}

	/// <summary>
	/// Flags each AI handler with targetMoved so it re-plans its route. The human player is
	/// skipped; opponents come only from spawnVehicle, which marks them as AI.
	/// </summary>
	public void updateTargets() {
		//update all AI
		foreach (Motorcycle_Controller friendly in friendlies) {
			if (friendly.isAI == false) {
				continue;
			}

			friendly.GetComponent<AIHandler> ().updateReason = AIHandler.reasonType.targetMoved;
		}
		foreach (Motorcycle_Controller enemy in others) {
			enemy.GetComponent<AIHandler> ().updateReason = AIHandler.reasonType.targetMoved;
		}
	}

	/// <summary>
	/// Clears every marker of the four-star type, the same type the mission's own markers use, then
	/// adds one per AI car, tagged by team.
	/// </summary>
	public void updateMarkers() {
		//we need to tell everyone to update their arrows.
		MinimapManager.Instance.ClearMarkers( MinimapManager.MarkerType.ng_tex_4star_fourstar );

		foreach (Motorcycle_Controller friendly in friendlies) {
			if (friendly.isAI == false) {
				continue;
			}
			friendly.addMarker (true);
		}
		foreach (Motorcycle_Controller enemy in others) {
			enemy.addMarker (false);
		}
	}
	/// <summary>
	/// Handles a car touching a target. Hits within one second of the last state change are
	/// dropped. In get_contraband the toucher becomes carrier. In got_contraband the touch can be a
	/// delivery, a steal or nothing.
	/// </summary>
	public void teamHitTarget(MissionTarget inMission, Motorcycle_Controller inController) {

		// Stays false, so the Debug.Log calls below never run.
		bool doLog = false;
		if (currentState == MissionState.state_get_contraband) {
			//tell us we need to flip now.
			if (Time.time > lastStateChangeTime + 1f) {

				MissionManager.playClip (MissionManager.MissionSounds.popcone);

				//flip who's front and drive team.
				if (_bearer != null) {
					_bearer.isBearer = false;
				}
				inController.isBearer = true;
				_bearer = inController;

				// Boost is given only to a human-driven carrier.
				if (!inController.isAI) {
					inController.boostTime = boostTime;
				}

				if (inController == Motorcycle_Controller.playerCar) {
					if (doLog) {Debug.Log ("player got contraband " + inMission._cachedTransform + "(" + inMission._targetController + ")");}
					Instructor.flash ("");
					Instructor.flash (TT.realBlue ("YOU") + " have the package!");

					Instructor.flash (TT.blue ("        Get to the dropoff!        "));
				
				} else if (inController.isPlayerTeam){
					if (doLog) {Debug.Log ("teammate got contraband " + inMission._cachedTransform + "(" + inMission._targetController + ")");}
					Instructor.flash ("");
					Instructor.flash (TT.realBlue ("PARTNER ") + " has the contraband!");
					Instructor.flash (TT.blue("Protect them!"));
				} else {
					if (doLog) {Debug.Log ("RED got contraband " + inMission._cachedTransform + "(" + inMission._targetController + ")");}
					Instructor.flash ("");
					Instructor.flash (TT.red ("GANG") + " has the contraband!");
					Instructor.flash ("Knock it off them!");
				}

				// The carrier's team is sent to its own dropoff for this round, and the other team
				// is sent after the carrier. Both branches end in state_got_contraband.
				if (inController.isPlayerTeam) {
					updateMarkers ();
					playerTarget.setTarget (dropoffs_friendly [modWins].transform, false);
					aiTarget.setTarget (inController.transform, true);
					updateTargets ();

					currentState = MissionState.state_got_contraband;
					lastStateChangeTime = Time.time;
				} else {
					updateMarkers ();
					playerTarget.setTarget (inController.transform, true);
					aiTarget.setTarget (dropoffs_others [modWins].transform, false);
					updateTargets ();

					currentState = MissionState.state_got_contraband;
					lastStateChangeTime = Time.time;
				}


				// Both branches above set this state, so the package dummy always hides here and
				// both dropoff dummies appear at this round's dropoffs.
				if (currentState == MissionState.state_got_contraband) {
					dummy_contra.SetActive (false);
					dummy_dropoff_friendly.SetActive (true);
					dummy_dropoff_other.SetActive (true);

					dummy_dropoff_friendly.transform.position = dropoffs_friendly [modWins].transform.position;
					dummy_dropoff_other.transform.position = dropoffs_others [modWins].transform.position;
				}

			} else {
				//dont instantly process it.
			}
		} else if (currentState == MissionState.state_got_contraband) {
			if (Time.time > lastStateChangeTime + 1f) {

				MissionManager.playClip (MissionManager.MissionSounds.popcone);

				// _bearer must be set here. Only the get_contraband branch moves into this
				// state, and it always assigns a bearer first.
				bool bearerIsFriendly = _bearer.isPlayerTeam;
				bool otherIsFriendly = inController.isPlayerTeam;
				// Tells which team's target was touched, which together with the two team flags
				// selects the case below.
				bool inputIsFriendly = inMission.isFriendly;

				bool doScore = false;
				bool doSteal = false;

				bool scoreIsFriendly = false;

				// While a friendly carries, only two cases act: the friendly carrier touching a
				// friendly target scores, and an opponent touching a non-friendly target that
				// tracks the carrier steals. Any other pairing changes nothing.
				if (bearerIsFriendly) {
					if (otherIsFriendly) {
						if (inputIsFriendly) {
							if (inController.isBearer) {
								if (doLog) {Debug.Log ("player scores");}

								Instructor.flash ("");
								Instructor.flash ("");
								Instructor.flash (TT.realBlue ("POLICE") + " +1!");

								doScore = true;
								scoreIsFriendly = true;

								if (!inController.isAI) {
									inController.boostTime = boostTime;
								}
							}
						}
					}

					if (!otherIsFriendly) {
						if (!inputIsFriendly) {
							//enemy at player cone
							if (inMission._targetController != null &&
							    (inMission._targetController.isBearer)) {
								if (doLog) { Debug.Log ("player bumped by enemy"); }

								// The steal cooldown is separate from the state debounce. Both are
								// stamped when a steal succeeds.
								if (Time.time > lastSnagTime + 1f) {
									doSteal = true;

									Instructor.flash ("");
									Instructor.flash (TT.red ("GANG") + " stole the package!");
									Instructor.flash ("Knock it off them!");

									//change hands
									_bearer.isBearer = false;
									inController.isBearer = true;
									_bearer = inController;

									updateMarkers ();
									// After a steal, the friendly side chases the new carrier and
									// the opponents head to their own dropoff for the current
									// round.
									playerTarget.setTarget (_bearer.transform, false);
									aiTarget.setTarget (dropoffs_others [modWins].transform, false);
									updateTargets ();

									lastSnagTime = Time.time;

									lastStateChangeTime = Time.time;
								}
							}
						} 
					}




				} else {
					// Mirror of the friendly case: an opposing carrier touching a non-friendly
					// target scores, and a friendly touching a friendly target that tracks the
					// carrier takes the package back.
					if (!otherIsFriendly) {
						if (!inputIsFriendly) {
							if (inController.isBearer) {
								if (doLog) { Debug.Log ("enemy scores"); }

								Instructor.flash ("");
								Instructor.flash (TT.red ("GANG") + " +1!");
								Instructor.flash ("Get the next package!");

								doScore = true;
								scoreIsFriendly = false;
							}
						}
					}

					//red collides with blue target

					if (otherIsFriendly) {
						if (inputIsFriendly) {
							if (inMission._targetController != null &&
							    inMission._targetController.isBearer) {
								if (doLog) { Debug.Log ("enemy bumped by player"); }

								if (Time.time > lastSnagTime + 1f) {
									doSteal = true;

									if(inController == Motorcycle_Controller.playerCar) {
										Instructor.flash (" ");
										Instructor.flash (TT.realBlue ("YOU") + " have the package!");
										Instructor.flash (" Now " + TT.blue ("Deliver it"));
									} else {
										Instructor.flash (" ");
										Instructor.flash (TT.realBlue ("PARTNER") + " recovered the package!");
										// Roughly a one-in-ten chance to add the extra praise
										// line; otherwise a blank line keeps the same number of
										// flashed lines.
										if (Random.value > 0.9f) {
											Instructor.flash (" (good lad!) ");
										} else {
											Instructor.flash (" ");
										}
									}

									//change hands
									_bearer.isBearer = false;
									inController.isBearer = true;
									_bearer = inController;

									updateMarkers ();
									playerTarget.setTarget (dropoffs_friendly [modWins].transform, false);
									aiTarget.setTarget (_bearer.transform, false);
									updateTargets ();

									lastSnagTime = Time.time;

									lastStateChangeTime = Time.time;
								}
							}
						} 
					}
				}

				// Scoring always advances numWins, so the next round uses the next pickup even
				// when the opponents scored. The carrier flag is cleared and the state returns to
				// pickup.
				if (doScore) {
					if (scoreIsFriendly) {
						playerScore++;
					}

					if (!scoreIsFriendly) {
						enemyScore++;
					}

					numWins++;

					// The larger of the two team scores, e.g. 2 and 3 give 3.
					currentHighestScore = playerScore > enemyScore ? playerScore : enemyScore;

					_bearer.isBearer = false;

					currentState = MissionState.state_get_contraband;

					// Example with 3 pickups: while playerScore is 0 to 2, both teams go to the
					// next pickup. An opponent score reaching 3 marks othersFinishedFirst. The
					// first time playerScore reaches 3, the mission ends once through
					// carEnteredFinish.
					if (playerScore < pickup_locations.Length) {
						updateMarkers ();
						playerTarget.setTarget (pickup_locations [modWins].transform, false);
						aiTarget.setTarget (pickup_locations [modWins].transform, false);
						updateTargets ();

						if (enemyScore >= pickup_locations.Length) {
							notifyOthersFinishedFirst ();
						} 
					} else {
						if (!carEnteredFinish) {
							carEnteredFinish = true;
							//we finished!
							MissionManager.MissionEnded (this, false);
						}
					}

					// The package dummy stays hidden once the mission has finished and otherwise
					// moves to the next pickup.
					dummy_contra.SetActive (!carEnteredFinish);
					dummy_dropoff_friendly.SetActive (false);
					dummy_dropoff_other.SetActive (false);

					dummy_contra.transform.position = pickup_locations [modWins].transform.position;
				}
			} else {
				//dont instantly process it.
			}
		}
	}

	/// <summary>
	/// Friendlies get the player's cached vehicle; opponents get a random index in [0, Count) of
	/// the opponent list. The car is then switched from player control to AI and tagged with its
	/// team.
	/// </summary>
	private Motorcycle_Controller spawnVehicle(bool isFriendly) {
		int id = isFriendly ? GameManager.cachedVehicleID : Random.Range (0, GameManager.Instance.opponentVehicles.Count);

		GameObject thing = GameManager.spawnAndEnableCar (isFriendly ? GameManager.Instance.availableVehicles[id] : GameManager.Instance.opponentVehicles[id], false);	//even if it's friendly give it the same vehicle.

		//turn off player controller
		//turn on ai controller
		//indicate we're part of a team
		//make sure we're doing the right things.


		thing.GetComponent<CarMain> ().enabled = false;
		thing.GetComponent<Motorcycle_Controller> ().isAI = true;
		thing.GetComponent<Motorcycle_Controller> ().isInTeam = true;
		thing.GetComponent<Motorcycle_Controller> ().isPlayerTeam = isFriendly;

		thing.GetComponent<CarControl> ().isAI = true;
		thing.GetComponent<AIHandler> ().playerTeam = isFriendly;

		thing.GetComponent<AIHandler> ().enabled = true;
		thing.GetComponent<AIGPSHandler> ().enabled = true;

		thing.GetComponent<CVehicle> ().isChaseBike = true;

		thing.GetComponent<CVehicle> ().updateFromSwitch = true;
		thing.GetComponent<CVehicle> ().enabled = true;

		if (isFriendly) {
			// The xF_ and xO_ prefixes tell friendly and opposing spawned cars apart by name.
			thing.name = "xF_" + thing.name;
		} else {
			thing.name = "xO_" + thing.name;
		}

		return thing.GetComponent<Motorcycle_Controller> ();
	}

	public void deSpawn() {
		// Stops at index 1 so the player car in slot 0 is never destroyed. Null entries, such as
		// cars already gone, are skipped.
		for(int i = friendlies.Count - 1; i >= 1; i--) {
			if (friendlies[i] != null) {
				DestroyImmediate (friendlies[i].gameObject);
			}
		}

		for(int i = others.Count - 1; i >= 0; i--) {
			if (others[i] != null) {
				DestroyImmediate (others[i].gameObject);
			}
		}

		friendlies.Clear();
		others.Clear();
	}

	private float _startTime;
	private float _preFinishTime;

	public float allotedTime = 100f;
	/// <summary>
	/// Example: allotedTime 100, begin at t=20, now t=130 gives -10, clamped to 0. notifyTimeRanOut
	/// is called on every read after expiry but acts only once. _startTime comes from begin().
	/// </summary>
	public float getTimeLeft() {
		float elapsed = Time.time - _startTime;
		float timeLeft = allotedTime - elapsed;

		if (timeLeft < 0f) {
			timeLeft = 0f;

			//mission should end here 'cus car was too slow.
			notifyTimeRanOut ();
		}

		_preFinishTime = timeLeft;

		return timeLeft;
	}

	/// <summary>
	/// Returns the value cached by the last getTimeLeft call without recomputing it.
	/// </summary>
	public float preFinishTime() {
		return _preFinishTime;
	}

	//dataz.
	public Vector3 cachedEndPos = Vector3.zero;
	public Vector3 cachedEndEulers = Vector3.zero;
	public int targetInitialWaypoint = 1;	//set in inspector
	public int targetWaypointID = 1;	//set in inspector
	public int targetWaypointGroup = 1;	//set in inspector

	/// <summary>
	/// Puts endObject back under this object, e.g. after begin or other code re-parented it.
	/// </summary>
	public void repatriateSubs() {
		//copy the sub node back into the root.
		if (endObject != null) {
			endObject.transform.parent = this.transform;
		}
	}

	/// <summary>
	/// Walks direct children only. endpoint and startpoint must match exactly, while the other two
	/// names match as substrings. A later match overwrites an earlier one. A personpoint child with
	/// CStartPlayer is required, because person is dereferenced at the end.
	/// </summary>
	public void scanSubs() {
		foreach(Transform thing in transform) {
			if(thing.name == "endpoint") {
				endObject = thing.gameObject;
			}

			if(thing.name == "startpoint") {
				playerStartObject = thing.gameObject;
			}

			if(thing.name.IndexOf("personpoint") > -1) {
				person = thing.gameObject.GetComponent<CStartPlayer>();	//is iterating through all children.
			}

			if (thing.name.IndexOf ("carperson") > -1) {
				carPerson = thing.gameObject;
			}
		}

		person.myMission = this;
	}

	/// <summary>
	/// Needs endObject, playerStartObject, both targets and all three dummies assigned; it leaves
	/// only the start point visible.
	/// </summary>
	private void hideStuff() {
		endObject.SetActive (false);
		playerStartObject.SetActive (true);
		aiTarget.gameObject.SetActive (false);
		playerTarget.gameObject.SetActive (false);
		dummy_contra.SetActive (false);
		dummy_dropoff_friendly.SetActive (false);
		dummy_dropoff_other.SetActive (false);
	}

	private void Start() {
		// scanSubs must run first because hideStuff uses the endObject and playerStartObject it
		// finds.
		scanSubs ();
		hideStuff ();

		if (carPerson != null) {
			carPerson.gameObject.SetActive (false);
		}

		if (endObject != null) {
			endObject.SetActive (false);
		}
	}

	private void LateUpdate() {
		//step one: let the manager load
		if ((StateManager.shouldThingsTick == true) && (MissionManager.self != null) && !registered) {
			registered = true;
			
			MissionManager.RegisterMission (this);

			this.enabled = false;
		}
	}

	/// <summary>
	/// Shows the mission on the minimap at the person's position, using the current star sprite.
	/// </summary>
	public void init() {
		addMarker ();
	}

	[HideInInspector]
	public bool registered = false;	//!< don't put me into the inspector

	public GameObject endObject;	
	public GameObject playerStartObject;
	public CStartPlayer person;	
	public GameObject carPerson;

	public SkinnedMeshRenderer[] skinnedMeshRenderers;
	[HideInInspector]
	public bool hasCachedEndPoints = false;

	//what state we'll be in after the mission is completed.
	[HideInInspector]
	public bool star1 = false;
	[HideInInspector]
	public bool star2 = false;
	[HideInInspector]
	public bool star3 = false;
	[HideInInspector]
	public bool star4 = false;

	//store original icon state so we can kind of block indication *after* the mission is done?
	private bool star1StartState = false;
	private bool star2StartState = false;
	private bool star3StartState = false;
	private bool star4StartState = false;

	//symetrical so we can determine dirty
	private bool star1EndState = false;
	private bool star2EndState = false;
	private bool star3EndState = false;
	private bool star4EndState = false;

	private int numStarsStartState = 0;	//reassigned every .begin() call

	private int lastMarkerId = -1;

	private bool _numStarsDirty = true;	//save writes

	//nb: carry this around incase we end early
	private int _numStars = 0;
	
	/// <summary>
	/// The getter recomputes through getMarkerSprite when dirty. That call assigns numStars and so
	/// sets the flag back to true, which is why the flag is cleared only after it returns.
	/// </summary>
	public int numStars
	{
		set {
			_numStarsDirty = true;
			_numStars = value;
		}
		get {
			if (_numStarsDirty) {
				getMarkerSprite ();
				_numStarsDirty = false;
			}

			return _numStars;
		}
	}

	/// <summary>
	/// Stores the new marker id and type on the end object's TriggerUp. lastMarkerId is
	/// overwritten, so only the newest marker is tracked.
	/// </summary>
	public void addMarker() {
		MinimapManager.MarkerType markerType = MinimapManager.MarkerType.ng_tex_4star_fourstar;

		MinimapManager.MarkerSprites nextIcon = getMarkerSprite ();
		lastMarkerId = MinimapManager.Instance.CreateMarker(markerType, person.transform.position);
		
		this.endObject.GetComponent<TriggerUp> ().myMarkerId = lastMarkerId;
		this.endObject.GetComponent<TriggerUp> ().myMarkerType = markerType;

		MinimapManager.Instance.SetMarkerAlwaysVisible( markerType, lastMarkerId, true );
		MinimapManager.Instance.SetMarkerRotateAwayOffScreen(markerType, lastMarkerId, true );
		MinimapManager.Instance.SetMarkerSprite( markerType, lastMarkerId, nextIcon );
		MinimapManager.Instance.SetMarkerOffScreenSprite( markerType, lastMarkerId, nextIcon );
	}

	/// <summary>
	/// Like addMarker, but places a flag sprite at the end object and gives it a custom color.
	/// </summary>
	public void addOtherMarker(bool justUpdate = false) {
		MinimapManager.MarkerType markerType = MinimapManager.MarkerType.ng_tex_4star_fourstar;

		MinimapManager.MarkerSprites nextIcon = MinimapManager.MarkerSprites.icon_garage_flag_PSD;
		lastMarkerId = MinimapManager.Instance.CreateMarker(markerType, endObject.transform.position);
		
		this.endObject.GetComponent<TriggerUp>().myMarkerId = lastMarkerId;
		this.endObject.GetComponent<TriggerUp>().myMarkerType = markerType;
		
		MinimapManager.Instance.SetMarkerAlwaysVisible( markerType, lastMarkerId, true );
		MinimapManager.Instance.SetMarkerSprite( markerType, lastMarkerId, nextIcon );
		MinimapManager.Instance.SetMarkerOffScreenSprite( markerType, lastMarkerId, nextIcon );

		//make sure it stands out.
		MinimapManager.Instance.SetMarkerColor(markerType, lastMarkerId, new Color(0.88f, 0.88f, 88.0f));
	}

	/// <summary>
	/// Sets the four star flags from the saved completion, counts them, and picks a sprite.
	/// Example: OtherTwoStar sets star1 and star3, so numStars is 2 and the sprite is
	/// twostar_other. Without star1 the sprite is always nostar.
	/// </summary>
	public MinimapManager.MarkerSprites getMarkerSprite() {
		//just try to get it to pull functions closer together, that's all.
		switch (currentCompletion) {
		case CompletionTypes.NoStars:
			this.star1 = false;
			this.star2 = false;
			this.star3 = false;
			this.star4 = false;
			break;
		case CompletionTypes.OneStar:
			this.star1 = true;
			this.star2 = false;
			this.star3 = false;
			this.star4 = false;
			break;
		case CompletionTypes.TwoStar:
			this.star1 = true;
			this.star2 = true;
			this.star3 = false;
			this.star4 = false;
			break;
		case CompletionTypes.OtherTwoStar:
			this.star1 = true;
			this.star2 = false;
			this.star3 = true;
			this.star4 = false;
			break;
		case CompletionTypes.ThreeStar:
			this.star1 = true;
			this.star2 = true;
			this.star3 = true;
			this.star4 = false;
			break;
		case CompletionTypes.FourStar:
			this.star1 = true;
			this.star2 = true;
			this.star3 = true;
			this.star4 = true;
			break;
		}

		// Convert.ToInt32 maps true to 1 and false to 0, so this counts the set flags.
		this.numStars = System.Convert.ToInt32 (star1) + System.Convert.ToInt32 (star2) + System.Convert.ToInt32 (star3) + System.Convert.ToInt32 (star4);
		
		MinimapManager.MarkerSprites thisSprite = MinimapManager.MarkerSprites.ng_tex_4star_nostar;
		if (star1) {
			if (star4) {
				thisSprite = MinimapManager.MarkerSprites.ng_tex_4star_fourstar;
			} else {
				if (star2 && !star3) {
					thisSprite = MinimapManager.MarkerSprites.ng_tex_4star_twostar;
				} else if (star3 && !star2) {
					thisSprite = MinimapManager.MarkerSprites.ng_tex_4star_twostar_other;
				} else {
					thisSprite = MinimapManager.MarkerSprites.ng_tex_4star_threestar;
				}
			}
		} else {
			thisSprite = MinimapManager.MarkerSprites.ng_tex_4star_nostar;
		}

		return thisSprite;
	}

	public enum CompletionTypes {
		NoStars,
		OneStar,
		TwoStar,
		OtherTwoStar,	//no seconds
		ThreeStar,
		FourStar
	};
	
	/// <summary>
	/// The saved value is loaded lazily on the first read, under the key "mission_" plus myName,
	/// with 0 (NoStars) as the default. The saved integer is cast straight to CompletionTypes, so
	/// reordering the enum changes the meaning of existing saves.
	/// </summary>
	private CompletionTypes completionCache;
	private bool completionDirty = true;	//accept the first.
	public CompletionTypes currentCompletion {
		get {
			if (completionDirty) {
				completionDirty = false;
				int loadedCompletion = PlayerPrefs.GetInt ("mission_" + myName, 0);
				this.completionCache = (CompletionTypes)loadedCompletion;
			}

			return this.completionCache;
		}
		
		// Saves immediately and marks the cache dirty, so the next read reloads the value from
		// PlayerPrefs.
		set {
			this.completionDirty = true;
			
			this.completionCache = value;
			
			int completionValue = (int)(this.completionCache);
			
			PlayerPrefs.SetInt ("mission_" + myName, completionValue);
			PlayerPrefs.Save ();
		}
	}
	
	/// <summary>
	/// Returns three arrays of four flags: current, start and end, in that order.
	/// </summary>
	public bool[][] getStarStates() {
		//current, start, and end respectively
		bool[] currentStates = new bool[]{star1, star2, star3, star4};
		bool[] startStates = new bool[]{star1StartState, star2StartState, star3StartState, star4StartState};
		bool[] endStates = new bool[]{star1EndState, star2EndState, star3EndState, star4EndState};
		
		bool[][] state = new bool[][]{currentStates, startStates, endStates};
		return state;
	}

	/// <summary>
	/// Must run before getTimeLeft and notifyFlip because it sets _startTime. It snapshots the
	/// starting stars and clears the end flags and penalty flags. The passenger is seated in seat 0
	/// and shown only if the player's vehicle is convertible.
	/// </summary>
	public void begin() {
		//determine current completion state & set markers.
		getMarkerSprite ();

		star1StartState = star1;
		star2StartState = star2;
		star3StartState = star3;
		star4StartState = star4;
		
		star1EndState = false;
		star2EndState = false;
		star3EndState = false;
		star4EndState = false;
		
		numStarsStartState = numStars;

		carGotFlipped = false;
		othersFinishedFirst = false;
		carArrivedLate = false;
		carEnteredFinish = false;

		_startTime = Time.time;

		//seat the person in the car
		if (carPerson != null && Motorcycle_Controller.playerCar.isConvertible) {
			carPerson.transform.position = Motorcycle_Controller.playerCar.seats[0].position;
			carPerson.transform.parent = Motorcycle_Controller.playerCar.seats[0];
			carPerson.transform.localEulerAngles = Vector3.zero;
		}

		if (carPerson != null) {
			carPerson.SetActive (Motorcycle_Controller.playerCar.isConvertible );
		}

		addOtherMarker ();
	}

	

	/// <summary>
	/// A cancel earns no stars. Otherwise star1 is always earned, and stars 2 to 4 are lost by
	/// arriving late, flipping, or being beaten. End flags can only add stars, never remove ones
	/// already held. Example: saved TwoStar, and this run is on time but flipped and beaten: the
	/// end flags are 1 and 2, so the result stays TwoStar.
	/// </summary>
	public void end(bool wasCanceled = false) {

		endObject.SetActive (false);

		playerStartObject.SetActive (true);

		hideStuff ();

		if (carPerson != null) {
			carPerson.gameObject.SetActive (false);
			carPerson.transform.parent = null;
		}

		currentState = MissionState.state_ended;


		if (wasCanceled) {
			this.star1EndState = false;
			this.star2EndState = false;
			this.star3EndState = false;
			this.star4EndState = false;
		} else {
			this.star1EndState = true;
			this.star2EndState = !carArrivedLate;
			this.star3EndState = !carGotFlipped;
			this.star4EndState = !othersFinishedFirst;
		}

		if (star1EndState) {
			this.star1 = star1EndState;
		}
		if (star2EndState) {
			this.star2 = star2EndState;
		}
		if (star3EndState) {
			this.star3 = star3EndState;
		}
		if (star4EndState) {
			this.star4 = star4EndState;
		}

		CompletionTypes updatedState = CompletionTypes.NoStars;

		// Same mapping as getMarkerSprite, read in reverse: star4 wins over everything once star1
		// is set.
		if (this.star1) {
			if (star4) {
				updatedState = CompletionTypes.FourStar;
			} else {
				if (this.star2 && !this.star3) {
					updatedState = CompletionTypes.TwoStar;
				} else if (this.star3 && !this.star2) {
					updatedState = CompletionTypes.OtherTwoStar;
				} else {
					//default to three stars
					updatedState = CompletionTypes.ThreeStar;
				}
			}
		} else {
			updatedState = CompletionTypes.NoStars;
		}

		currentCompletion = updatedState;
		// Forces numStars to recompute from the newly saved completion on its next read.
		_numStarsDirty = true;

		CollectyCoin.dirtyCache ();

		Instructor.flash ("");
		Instructor.flash ("");
		Instructor.flash ("Get to the pickup!");
	}

	//notif's
	public void notifyTimeRanOut() {
		// carArrivedLate makes this act once per run, even though getTimeLeft keeps calling it; it
		// also costs star 2 in end().
		if (!carArrivedLate) {
			carArrivedLate = true;

			if (doTaxiSounds) {
				if (UnityEngine.Random.value > 0.5f) {
					MissionManager.playClip (MissionManager.MissionSounds.ouch);
				} else {
					MissionManager.playClip (MissionManager.MissionSounds.toobad);
				}
			}

			if (doPoliceSounds) {
				MissionManager.playClip (MissionManager.MissionSounds.police_garbled);
			}

			//flash text
			Instructor.flash (TT.blue (""));
			Instructor.flash (TT.blue ("Too slow!"));
			Instructor.flash ("Time Bonus " + TT.red ("lost!"));


		}
	}

	public void notifyBigJump() {
		if (doTaxiSounds) {
			MissionManager.playClip (MissionManager.MissionSounds.woo);
		}

		if (doPoliceSounds) {
			MissionManager.playClip (MissionManager.MissionSounds.police_garbled);
		}
	}

	private bool carGotFlipped;
	/// <summary>
	/// Plays sounds only; it does not set carGotFlipped.
	/// </summary>
	public void notifyDamage() {
		if (doTaxiSounds) {
			MissionManager.playClip (MissionManager.MissionSounds.ouch);
		}

		if (doPoliceSounds) {
			MissionManager.playClip (MissionManager.MissionSounds.police_garbled);
		}
	}

	public void notifyHello() {
		if (doTaxiSounds) {
			MissionManager.playClip (MissionManager.MissionSounds.hey);
		}

		if (doPoliceSounds) {
			MissionManager.playClip (MissionManager.MissionSounds.police_garbled);
		}
	}

	/// <summary>
	/// False when no MissionManager exists, so all mission sounds are skipped.
	/// </summary>
	public bool doTaxiSounds {
		get{
			return MissionManager.self != null ? MissionManager.self.doTaxiSounds : false;
		}
	}

	public bool doPoliceSounds {
		get{
			return MissionManager.self != null ? MissionManager.self.doPoliceSounds : false;
		}
	}


	/// <summary>
	/// Flips in the first 5 seconds after begin() are ignored and do not set the flag. Later, the
	/// message plays once and star 3 is lost.
	/// </summary>
	public void notifyFlip() {
		//window of time for the flip
		float delta = Time.time - _startTime;
		if (delta < 5f) {
			return;
		}

		if (!carGotFlipped) {
			if (doTaxiSounds) {
				if (UnityEngine.Random.value > 0.5f) {
					MissionManager.playClip (MissionManager.MissionSounds.ouch);
				} else {
					MissionManager.playClip (MissionManager.MissionSounds.toobad);
				}
			}


			if (doPoliceSounds) {
				MissionManager.playClip (MissionManager.MissionSounds.police_garbled);
			}

			//flash text
			Instructor.flash ("");
			Instructor.flash (TT.blue ("Wrecked it!"));
			Instructor.flash ("No-Damage Bonus " + TT.red ("lost!"));

		}

		carGotFlipped = true;
	}

	private bool othersFinishedFirst;
	/// <summary>
	/// Called when the opponents reach the delivery total first; the flag costs star 4 in end().
	/// </summary>
	private void notifyOthersFinishedFirst() {
		if (!othersFinishedFirst) {
			//flash text
			Instructor.flash ("");
			Instructor.flash (TT.blue ("Too Slow!"));
			Instructor.flash ("Time Bonus " + TT.red ("lost!"));

		}

		othersFinishedFirst = true;
	}

	private bool carArrivedLate;
	private bool carEnteredFinish;
	public void OnTriggerExit(Collider coll) {
		if (Motorcycle_Controller.getMCFromParent (coll.transform) == null) {
			return;
		}
	}

	/// <summary>
	/// The first car that enters while this is the current mission ends it once; carEnteredFinish
	/// blocks repeat calls and is reset by begin().
	/// </summary>
	public void OnTriggerEnter(Collider coll) {
		//is it who we're looking for?
		if (Motorcycle_Controller.getMCFromParent (coll.transform) == null) {
			return;
		}

		if (carEnteredFinish == false) {
			if (MissionManager.currentMission == this) {
				carEnteredFinish = true;
				MissionManager.MissionEnded (this, false);
			}
		}
	}
}
