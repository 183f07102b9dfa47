/*
 * Owns the back screen's open or closed state and toggles it on Escape. Opening shows its prefab,
 * nearly stops time and hides the advert; closing undoes each step and resets the backscreen
 * banners. Both directions are reported to StateManager, which blocks other overlays while the
 * screen is up.
 */
using UnityEngine;

public class Backscreen_Manager : MonoBehaviour
{
    public static Backscreen_Manager Instance;
    public bool windowState
    {
        get
        {
            return _windowState;   
        }             
        set
        {
            _windowState = value;
        }
    }
    private bool _windowState = false;
    
	void Awake()
	{
		// The first instance to wake keeps the static reference; any later one leaves it
		// unchanged.
		if(!Instance)
		{
			Instance = this;
		}
	}

    private void Update()
    {   
		// Back is ignored while any other overlay or load is active; an open backscreen still
		// takes Escape, which closes it.
		if(!StateManager.backscreenAvailable && !windowState)
		{
			return;
		}
		
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			if(!windowState)
			{
				GoogleAnalytics.Instance.LogEvent("Backscreen", "Opened backscreen");
				openWindow();
			}
			else
			{
				GoogleAnalytics.Instance.LogEvent("Backscreen", "Return to game (Hardware btn)");
				closeWindow();
			}
		}
    }
    
    public void openWindow()
    {
        GameManager.Instance.displayPrefab (Rooter.self.BackScreen_Prefab);
        windowState = true;
        // Time is scaled to 1% rather than stopped while the window is up; closeWindow restores it
        // to 1.
        Time.timeScale = 0.01f;
        AdHandler.hideAdvert();
        StateManager.backScreenOpened ();
    }

    public void closeWindow()
    {
        GameManager.Instance.hideLastPrefab();
        windowState = false;
        Time.timeScale = 1.0f;

        AdHandler.showAdvert (true, true);
        IAS_Manager.Instance.ResetBackscreenBanners();

        StateManager.backScreenClosed ();
    }
}
