using UnityEngine;

/// <summary>
/// The player's driving script on every vehicle. Spawned AI cars have it disabled, so only an
/// enabled one becomes the Instance when it starts.
/// </summary>
public class CarMain : MonoBehaviour {
	public static CarMain Instance;
	public Camera MainCamera;

	void Start() {
		Instance = this;
		MainCamera = CamEffects.currentCamera;
	}
}
