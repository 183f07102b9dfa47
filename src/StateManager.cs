/*
 * Holds static open flags for the game's overlays: back screen, control select, car select, return
 * button, loading, advert and eval. Each close method also records the close time. Most
 * availability properties reduce to allClear, meaning nothing is open. carSelectAvailable ignores
 * car select itself. advertTickable also needs two seconds since each close and at least one
 * finished load. shouldThingsTick adds checks that GameManager and the camera for the current mode
 * exist.
 */
using UnityEngine;

public class StateManager : MonoBehaviour
{
    public static bool evalAvailable
    {
        get
        {
            return allClear;
        }
    }
    
    private static bool _evalOpen = false;
    /// <summary>
    /// A value of 0 means eval has never closed; advertTickable treats that as clear.
    /// </summary>
    private static float evalClosedTime = 0.0f;
    public static void evalOpened()
    {
        _evalOpen = true;
    }
    
    public static void evalClosed()
    {
        _evalOpen = false;
        evalClosedTime = Time.time;
    }
    
    
	/// <summary>
	/// Returns false with no GameManager, when the player is in neither the game nor the garage, or
	/// when the camera for the active mode is missing. If both flags are set, both camera checks
	/// apply.
	/// </summary>
	public static bool shouldThingsTick
	{
		get
		{
            if(GameManager.Instance == null)
            {
                return false;
            }
            
			if(!GameManager.Instance.playerInGame && !GameManager.Instance.playerInGarage)
			{
				return false;
			}
            
            if(GameManager.Instance.playerInGarage)
            {
                if(GarageCamera.self == null)
                {
                    return false;
                }
            }
            
            if(GameManager.Instance.playerInGame)
            {
                if(CarMain.Instance == null || CarMain.Instance.MainCamera == null)
                {
                    return false;
                }
            }
            
			return allClear;
		}
	}
	
	/// <summary>
	/// True only when all seven open flags are false.
	/// </summary>
	private static bool allClear
	{
		get
		{
			return
				!_backScreenOpen
				&& !_controlSelectOpen
				&& !_carSelectOpen
				&& !_returnButtonOpen
                && !_currentlyLoading
                && !_advertOpen
                && !_evalOpen;
		}
	}
	
	#region BackScreen vars
	private static bool _backScreenOpen = false;
	private static float _backScreenCloseTime = 0.0f;
	#endregion

	#region Control Select vars
	private static bool _controlSelectOpen = false;
	private static float _controlSelectCloseTime = 0.0f;
	#endregion
	
	#region Car Select vars
	private static bool _carSelectOpen = false;
	private static float _carSelectCloseTime = 0.0f;	
	#endregion
	
	#region Return Button vars
	private static bool _returnButtonOpen = false;
	private static float _returnButtonCloseTime = 0.0f;
	#endregion
	
	#region Loading vars
	public static bool _currentlyLoading = false;
	private static float _loadingStartedTime = 0.0f;
	private static float _loadingFinishedTime = 0.0f;
	#endregion
	
	#region Advert vars
	public static bool _advertOpen = false;
	private static float _advertOpenTime = 0.0f;
	private static float _advertClosedTime = 0.0f;
	#endregion

	#region BackScreen
	public static bool backscreenAvailable
	{
		get
		{
			return allClear;
		}
	}
	
	public static void backScreenOpened()
	{
		_backScreenOpen = true;
	}
	
	public static void backScreenClosed()
	{
		_backScreenOpen = false;
		_backScreenCloseTime = Time.time;
	}
	#endregion
	
	#region Control Select methods
	public static bool controlSelectAvailable
	{
		get
		{
            return allClear;
		}
	}
	
	public static void controlSelectOpened()
	{
		_controlSelectOpen = true;
	}
	
	public static void controlSelectClosed()
	{
		_controlSelectOpen = false;
		_controlSelectCloseTime = Time.time;
	}	
	#endregion
	
	#region Car Select methods
	/// <summary>
	/// The raw flag, used by Screen_Manager to choose its car-select branch.
	/// </summary>
	public static bool isCarSelectOpen
	{
		get
		{
			return _carSelectOpen;
		}
	}
	
