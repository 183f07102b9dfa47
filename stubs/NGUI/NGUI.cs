// Stand-in for the NGUI user-interface widgets the scripts use. No layout, no drawing: each widget
// keeps what it is given, so a run and the tests can read it back.
using UnityEngine;

public class UIRect : MonoBehaviour
{
    public static int fullUpdateFrames;
}

public class UIWidget : UIRect
{
    public Color color = Color.white;
    public GameObject anchorTarget;

    public void SetAnchor(GameObject target) { anchorTarget = target; }

    public void ResetAnchors() { }
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UISprite : UIWidget
{
    public string spriteName = "";
}

public class UIPanel : UIRect { }

public class UISlider : MonoBehaviour
{
    public float value;
}

public class UICenterOnChild : MonoBehaviour
{
    public GameObject centeredObject;

    public void CenterOn(Transform target) { centeredObject = target.gameObject; }
}

public class UITweener : MonoBehaviour
{
    public int timesPlayed;

    public void PlayForward() { timesPlayed++; }
}

public static class RealTime
{
    // Unscaled time, as NGUI's RealTime gives it.
    public static float time { get { return Time.realtimeSinceStartup; } }
}
