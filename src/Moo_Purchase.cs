/*
 * Shows one garage panel at a time by hiding whichever panel was shown before, starts the main
 * game in a chosen vehicle, and passes the buy button's product ID to billing.
 */
using UnityEngine;

/// <summary>
/// The purchase screen of the garage.
/// </summary>
public class Moo_Purchase : MonoBehaviour {
	public GameObject sub_cars;

	GameObject shownPanel;

	public void setPanel(GameObject panel) {
		if (shownPanel != null) {
			shownPanel.SetActive(false);
		}

		panel.SetActive(true);
		shownPanel = panel;
	}

	public void loadCar(int id, bool isStunt) {
		GameManager.cachedVehicleID = id;
		GameManager.Instance.selectVehicle(id);
		GameManager.Instance.playerInGarage = false;
		GameManager.Instance.carChanged();
		Screen_Manager.Instance.Screen_MainGame(isStunt);
	}

	// The buy button's method.
	public void buyItem(string productID) {
		IAB_Manager.purchaseItem(productID);
	}
}
