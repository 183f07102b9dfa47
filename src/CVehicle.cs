/*
 * Carries two per-vehicle flags, both false by default.
 */
using UnityEngine;

public class CVehicle : MonoBehaviour {
	public bool isChaseBike;
	public bool updateFromSwitch;
}
