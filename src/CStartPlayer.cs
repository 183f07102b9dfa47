using UnityEngine;

/// <summary>
/// A mission's start point: the player's car driving in starts the mission.
/// </summary>
public class CStartPlayer : MonoBehaviour {
	public MissionHandler myMission;

	void OnTriggerEnter(Collider coll) {
		Motorcycle_Controller car = Motorcycle_Controller.getMCFromParent(coll.transform);
		if (car == null || car != Motorcycle_Controller.playerCar) {
			return;
		}

		if (MissionManager.currentMission == null) {
			MissionManager.StartMission(myMission);
			myMission.notifyHello();
		}
	}
}
