/*
 * Checks the minimap: the camera that follows the game camera, and markers created through
 * MinimapManager.Instance. Markers are read back as the "sprite marker_" lines of World.Screen()
 * or as UISprite components. Most tests start from EmptyMap, which clears every marker and puts
 * the game camera at the origin with no yaw. From there a marker's map position is its world x,z
 * offset divided by the zoom level, and anything outside ±100 counts as off screen.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MinimapTests
{
    /// <summary>
    /// Marker type used throughout; per the expectations below, a new marker of this type shows the
    /// nostar sprite until its sprite is set.
    /// </summary>
    const MinimapManager.MarkerType T = MinimapManager.MarkerType.ng_tex_4star_fourstar;

    static MinimapManager Map { get { return MinimapManager.Instance; } }

    /// <summary>
    /// Keeps only marker lines and cuts everything up to the ": ", so each entry reads as "sprite
    /// at (x, y, z)".
    /// </summary>
    static string[] Shown() { return World.Screen().Split('\n').Where(l => l.StartsWith("sprite marker_")).Select(l => l.Substring(l.IndexOf(':') + 2)).ToArray(); }

    /// <summary>
    /// Single throws unless exactly one UISprite uses that sprite name.
    /// </summary>
    static UISprite Sprite(string name) { return Object.FindObjectsOfType<UISprite>().Single(s => s.spriteName == name); }

    /// <summary>A round with no markers, the game camera at the origin facing north.</summary>
    static void EmptyMap()
    {
        World.Start();
        World.Round();
        Map.ClearAllMarkers();
        World.Run("move GameCamera 0 10 0 0 0 0");
        World.Frames(1);
    }

    [Fact]
    public void TheMinimapCameraFollowsTheGameCameraFromAboveEveryOtherFrameWhileTheGameTicks()
    {
        World.Start();
        World.Round();
        MinimapCamera cam = MinimapCamera.Instance;
        World.Run("move GameCamera 10 10 20 20 45 0");
        World.Frames(1);
        // The minimap camera copies the game camera's x and z, sits at height 200 and takes its
        // yaw.
        Assert.Equal(new Vector3(10, 200, 20), cam.transform.position);
        Assert.Equal(45f, cam.transform.eulerAngles.y, 3);
        // At zoom 1 the orthographic size is 100; at ZoomLevel 2 it is 200.
        Assert.Equal(100f, cam.SelfCamera.orthographicSize);
        bool rendering = cam.SelfCamera.enabled;
        World.Frames(1);
        // The camera's enabled flag flips each frame, so it renders every other frame.
        Assert.NotEqual(rendering, cam.SelfCamera.enabled);

        cam.DoRotate = false;
        Map.ZoomLevel = 2;
        World.Run("move GameCamera 30 10 40 0 90 0");
        World.Frames(1);
        Assert.Equal(new Vector3(30, 200, 40), cam.transform.position);
        // With DoRotate off the yaw stays at 45 although the game camera turned to 90.
        Assert.Equal(45f, cam.transform.eulerAngles.y, 3);
        Assert.Equal(200f, cam.SelfCamera.orthographicSize);

        World.Run("key Escape");
        rendering = cam.SelfCamera.enabled;
        World.Run("move GameCamera 70 10 40");
        World.Frames(2);
        Assert.Equal(new Vector3(30, 200, 40), cam.transform.position);
        // Once the back screen is open, neither position following nor the render toggling
        // continues.
        Assert.Equal(rendering, cam.SelfCamera.enabled);
    }

    [Fact]
    public void MarkersAreCreatedChangedAndCleared()
    {
        EmptyMap();
        Assert.Empty(Shown());
        Assert.Equal(0, Map.CreateMarker(T, new Vector3(50, 0, 25)));
        // Ids are handed out in creation order per type, starting at 0.
        Assert.Equal(1, Map.CreateMarker(T, new Vector3(-30, 0, 0)));
        Map.SetMarkerSprite(T, 0, MinimapManager.MarkerSprites.ng_tex_4star_fourstar);
        Map.SetMarkerColor(T, 0, Color.red);
        World.Frames(1);
        // World x,z become map x,y; the second marker keeps the default sprite.
        Assert.Equal(new[] { "ng_tex_4star_fourstar at (50.0, 25.0, 0.0)", "ng_tex_4star_nostar at (-30.0, 0.0, 0.0)" }, Shown());
        Assert.Equal(Color.red, Sprite("ng_tex_4star_fourstar").color);

        Map.ClearMarkers(T);
        World.Frames(1);
        Assert.Empty(Object.FindObjectsOfType<UISprite>());
        // After ClearMarkers the sprites are gone and ids restart at 0.
        Assert.Equal(0, Map.CreateMarker(T, Vector3.zero));
        Map.ClearAllMarkers();
        World.Frames(1);
        Assert.Empty(Shown());
    }

    [Fact]
    public void AnOffScreenMarkerIsHiddenUnlessAlwaysVisibleThenSitsOnTheEdgeTurnedTowardIt()
    {
        EmptyMap();
        int id = Map.CreateMarker(T, new Vector3(-300, 0, 150));
        Map.SetMarkerOffScreenSprite(T, id, MinimapManager.MarkerSprites.icon_garage_flag_PSD);
        World.Frames(1);
        // The marker lies outside the ±100 view and is hidden because it is not always visible.
        Assert.Empty(Shown());

        Map.SetMarkerAlwaysVisible(T, id, true);
        World.Frames(1);
        // The offset (−300, 150) is scaled onto the edge: x clamps to −100 and y becomes 150 × 100
        // / 300 = 50.
        Assert.Equal(new[] { "icon_garage_flag_PSD at (-100.0, 50.0, 0.0)" }, Shown());
        Assert.Equal(0f, Sprite("icon_garage_flag_PSD").transform.localEulerAngles.z, 3);

        Map.SetMarkerRotateAwayOffScreen(T, id, true);
        World.Frames(1);
        // Rotating away turns the edge sprite by atan2(300, 150), about 63.4 degrees.
        Assert.Equal(Mathf.Atan2(300, 150) * Mathf.Rad2Deg, Sprite("icon_garage_flag_PSD").transform.localEulerAngles.z, 3);

        World.Run("move GameCamera -300 10 100");
        World.Frames(1);
        // From camera x −300, z 100 the offset is (0, 50), inside the view, so the normal sprite
        // shows unrotated.
        Assert.Equal(new[] { "ng_tex_4star_nostar at (0.0, 50.0, 0.0)" }, Shown());
        Assert.Equal(0f, Sprite("ng_tex_4star_nostar").transform.localEulerAngles.z, 3);
    }

    [Fact]
    public void ZoomWidensTheViewAndTheHeadingTurnsTheMap()
    {
        EmptyMap();
        Map.CreateMarker(T, new Vector3(150, 0, 0));
        World.Frames(1);
        // At zoom 1, x 150 is beyond the 100 edge and hidden.
        Assert.Empty(Shown());

        Map.ZoomLevel = 2;
        World.Frames(1);
        // Zoom 2 halves the offset: 150 / 2 = 75.
        Assert.Equal(new[] { "ng_tex_4star_nostar at (75.0, 0.0, 0.0)" }, Shown());

        World.Run("move GameCamera 0 10 0 0 90 0");
        World.Frames(1);
        // A 90-degree heading turns the map offset (75, 0) to (0, 75).
        Assert.Equal(new[] { "ng_tex_4star_nostar at (0.0, 75.0, 0.0)" }, Shown());
    }

    [Fact]
    public void TheChaseCarsArrowsAreBlueOrRedAndTheBearersStaysOnTheEdge()
    {
        World.Start();
        World.Round();
        World.Run("trigger personpoint player");
        World.Run("move GameCamera 200 10 -195");
        World.Frames(1);
        UISprite[] arrows = Object.FindObjectsOfType<UISprite>();
        // During the chase four sprites show: one flag, one blue and two red.
        Assert.Equal(4, arrows.Length);
        Assert.Single(arrows, a => a.spriteName == "icon_garage_flag_PSD");
        Assert.Single(arrows, a => a.color == Color.blue);
        Assert.Equal(2, arrows.Count(a => a.color == Color.red));

        string gang = Object.FindObjectsOfType<Motorcycle_Controller>().First(c => c.name.StartsWith("xO_")).name;
        // Waits out the one-second pickup guard so the gang car's touch counts.
        World.Run("wait 1.1");
        World.Run("trigger target_ai " + gang);
        World.Run("move GameCamera 200 10 -800");
        World.Frames(1);
        UISprite bearer = Object.FindObjectsOfType<UISprite>().Single();
        Assert.Equal(Color.red, bearer.color);
        // With the camera far off, only the bearer's red arrow stays, clamped to the top edge at y
        // 100.
        Assert.Equal(100f, bearer.transform.localPosition.y, 3);
    }
}
