using UnityEngine;

/// <summary>
/// The instructor text on the HUD: the last three lines flashed, and the star counts the cars need.
/// </summary>
public class Instructor : MonoBehaviour {
	static Instructor self;

	public UILabel label;
	// Stars each car needs, index = car id; car 0 needs none.
	public int[] carStars;

	public static float lastTotalScore;

	// Oldest first.
	string[] lines = new string[] {"", "", ""};
	bool flashing;

	void Awake() {
		self = this;
	}

	void Update() {
		if (flashing) {
			label.color = ((int)(Time.time / 0.25f)) % 2 == 0 ? Color.yellow : Color.white;
		}
	}

	public static void flash(string text) {
		flash(text, true, true);
	}

	public static void flash(string text, bool doFlash, bool doLog) {
		self.lines[0] = self.lines[1];
		self.lines[1] = self.lines[2];
		self.lines[2] = text;
		self.label.text = string.Join("\n", self.lines);

		if (doFlash) {
			self.flashing = true;
		}

		if (doLog) {
			Debug.Log(text);
		}
	}

	public static void stopFlashing() {
		self.flashing = false;
		self.label.color = Color.white;
	}

	public static bool carUnlocked(int id) {
		return id == 0 || CollectyCoin.totalStars >= self.carStars[id];
	}

	public static string getErrorForCar(int id) {
		if (carUnlocked(id)) {
			return "";
		}

		return TT.red((self.carStars[id] - CollectyCoin.totalStars) + " more stars needed");
	}
}
