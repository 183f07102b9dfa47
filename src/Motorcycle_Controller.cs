using UnityEngine;

/// <summary>
/// Every vehicle's script. The one that starts without isAI is the player's car.
/// </summary>
public class Motorcycle_Controller : MonoBehaviour {
	public static Motorcycle_Controller playerCar;
	public static Motorcycle_Controller self;

	public bool isAI;
	public bool isInTeam;
	public bool isPlayerTeam;
	public bool isBearer;
	public bool isConvertible;
	public Transform[] seats;
	public float boostTime;

	// Garage figures.
	public float _garageCameraDistance;
	public float _garageCameraHeight;
	public float _garageCameraTargHeight;
	public float _garageSliderSpeed;
	public float _garageSliderAccel;
	public float _garageSliderTraction;

	void Start() {
		if (!isAI) {
			self = this;
			playerCar = this;
		}
	}

	void Update() {
		if (this == playerCar && MissionManager.currentMission != null && transform.up.y < 0f) {
			MissionManager.currentMission.notifyFlip();
		}
	}

	/// <summary>
	/// The Motorcycle_Controller on t or its nearest parent, else null.
	/// </summary>
	public static Motorcycle_Controller getMCFromParent(Transform t) {
		while (t != null) {
			Motorcycle_Controller mc = t.GetComponent<Motorcycle_Controller>();
			if (mc != null) {
				return mc;
			}
			t = t.parent;
		}

		return null;
	}

	/// <summary>
	/// The car's arrow on the minimap: always visible and pointing in from the edge while it is the
	/// bearer.
	/// </summary>
	public void addMarker(bool isFriendly) {
		MinimapManager.MarkerType markerType = MinimapManager.MarkerType.ng_tex_4star_fourstar;
		int id = MinimapManager.Instance.CreateMarker(markerType, transform.position);

		MinimapManager.Instance.SetMarkerColor(markerType, id, isFriendly ? Color.blue : Color.red);
		MinimapManager.Instance.SetMarkerAlwaysVisible(markerType, id, isBearer);
		MinimapManager.Instance.SetMarkerRotateAwayOffScreen(markerType, id, isBearer);
	}

	public void setInitialArrowConditions() {
		isBearer = false;
	}
}
