using UnityEngine;

public class Combo_Handler : MonoBehaviour {
	public static Combo_Handler Instance;

	void Awake() {
		Instance = this;
	}

	/// <summary>
	/// Saves the run's score as the "highscore" when it beats the saved one.
	/// </summary>
	public void submitComboScore() {
		int score = GameManager.Instance.score;
		if (score > GameManager.Instance.getIntData("highscore")) {
			GameManager.Instance.setIntData("highscore", score);
			GameManager.Instance.saveData();
		}
	}
}
