/// <summary>
/// Click handler for one back-screen button. The inspector-set button value picks the action: each
/// logs an analytics event first, then either closes the back screen, quits the application, or
/// opens the store page built from GameManager's bundle ID.
/// </summary>
public class Backscreen_Handler : UnityEngine.MonoBehaviour
{
	public Backscreen_Handler.buttons button;
	
	void OnClick()
	{
		switch(button)
		{
		case buttons.no:
			GoogleAnalytics.Instance.LogEvent("Backscreen", "Return to game");
			Backscreen_Manager.Instance.closeWindow();
			break;
			
		case buttons.yes:
			GoogleAnalytics.Instance.LogEvent("Backscreen", "Quit");
			UnityEngine.Application.Quit();
			break;
			
		case buttons.rate:
			GoogleAnalytics.Instance.LogEvent("Backscreen", "Rate");
			UnityEngine.Application.OpenURL("http://play.google.com/store/apps/details?id=" + GameManager.Instance.Analytics_BundleID);
			break;
		}
	}
	
	public enum buttons
	{
		no = 0,
		yes = 1,
		rate = 2
	}
}
