/*
 * Holds minimap marker records: MarkerStorage is only a list of MarkerData. Each record pairs a
 * scene GameObject with a location, scale, colour, visibility and rotation flags, a marker state
 * and sprites for on and off screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class MarkerStorage {
    public List<MarkerData> Data = new List<MarkerData>();
}

public class MarkerData {

    public GameObject Obj;
    public Vector3 Location;
    public Vector3 Scale;
    public Color Color;
    public bool RotateAway;
    public bool RotateAwayOffScreen;
    public bool AlwaysVisible;
    public float angle;
    
    public MinimapManager.MarkerStates State;
    public MinimapManager.MarkerSprites OffScreenSprite;
    public MinimapManager.MarkerSprites Sprite;

    private UISprite _cachedSprite;
    /// <summary>
    /// Each read calls GetComponent on Obj again and stores the result in _cachedSprite before
    /// returning it; Obj must not be null.
    /// </summary>
    public UISprite uiSprite {
        get {
            return _cachedSprite = Obj.GetComponent<UISprite>();
        }
    }
    
    /// <summary>
    /// angle always starts at 0; every other field is assigned from the matching argument.
    /// </summary>
    public MarkerData(GameObject InObj, Vector3 InLocation, Vector3 InScale, Color InColor, bool InAlwaysVisible, bool InRotateAway, bool InRotateAwayOffScreen, MinimapManager.MarkerStates InState, MinimapManager.MarkerSprites InSprite, MinimapManager.MarkerSprites InOffScreenSprite) {
        Obj = InObj;
        Location = InLocation;
        Scale = InScale;
        Color = InColor;
        AlwaysVisible = InAlwaysVisible;
        RotateAway = InRotateAway;
        RotateAwayOffScreen = InRotateAwayOffScreen;
        State = InState;
        Sprite = InSprite;
        OffScreenSprite = InOffScreenSprite;
        angle = 0f;
    }
}
