using UnityEngine;

/// <summary>
/// A trigger that moves: it sits on its target (a pickup, a dropoff or a car) and reports the cars
/// that touch it to the running mission.
/// </summary>
public class MissionTarget : MonoBehaviour {
	// Scene data: the player's team's target.
	public bool isFriendly;

	public Transform _cachedTransform;
	public Motorcycle_Controller _targetController;

	/// <summary>
	/// The car at t, if any, is found from t itself, so the second argument is not needed.
	/// </summary>
	public void setTarget(Transform t, bool isCar) {
		_cachedTransform = t;
		_targetController = Motorcycle_Controller.getMCFromParent(t);
		transform.position = t.position;
	}

	void Update() {
		if (_cachedTransform != null) {
			transform.position = _cachedTransform.position;
		}
	}

	void OnTriggerEnter(Collider coll) {
		Motorcycle_Controller car = Motorcycle_Controller.getMCFromParent(coll.transform);
		if (car != null && MissionManager.currentMission != null) {
			MissionManager.currentMission.teamHitTarget(this, car);
		}
	}
}
