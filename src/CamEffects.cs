using UnityEngine;

/// <summary>
/// Sits on the game camera and makes it known to the rest of the game.
/// </summary>
public class CamEffects : MonoBehaviour {
	public static CamEffects self;
	public static Camera currentCamera;

	void Awake() {
		self = this;
		currentCamera = GetComponent<Camera>();
	}
}
