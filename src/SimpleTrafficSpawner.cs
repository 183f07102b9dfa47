using UnityEngine;

/// <summary>
/// Holds the traffic's waypoint loops: each group is a loop whose child objects are its waypoints.
/// </summary>
public class SimpleTrafficSpawner : MonoBehaviour {
	static SimpleTrafficSpawner self;

	public Transform[] groups;

	void Awake() {
		self = this;
	}

	public static Vector3 posForWaypoint(int group, int waypoint) {
		Transform loop = self.groups[group];
		return loop.GetChild(waypoint % loop.childCount).position;
	}
}
