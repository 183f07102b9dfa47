using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps the city's missions, starts and ends them, and plays the mission sounds.
/// </summary>
public class MissionManager : MonoBehaviour {
	public enum MissionSounds {
		popcone,
		ouch,
		toobad,
		police_garbled,
		woo,
		hey
	}

	public static MissionManager self;
	public static MissionHandler currentMission;
	public static List<MissionHandler> missions = new List<MissionHandler>();

	// One clip a sound, indexed by (int)MissionSounds.
	public AudioClip[] clips;
	public bool doTaxiSounds;
	public bool doPoliceSounds;

	void Awake() {
		self = this;
	}

	void Update() {
		// Asking for the time left is what lets the time bonus lapse.
		if (currentMission != null) {
			currentMission.getTimeLeft();
		}
	}

	public static void RegisterMission(MissionHandler m) {
		missions.Add(m);
		m.init();
		CollectyCoin.dirtyCache();
	}

	public static void ClearMissions() {
		missions.Clear();
		currentMission = null;
	}

	public static void StartMission(MissionHandler m) {
		if (currentMission != null) {
			return;
		}

		currentMission = m;
		m.setupChase();
		m.begin();
	}

	public static void MissionEnded(MissionHandler m, bool wasCanceled) {
		m.end(wasCanceled);
		currentMission = null;
		// Marks it again with its new stars.
		m.init();
	}

	public static void playClip(MissionSounds sound) {
		self.GetComponent<AudioSource>().PlayOneShot(self.clips[(int)sound]);
	}
}
