using UnityEngine;

/// <summary>
/// The HUD panel's script; it follows the player's current car.
/// </summary>
public class mobileHUD_handler : MonoBehaviour {
	static mobileHUD_handler self;

	public Motorcycle_Controller car;

	void Awake() {
		self = this;
	}

	public static void refresh() {
		// The HUD panel may not have been activated yet.
		if (self == null) {
			return;
		}

		self.car = Motorcycle_Controller.playerCar;
	}
}
