/*
 * Draws an AI vehicle's navigation path as a line and measures the distance to its next corner.
 * SetDestination resets the flags and turns the trail and component back on. Update then waits
 * until the agent has no pending path and reports a complete one. It reads the path held by the
 * linked AIHandler, writes its corners into the LineRenderer and sums the leg lengths. After one
 * such pass a coroutine marks the path drawn at end of frame, and Update stops redrawing until
 * SetDestination runs again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EasyRoads3Dv3;
using UnityEngine.UI;

public class AIGPSHandler : MonoBehaviour {

	public NavMeshAgent NavAgent;
	public AIHandler SelfAI;
	public bool DrawLines;
	public LineRenderer GPSTrail;

	bool _ValidDestination;
	public bool ValidDestination {
		get {
			return _ValidDestination;
		}
		private set {
			_ValidDestination = value;
		}
	}

	public bool IsPathReady {
		get; private set;
	}

	public float DistToNextCorner {
		get; private set;
	}

	Vector3 StoredDestination = Vector3.zero;
	bool HasPathBeenDrawn;
	bool NeedsUpdatingPerFrame = true;
	bool HasUpdatedOnce;

	/// <summary>
	/// Clearing HasPathBeenDrawn and HasUpdatedOnce is what lets Update run another drawing pass.
	/// </summary>
	public void SetDestination(Vector3 Destination) {
		StoredDestination = Destination;
		HasPathBeenDrawn = false;

		GPSTrail.enabled = true;
		enabled = true;
		NeedsUpdatingPerFrame = true;
		HasUpdatedOnce = false;

		IsPathReady = false;

	}

	/// <summary>
	/// HasPathBeenDrawn is set only after the frame has finished, so the pass that filled the line
	/// completes before the early return at the top of Update takes effect.
	/// </summary>
	IEnumerator SetPathDrawnState () {
		yield return new WaitForEndOfFrame();
		HasPathBeenDrawn = true;
	}

	public void DisableGPS () {
		GPSTrail.enabled = false;
		NavAgent.Stop();
		// Update resumes the agent once SetDestination has re-enabled the trail.
		IsNavAgentPaused = true;
	}

	Vector3 GPSHeightAdjustment = new Vector3(0f, 10f, 0f);
	

	bool IsNavAgentPaused = true;

	void Update () {

		if (!StateManager.shouldThingsTick) {
			return;
		}

		if (!GPSTrail.enabled) {
			return;
		}

		if (DrawLines) {
			// The line width scales with ZoomLevel, as does the minimap camera's orthographic
			// size, so the trail keeps the same thickness on screen at any zoom.
			GPSTrail.SetWidth (1f * (MinimapManager.Instance.ZoomLevel), 1f * (MinimapManager.Instance.ZoomLevel));
		}

		//If it has updated once and the path has been drawn, stop here until SetDestination
		if (HasPathBeenDrawn && HasUpdatedOnce) {
			return;
		}

		if (IsNavAgentPaused) {
			NavAgent.Resume();
			IsNavAgentPaused = false;
		}

		if (!IsPathReady) {
			if (!NavAgent.pathPending && NavAgent.pathStatus == NavMeshPathStatus.PathComplete) {
				IsPathReady = true;
			} else {
				IsPathReady = false;
				return;
			}
		}

		// This is the path AIHandler calculates into StoredPath, not the agent's own path whose
		// status was checked above.
		NavMeshPath TrailPath = SelfAI.StoredPath;
		if (TrailPath.status != NavMeshPathStatus.PathComplete) {
			return;
		}
		
		if (TrailPath.corners.Length == 0) {
			return;
		}
		if (DrawLines) {
			GPSTrail.SetVertexCount(TrailPath.corners.Length);
		}

		float pathLength = 0f;
		

		for (int i=0; i<TrailPath.corners.Length; i++) {
			

			if (i > 0) {
				pathLength += Vector3.Distance(TrailPath.corners[i-1], TrailPath.corners[i]);
			}

			// After the first leg pathLength holds only the distance from corner 0 to corner 1;
			// for corners (0,0,0) and (3,0,4) that is 5. A one-corner path leaves the previous
			// value.
			if (i == 1) {
				DistToNextCorner = pathLength;
			}

			if (DrawLines) {
				// Each point is lifted 10 units above the path corner.
				GPSTrail.SetPosition(i, TrailPath.corners[i] + GPSHeightAdjustment);
			}
		}


		StartCoroutine(SetPathDrawnState());
		HasUpdatedOnce = true;
	}

}
