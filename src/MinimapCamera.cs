/*
 * Keeps the minimap camera over the current game camera: each ticking frame it moves to that
 * camera's x and z at height 200, optionally copies its yaw, and sets the view size from the
 * minimap zoom.
 */
using UnityEngine;

public class MinimapCamera : MonoBehaviour {
    public static MinimapCamera Instance;

	public Camera SelfCamera;

	bool _DoRotate = true;
	public bool DoRotate {
		get {
			return _DoRotate;
		}
		set {
			_DoRotate = value;
		}
	}

	void Awake () {
		Instance = this;
	}

	void Update () {
		if (MinimapManager.Instance == null) {
			return;
		}

		if (!StateManager.shouldThingsTick) {
			return;
		}
		// Flips every ticking frame, so the camera renders in alternate frames.
		SelfCamera.enabled = !SelfCamera.enabled;

		Vector3 NewPosition = CamEffects.currentCamera.transform.position;

		transform.position = new Vector3(NewPosition.x, 200f, NewPosition.z);

		

		if (DoRotate) {
				transform.rotation = Quaternion.Euler(new Vector3(transform.rotation.eulerAngles.x, CamEffects.currentCamera.transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z));



		}


	
		// Orthographic size is half the view height, so zoom 1.5 shows 150 units from centre to
		// top edge.
		SelfCamera.orthographicSize = (100f * MinimapManager.Instance.ZoomLevel);
	}
}
