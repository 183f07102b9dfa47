/*
 * Stores its most recently awakened instance in a static field.
 */
using UnityEngine;

public class GarageCamera : MonoBehaviour {
	public static GarageCamera self;

	void Awake() {
		self = this;
	}
}
