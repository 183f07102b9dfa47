using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The minimap's markers: each a UISprite under markerRoot, placed every frame from its world
/// location relative to the minimap camera.
/// </summary>
public class MinimapManager : MonoBehaviour {
	public enum MarkerType {
		ng_tex_4star_fourstar
	}

	public enum MarkerSprites {
		ng_tex_4star_nostar,
		ng_tex_4star_twostar,
		ng_tex_4star_twostar_other,
		ng_tex_4star_threestar,
		ng_tex_4star_fourstar,
		icon_garage_flag_PSD
	}

	public enum MarkerStates {
		OnScreen,
		OffScreen
	}

	public static MinimapManager Instance;

	public float ZoomLevel = 1;

	// Scene data: the UI object the marker sprites are made under, and half the minimap's size in
	// UI units.
	public Transform markerRoot;
	public float mapRadius;

	// A marker's id is its index in its type's Data; clearing one type leaves the others' ids alone.
	Dictionary<MarkerType, MarkerStorage> markers = new Dictionary<MarkerType, MarkerStorage>();

	void Awake() {
		Instance = this;
	}

	public int CreateMarker(MarkerType type, Vector3 position) {
		if (!markers.ContainsKey(type)) {
			markers[type] = new MarkerStorage();
		}

		GameObject obj = new GameObject("marker_" + type);
		obj.transform.parent = markerRoot;
		obj.AddComponent<UISprite>();

		List<MarkerData> data = markers[type].Data;
		data.Add(new MarkerData(obj, position, Vector3.one, Color.white, false, false, false, MarkerStates.OnScreen, MarkerSprites.ng_tex_4star_nostar, MarkerSprites.ng_tex_4star_nostar));
		return data.Count - 1;
	}

	MarkerData marker(MarkerType type, int id) {
		return markers[type].Data[id];
	}

	public void SetMarkerAlwaysVisible(MarkerType type, int id, bool alwaysVisible) {
		marker(type, id).AlwaysVisible = alwaysVisible;
	}

	public void SetMarkerRotateAwayOffScreen(MarkerType type, int id, bool rotateAwayOffScreen) {
		marker(type, id).RotateAwayOffScreen = rotateAwayOffScreen;
	}

	public void SetMarkerSprite(MarkerType type, int id, MarkerSprites sprite) {
		marker(type, id).Sprite = sprite;
	}

	public void SetMarkerOffScreenSprite(MarkerType type, int id, MarkerSprites sprite) {
		marker(type, id).OffScreenSprite = sprite;
	}

	public void SetMarkerColor(MarkerType type, int id, Color color) {
		marker(type, id).Color = color;
	}

	public void ClearMarkers(MarkerType type) {
		if (!markers.ContainsKey(type)) {
			return;
		}

		foreach (MarkerData data in markers[type].Data) {
			Destroy(data.Obj);
		}
		markers[type].Data.Clear();
	}

	public void ClearAllMarkers() {
		foreach (MarkerType type in markers.Keys) {
			ClearMarkers(type);
		}
	}

	void LateUpdate() {
		Transform cam = MinimapCamera.Instance.transform;
		float halfSize = 100f * ZoomLevel;
		// Turns a world offset into the camera's frame: x to its right, z to its top.
		Quaternion toCamera = Quaternion.Euler(0f, -cam.eulerAngles.y, 0f);

		foreach (MarkerStorage storage in markers.Values) {
			foreach (MarkerData data in storage.Data) {
				Vector3 offset = toCamera * (data.Location - cam.position);
				float x = offset.x;
				float z = offset.z;
				Transform spriteTransform = data.Obj.transform;
				UISprite sprite = data.uiSprite;

				if (Mathf.Abs(x) <= halfSize && Mathf.Abs(z) <= halfSize) {
					spriteTransform.localPosition = new Vector3(x, z, 0f) / halfSize * mapRadius;
					sprite.spriteName = data.Sprite.ToString();
					data.State = MarkerStates.OnScreen;
					data.angle = 0f;
					spriteTransform.localEulerAngles = Vector3.zero;
					data.Obj.SetActive(true);
				} else if (data.AlwaysVisible) {
					// Along the same direction, out to the edge of the square.
					float edge = Mathf.Max(Mathf.Abs(x), Mathf.Abs(z));
					spriteTransform.localPosition = new Vector3(x, z, 0f) / edge * mapRadius;
					sprite.spriteName = data.OffScreenSprite.ToString();
					data.State = MarkerStates.OffScreen;
					if (data.RotateAwayOffScreen) {
						// The sprite points up unturned; turn it to point at the marker.
						data.angle = Mathf.Atan2(-x, z) * Mathf.Rad2Deg;
						spriteTransform.localEulerAngles = new Vector3(0f, 0f, data.angle);
					}
					data.Obj.SetActive(true);
				} else {
					data.Obj.SetActive(false);
				}

				sprite.color = data.Color;
				spriteTransform.localScale = data.Scale;
			}
		}
	}
}
