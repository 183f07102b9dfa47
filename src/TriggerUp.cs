using UnityEngine;

/// <summary>
/// On a mission's endpoint: the minimap marker last made for the mission.
/// </summary>
public class TriggerUp : MonoBehaviour {
	public int myMarkerId;
	public MinimapManager.MarkerType myMarkerType;
}