	/// <summary>
	/// The same as allClear without _carSelectOpen, so it stays true while car select is already
	/// open.
	/// </summary>
	public static bool carSelectAvailable
	{
		get
		{
			return
				!_backScreenOpen
				&& !_controlSelectOpen
				&& !_returnButtonOpen
                && !_currentlyLoading
                && !_advertOpen
                && !_evalOpen;

		}
	}
	
	public static void carSelectOpen()
	{
		_carSelectOpen = true;
	}
	
	public static void carSelectClosed()
	{
		_carSelectOpen = false;
		_carSelectCloseTime = Time.time;
	}
	#endregion
	
	#region Return button vars methods
	public static void returnButtonOpen()
	{
		_returnButtonOpen = true;
	}
	
	public static void returnButtonClosed()
	{
		_returnButtonOpen = false;
		_returnButtonCloseTime = Time.time;
	}
	
	public static bool returnButtonAvailable
	{
		get
		{
            return allClear;
		}
	}
	#endregion
	
	#region Loading methods
	public static void loadingStarted()
	{
		_currentlyLoading = true;
		_loadingStartedTime = Time.time;
	}
	
	public static void loadingFinished()
	{
		_currentlyLoading = false;
		_loadingFinishedTime = Time.time;
	}
	
	public static bool loadingAvailable
	{
		get
		{
			return
				
				allClear;
		}
	}

	/// <summary>
	/// Logs the loading and advert timestamps to the console.
	/// </summary>
	static void dumpThings()
	{
		Debug.Log ("----Begin statemanager timer dump!----");
		Debug.Log ("_loadingStartedTime: " + _loadingStartedTime);
		Debug.Log ("_loadingFinishedTime: " + _loadingFinishedTime);
		Debug.Log ("_advertOpenTime: " + _advertOpenTime);
		Debug.Log ("_advertClosedTime: " + _advertClosedTime);
		Debug.Log ("----End statemanger timer dump!----");
	}
	#endregion
	
	#region Advert methods
	public static void advertOpened()
	{
		_advertOpen = true;
		_advertOpenTime = Time.time;
	}
	
	public static void advertClosed()
	{
		_advertOpen = false;
		_advertClosedTime = Time.time;
	}
	
	/// <summary>
	/// Adverts are never available during a mission; otherwise advertTickable decides.
	/// </summary>
	public static bool advertAvailable
	{
		get
		{
	        if(MissionManager.currentMission != null)
	        {
				return false;
	        }
	        
			return advertTickable;
		}
	}
	
	/// <summary>
	/// For each overlay, the overlay must be closed and its close time must be either 0 (never
	/// closed) or more than 2 seconds ago. For example, a back screen closed at t=10 allows adverts
	/// only after t=12. Loading is stricter: _loadingFinishedTime must be above 0, so this stays
	/// false until the first loadingFinished. The advert's own flag is not tested here.
	/// </summary>
	public static bool advertTickable
	{
		get
		{
			return
				
				!_backScreenOpen
				
				&&
				
				((_backScreenCloseTime > 0.0f && Time.time > _backScreenCloseTime + 2.0f) || _backScreenCloseTime == 0.0f)
			
				&&
				
				!_controlSelectOpen
				
				&&
				
				((_controlSelectCloseTime > 0.0f && Time.time > _controlSelectCloseTime + 2.0f) || _controlSelectCloseTime == 0.0f)
				
				&&
				
				!_carSelectOpen
				
				&&
				
				((_carSelectCloseTime > 0.0f && Time.time > _carSelectCloseTime + 2.0f) || _carSelectCloseTime == 0.0f)
				
				&&
				
				!_returnButtonOpen
				
				&&
				
				((_returnButtonCloseTime > 0.0f && Time.time > _returnButtonCloseTime + 2.0f) || _returnButtonCloseTime == 0.0f)
				
				&&

                !_currentlyLoading
                && _loadingFinishedTime > 0.0f && Time.time > _loadingFinishedTime + 2.0f
                
                &&

                !_evalOpen

                &&

                ((evalClosedTime > 0.0f && Time.time > evalClosedTime + 2.0f) || evalClosedTime == 0.0f)
				
				;
		}	
	}
	#endregion
}
