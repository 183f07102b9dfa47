using UnityEngine;

/// <summary>
/// Marks an object that spawning removes this component from.
/// </summary>
public class ObjectHide : MonoBehaviour {
}
