using UnityEngine;

/// <summary>
/// A button that sends its string to a method of its target when tapped.
/// </summary>
public class ClickSendString : MonoBehaviour {
	public string myString;
	public GameObject target;
	public string functionName;

	void OnClick() {
		target.SendMessage(functionName, myString);
	}
}
