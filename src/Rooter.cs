using UnityEngine;

/// <summary>
/// The root object kept across scene loads: GameManager and its coroutines live on it, and it holds
/// the UI panels the screens show.
/// </summary>
public class Rooter : MonoBehaviour {
	public static Rooter self;

	public GameObject BackScreen_Prefab;
	public GameObject BonusText_Prefab;
	public GameObject CarSelect_Prefab;
	public GameObject ComboText_Prefab;
	public GameObject ConfirmLevelEnd_Prefab;
	public GameObject Controls_Prefab;
	public GameObject Debug_Prefab;
	public GameObject LoadingAd_Prefab;
	public GameObject Loading_Prefab;
	public GameObject MainMenu_Prefab;
	public GameObject MobileHUD_Prefab;
	public GameObject Radio_Prefab;

	void Awake() {
		self = this;
		DontDestroyOnLoad(gameObject);
	}
}
