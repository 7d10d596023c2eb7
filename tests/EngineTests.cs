/*
 * Builds a screen the way the game's scenes do and checks how GSTouchManager hands a touch to the
 * GSTouchPerformer objects under it. TestScreen is the scene root that GSPopupManager and
 * GSSceneLoader call back. Scenery resets the shared static state, places the camera, builds the
 * screen and turns each simulated touch into one engine frame. Every Recorder logs into one shared
 * list, so the order of the log is the order of the calls.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Host;
using UnityEngine;
using Xunit;

// A scene's root as the game's scene processors are: the popup manager's root and the scene loader's handler.
public class TestScreen : MonoBehaviour, GSSceneLoader.IHandler
{
    public GSColorMesh fade;
    /// <summary>
    /// Start runs on the first frame after the object is added. It makes the popup manager, sets
    /// this screen as its root, then reports the scene as loaded.
    /// </summary>
    void Start() { GSPopupManager.createPopupManager().root = this; GSSceneLoader.sceneLoaded(this); }
    void OnDestroy() { if (GSPopupManager.shared != null) GSPopupManager.destroyPopupManager(); }
    public GameObject popupGetRoot() => gameObject;
    public GSColorMesh sceneLoaderColorMesh() => fade;
    public void popupOpening(GSPopupManager.IHandler popup, bool opened) { }
    public void popupClosing(GSPopupManager.IHandler popup, bool closed) { }
    public float popupDepth() => 0;
    public bool popupPerformEscape() => false;
    public bool popupDefaultAnimation() => false;
    public void popupAnimationState(float state) { }
    public void popupBeforeReTransform(GSPopupManager.ReTransformType type) { }
    public void PopupAfterReTransform(GSPopupManager.ReTransformType type) { }
}

// A portrait phone at 100 pixels a unit: screen (540, 960) is world (0, 0).
static class Scenery
{
    public static void Reset()
    {
        Engine.Reset();
        if (GSPopupManager.shared != null) GSPopupManager.destroyPopupManager();
        TestData.ForgetActiveScene();
        GSUtils.rightToLeft = false;
    }

    // A camera, the touch manager and a screen root (with a fade overlay if asked).
    public static TestScreen Build(bool fade = false)
    {
        var cam = new GameObject("camera").AddComponent<Camera>();
        // An orthographic size of 9.6 makes the view 19.2 units tall, which at 100 pixels a unit
        // is 1920 pixels. With the camera at x = y = 0, the pixel (540, 960) lands on world (0,
        // 0).
        cam.orthographicSize = 9.6f;
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        Kit.TouchManager();
        var screen = Kit.Add<TestScreen>("screen");
        screen.gameObject.AddComponent<GSPauseObject>();
        if (!fade) return screen;
        screen.fade = Kit.Off("fade", screen.transform, typeof(GSColorMesh)).GetComponent<GSColorMesh>();
        // The fades show the banner, through the ads manager the first scene leaves (as the host's scenes do).
        if (AdsManagerSingleton.adsManager == null)
        {
            var ads = Kit.Obj("AdsManagerSingleton", null, typeof(CalroRex.Gdpr.GdprController));
            Kit.Set(ads.AddComponent<AdsManagerSingleton>(), "_gdprController", ads.GetComponent<CalroRex.Gdpr.GdprController>());
        }
        return screen;
    }

    // The same after its first frame: the popup manager has it as its visible root.
    public static TestScreen Screen()
    {
        var screen = Build();
        Engine.Frame(Player.FrameTime);
        return screen;
    }

    public static void Touch(TouchPhase phase, float x, float y, float dy = 0, float dt = Player.FrameTime)
    {
        // Each call sets a single touch and runs one frame. A press is therefore one Began frame,
        // any Moved frames and one Ended frame, and dy is that frame's vertical delta.
        Engine.SetTouches(new Touch { phase = phase, position = new Vector2(x, y), deltaPosition = new Vector2(0, dy), deltaTime = dt, tapCount = 1 });
        Engine.Frame(Player.FrameTime);
    }
}

public class EngineTests
{
    public EngineTests() { Scenery.Reset(); }

    class Recorder : GSTouchPerformer.IHandler
    {
        public string name; public List<string> log; public bool accept = true;
        /// <summary>
        /// The return value decides whether this performer takes the touch. A refuser still logs
        /// its began, but the tests check that it then gets no moved or ended.
        /// </summary>
        public bool touchBegan(GSTouchPerformer p, GSTouch t, ReadOnlyCollection<GSTouchPerformer> casted) { log.Add("began " + name); return accept; }
        public void touchMoved(GSTouchPerformer p, GSTouch t, bool isRayCast) { log.Add("moved " + name); }
        public void touchEnded(GSTouchPerformer p, GSTouch t, bool isRayCast) { log.Add("ended " + name); }
        public void touchDuplicate(GSTouchPerformer from, GSTouchPerformer to, GSTouchPerformer.enTouchDuplicate mode, ref bool canDuplicate) { }
    }

    static Recorder Performer(Transform parent, string name, float x, float z, List<string> log)
    {
        var p = Kit.Add<GSTouchPerformer>(name, parent);
        p.transform.localPosition = new Vector3(x, 0, z);
        var r = new Recorder { name = name, log = log };
        p.handler = r;
        return r;
    }

    static void Press()
    {
        // The press starts at world (0, 0) and moves 30 pixels (0.3 units). That keeps it over the
        // performers at x = 0 and never near "aside" at x = 3.
        Scenery.Touch(TouchPhase.Began, 540, 960);
        Scenery.Touch(TouchPhase.Moved, 540, 990, 30);
        Scenery.Touch(TouchPhase.Ended, 540, 990);
    }

    [Fact]
    public void TouchReachesThePerformersUnderItNearestFirstThenMovesAndEnds()
    {
        var root = Scenery.Screen().transform;
        var log = new List<string>();
        Performer(root, "back", 0, 1, log);
        Performer(root, "front", 0, -1, log);
        Performer(root, "aside", 3, 0, log);
        Press();
        // front (z = -1) is nearer the camera at z = -10 than back (z = 1), so it hears each phase
        // first.
        Assert.Equal(new[] { "began front", "began back", "moved front", "moved back", "ended front", "ended back" }, log);

        // Turning touch off mid-press ends the press for every performer under it.
        log.Clear();
        Scenery.Touch(TouchPhase.Began, 540, 960);
        // No Ended touch is sent: switching touch off by itself ends the press.
        GSTouchManager.shared.touchEnabled = false;
        Assert.Equal(new[] { "began front", "began back", "ended front", "ended back" }, log);
    }

    [Fact]
    public void RefusingPausedAndInactivePerformersGetNoMoveOrEnd()
    {
        var root = Scenery.Screen().transform;
        var log = new List<string>();
        Performer(root, "taker", 0, 0, log);
        // The refuser at z = -1 is asked before the taker at z = 0. Its refusal does not stop the
        // touch from reaching the taker.
        Performer(root, "refuser", 0, -1, log).accept = false;
        var paused = Kit.Obj("paused", root, typeof(GSPauseObject));
        Performer(paused.transform, "paused", 0, -2, log);
        // Pausing through the GSPauseObject holder keeps the performer at z = -2 from being asked,
        // though it is nearer than the others.
        GSPauseObject.pause(paused.transform);
        var off = Kit.Obj("off", root);
        Performer(off.transform, "off", 0, -3, log);
        // Deactivating the parent hides the nearest performer, at z = -3, from touches.
        off.SetActive(false);
        Press();
        Assert.Equal(new[] { "began refuser", "began taker", "moved taker", "ended taker" }, log);
    }
}
