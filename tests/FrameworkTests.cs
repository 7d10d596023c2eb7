/*
 * Exercises the GS framework's controls through the same input a player gives: buttons, scroll
 * lists with their instantiate pools, anchored layouts, text meshes (also right to left), the
 * touch pincher and the scene loader's fades. Most tests build a screen with Scenery.Screen, send
 * taps, drags or single touches that run engine frames, and then read positions in world units at
 * 100 pixels a unit. Small handler classes record what the controls report back. Dispose turns
 * right-to-left off again because two tests set that static flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The GS framework's controls as the screens use them, driven by touches and frames.
public class FrameworkTests : IDisposable
{
    public FrameworkTests() { Scenery.Reset(); }
    public void Dispose() { GSUtils.rightToLeft = false; }

    /// <summary>
    /// Compares two points to within 1e-4 units, since layout results are floats, and names both
    /// points on failure.
    /// </summary>
    static void Near(Vector2 expected, Vector2 actual) =>
        Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");

    class Clicks : MonoBehaviour, GSButton.IHandler
    {
        public List<GSTouchPerformer.IHandler> clicked = new List<GSTouchPerformer.IHandler>();
        public void buttonBegan(GSTouchPerformer.IHandler button) { }
        public void buttonUpdateState(GSTouchPerformer.IHandler button) { }
        public void buttonClick(GSTouchPerformer.IHandler button) { clicked.Add(button); }
    }

    class Used : MonoBehaviour, GSInstantiatePoolItem.IHandler
    {
        public List<GSInstantiatePool> changes = new List<GSInstantiatePool>();
        /// <summary>
        /// Records the item's parentPool at every change. Taking an item from the pool and
        /// returning it therefore shows up as the pool and then null.
        /// </summary>
        public void instantiatePoolItemChangedUsed(GSInstantiatePoolItem item) { changes.Add(item.parentPool); }
    }

    class Limit : TouchPincher.IHandler
    {
        public float max = 1.5f, positioned;
        public int failed;
        /// <summary>
        /// Caps the pinch scale at max (1.5 unless changed). It also keeps the last scale the
        /// pincher settled on and counts the refused zoom starts.
        /// </summary>
        public void pincherLimit(TouchPincher pincher, ref float scale, ref Vector2 position) { scale = Mathf.Min(scale, max); }
        public void pincherPositioned(TouchPincher pincher, float scale, Vector2 position) { positioned = scale; }
        public void pincherFailedStartZoom(TouchPincher pincher) { failed++; }
    }

    [Fact]
    public void TapReachesTheButtonsHandlerOrTheDefaultOneButNotFromADisabledButton()
    {
        var screen = Scenery.Screen();
        var fallback = screen.gameObject.AddComponent<Clicks>();
        var own = screen.gameObject.AddComponent<Clicks>();
        GSTouchManager.shared.defaultButtonHandler = fallback;
        // The buttons are 1 × 1 at x = -3, 0 and 3. A tap at pixel x lands at world (x - 540) /
        // 100, so taps at 240, 540 and 840 hit each button in turn.
        var withHandler = Kit.Button(screen.transform, "with", 1, 1, -3, 0);
        withHandler.handlers.Add(own);
        var plain = Kit.Button(screen.transform, "plain", 1, 1, 0, 0);
        var disabled = Kit.Button(screen.transform, "disabled", 1, 1, 3, 0);
        disabled.isEnabled = false;
        Player.Tap(240, 960);
        Player.Tap(540, 960);
        Player.Tap(840, 960);
        // The button with its own handler reports only there. The plain one falls back to the
        // touch manager's default handler, and the disabled one reports nowhere.
        Assert.Equal(new[] { withHandler.asHandler }, own.clicked);
        Assert.Contains(plain.asHandler, fallback.clicked);
        Assert.DoesNotContain(disabled.asHandler, fallback.clicked);
    }

    [Fact]
    public void APressLeavingTheButtonIsNoClickAndOnePressClicksOnlyTheFrontButton()
    {
        var screen = Scenery.Screen();
        var clicks = screen.gameObject.AddComponent<Clicks>();
        GSTouchManager.shared.defaultButtonHandler = clicks;
        Kit.Button(screen.transform, "back", 1, 1, 0, 0);
        var front = Kit.Button(screen.transform, "front", 1, 1, 0, 0);
        front.transform.localPosition = new Vector3(0, 0, -1);
        // The drag ends 300 pixels (3 units) above the centre of a button 1 unit tall, so the
        // finger has left the button when it lifts.
        Player.Drag(540, 960, 540, 1260);
        Assert.Empty(clicks.clicked);
        Player.Tap(540, 960);
        Assert.Equal(new[] { front.asHandler }, clicks.clicked);
    }

    [Fact]
    public void ScrollFollowsADragIsFlungToEitherLimitAndParksItemsOutOfView()
    {
        var screen = Scenery.Screen();
        var scroll = Kit.Scroll(screen.transform, "list", 4, 8, GSScrollCtrl.enDirection.FloatY, Kit.Pool(screen.transform, "rows", row => { }));
        for (int i = 0; i < 20; i++) scroll.addInstantiateItem(1);
        scroll.scrollToOffset(0);
        Engine.Frame(Player.FrameTime);
        Transform Holder(int i) => scroll.items[i].gobj.transform.parent;
        // Rows 0 to 8 are under the mover, filling the view and part of a ninth row; row 9 is
        // already parked under _transformInactive.
        Assert.Same(scroll.mover, Holder(8));
        Assert.Same(scroll._transformInactive, Holder(9));

        // Let go slowly, the list stays where the finger left it: 3 units on.
        Scenery.Touch(TouchPhase.Began, 540, 860);
        for (int k = 1; k <= 10; k++) Scenery.Touch(TouchPhase.Moved, 540, 860 + 30 * k, 30);
        // The last touch carries no movement and 0.3 s of time, so there is no speed left to fling
        // with.
        Scenery.Touch(TouchPhase.Ended, 540, 1160, 0, 0.3f);
        Player.Frames(60);
        // The list started at 4: 4 + 3 units dragged = 7. Row 1 has now left the view and row 11
        // has entered it.
        Assert.Equal(7f, scroll.moverPosition, 3);
        Assert.Same(scroll._transformInactive, Holder(1));
        Assert.Same(scroll.mover, Holder(11));

        Player.Drag(540, 860, 540, 1160);
        // This drag flings the list to its far limit, 16. That is 12 past the near limit, 20 rows
        // of 1 less the 8 units in view. The drag back flings it to the near limit, 4.
        Player.Frames(180);
        Assert.Equal(16f, scroll.moverPosition, 3);
        Player.Drag(540, 1160, 540, 760);
        Player.Frames(180);
        Assert.Equal(4f, scroll.moverPosition, 3);
    }

    [Fact]
    public void RemovedScrollItemGoesBackToThePoolAndIsTakenAgain()
    {
        var screen = Scenery.Screen();
        var pool = Kit.Pool(screen.transform, "rows", row => row.AddComponent<Used>());
        var scroll = Kit.Scroll(screen.transform, "list", 4, 8, GSScrollCtrl.enDirection.FloatY, pool);
        var first = scroll.addInstantiateItem(1).gobj;
        var second = scroll.addInstantiateItem(1).gobj;
        // Removing the first row sends its object back under the pool, inactive. The second row
        // moves up into the first place, centred at y = -0.5.
        scroll.removeItem(scroll.items[0]);
        Assert.False(first.activeSelf);
        Assert.Same(pool.transform, first.transform.parent);
        Assert.Equal(new[] { pool, null }, first.GetComponent<Used>().changes);
        Assert.Equal(-0.5f, second.transform.localPosition.y, 3);
        // The next row added reuses that same pooled object.
        Assert.Same(first, scroll.addInstantiateItem(1).gobj);
        Assert.True(first.activeSelf);
        Assert.Same(pool, first.GetComponent<GSInstantiatePoolItem>().parentPool);
    }

    [Fact]
    public void LayoutPlacesAnchoredChildrenOnThePhoneScreen()
    {
        // Worked: the 10.8 × 19.2 root fills the screen. The header is 1.4 tall, spanning 9.6 to
        // 8.2 with centre 8.9, and the footer spans -9.6 to -8.6 with centre -9.1. That leaves
        // 16.8 between them, centred at -0.2. The 2-wide side spans -5.4 to -3.4 with centre -4.4,
        // and the fill child takes the 8.8 left over, centred at x = 1.
        var root = Kit.Layout(null, "root", 10.8f, 19.2f, GSLayoutV2.enAnchor.fill);
        var header = Kit.Layout(root.transform, "header", 0, 2);
        // The extended values pair with the types by index. On this portrait phone the header
        // takes 1.4 rather than its default 2.
        header.dHeight.extendedValuesTypes = new[] { GSLayoutV2.DeviceValueType.PadPortrait, GSLayoutV2.DeviceValueType.PhonePortrait };
        header.dHeight.extendedValues = new[] { 1.8f, 1.4f };
        var footer = Kit.Layout(root.transform, "footer", 0, 1, GSLayoutV2.enAnchor.bottom);
        var side = Kit.Layout(root.transform, "side", 2, 0, GSLayoutV2.enAnchor.left);
        var middle = Kit.Layout(root.transform, "middle", 0, 0, GSLayoutV2.enAnchor.center);
        var content = Kit.Layout(root.transform, "content", 0, 0, GSLayoutV2.enAnchor.fill);
        content.touchPerformer = content.gameObject.AddComponent<GSTouchPerformer>();
        root.layoutChilds();
        Near(new Vector2(0, 8.9f), header.transform.localPosition);
        Near(new Vector2(0, -9.1f), footer.transform.localPosition);
        Near(new Vector2(-4.4f, -0.2f), side.transform.localPosition);
        Near(new Vector2(1, -0.2f), content.transform.localPosition);
        // A centred child sits in the middle of the space its siblings left.
        Near(new Vector2(1, -0.2f), middle.transform.localPosition);
        Near(new Vector2(10.8f, 1.4f), new Vector2(header.cwidth, header.cheight));
        // The content's touch box follows the size the layout gave it, 8.8 × 16.8.
        Near(new Vector2(8.8f, 16.8f), content.touchPerformer.boxSize);
    }

    [Fact]
    public void TextWrapsIntoATwoLineMesh()
    {
        var text = Kit.Text(null, "label");
        // A one-unit limit fits one two-letter word per line, so "ab cd" breaks into two lines,
        // each 0.6 wide and 0.6 tall.
        text.limitWidth = 1;
        text.text = "ab cd";
        var v = text.GetComponent<MeshFilter>().sharedMesh.vertices;
        Near(new Vector2(0.6f, 1.2f), text.textSize);
        // Each glyph is a quad of four vertices. v[0] is the first quad's top left, v[8] starts
        // the third quad at the second line's left edge 0.6 lower, and v[14] is a bottom-right
        // corner of the fourth quad.
        Near(new Vector2(-0.3f, 0.6f), v[0]);
        Near(new Vector2(-0.3f, 0), v[8]);
        Near(new Vector2(0.3f, -0.6f), v[14]);
    }

    [Fact]
    public void ArabicTextIsShapedAndLaidRightToLeft()
    {
        GSUtils.rightToLeft = true;
        var mesh = Kit.Text(null, "label", "\u0633\u0644\u0627\u0645").GetComponent<MeshFilter>().sharedMesh;
        var v = mesh.vertices;
        var uv = mesh.uv;
        var glyphs = "";
        // Quads are read until one has vertices 0 and 2 equal, which marks an empty quad. Each
        // drawn quad must lie to the right of the one before.
        for (int q = 0; q < 4 && v[4 * q] != v[4 * q + 2]; q++)
        {
            Assert.True(q == 0 || v[4 * q].x > v[4 * q - 4].x);
            // A quad is named by the presentation-form character whose font UV top-left matches
            // its own.
            for (char c = '\uFB50'; c <= '\uFEFC'; c++)
                if (Kit.Font.GetCharacterInfo(c, out var ci) && ci.uvTopLeft == uv[4 * q]) glyphs += c;
        }
        // Meem (alone after alef), lam-alef, initial seen, from left to right.
        Assert.Equal("\uFEE1\uFEFC\uFEB3", glyphs);

        // Lines keep their order: the first, of two letters, is drawn on top.
        var two = Kit.Text(null, "lines", "\u0633\u0644\n\u0645").GetComponent<MeshFilter>().sharedMesh.vertices;
        // The first two quads share a line, so their vertex 2 has the same height. The third quad,
        // on the next line, lies lower.
        Assert.Equal(two[2].y, two[6].y);
        Assert.True(two[6].y > two[10].y);
    }

    [Fact]
    public void ScrollToBringsAnItemToTheStartRightToLeftAndToTheCentreInStrongMode()
    {
        GSUtils.rightToLeft = true;
        var screen = Scenery.Screen();
        var row = Kit.Scroll(screen.transform, "row", 4, 2, GSScrollCtrl.enDirection.FloatX, Kit.Pool(screen.transform, "cells", cell => { }));
        for (int i = 0; i < 10; i++) row.addInstantiateItem(1);
        // Ten cells of 1 in a 4-unit view, right to left: bringing cell 3 to the start gives a
        // mover position of 5.
        row.scrollToIndex(3, false);
        Assert.Equal(5f, row.moverPosition, 3);

        GSUtils.rightToLeft = false;
        var strong = Kit.Scroll(screen.transform, "strong", 4, 2, GSScrollCtrl.enDirection.StrongX, Kit.Pool(screen.transform, "tiles", cell => { }));
        for (int i = 0; i < 10; i++) strong.addInstantiateItem(1);
        // StrongX centres the item instead. Cell 3's centre is 3.5 units in, so the mover shifts
        // by -3.5.
        strong.scrollTo(strong.items[3], false);
        Assert.Equal(-3.5f, strong.mover.localPosition.x, 3);
    }

    [Fact]
    public void TwoTouchesMovingApartScaleUpWithinTheHandlersLimit()
    {
        Scenery.Screen();
        var limit = new Limit();
        var pincher = new TouchPincher { handler = limit, transformPinch = Kit.Obj("board", Kit.Obj("work").transform).transform };
        var a = new GSTouch(TouchPhase.Began, 0, new Vector2(440, 960), false, 1, Vector2.zero, 0);
        var b = new GSTouch(TouchPhase.Began, 1, new Vector2(640, 960), false, 1, Vector2.zero, 0);
        Assert.True(pincher.touchBegan(a) && pincher.touchBegan(b));
        // Moving b to 690 makes the gap 250 pixels against the starting 200, a scale of 1.25.
        // Moving it to 840 makes the gap 400, a scale of 2, which the handler caps at 1.5.
        foreach (var (x, scale) in new[] { (690f, 1.25f), (840f, 1.5f) })
        {
            b.assign(new GSTouch(TouchPhase.Moved, 1, new Vector2(x, 960), false, 1, Vector2.zero, 0));
            pincher.touchMoved(b);
            Assert.Equal(scale, pincher.transformPinch.localScale.x, 3);
            Assert.Equal(scale, limit.positioned, 3);
        }
        // A third finger is refused while two are down.
        Assert.False(pincher.touchBegan(new GSTouch(TouchPhase.Began, 2, Vector2.zero, false, 1, Vector2.zero, 0)));
    }

    [Fact]
    public void OneTouchPansAndASecondIsRefusedWhileZoomIsOff()
    {
        Scenery.Screen();
        var limit = new Limit();
        var pincher = new TouchPincher { handler = limit, transformPinch = Kit.Obj("board").transform, isZoomEnabled = false };
        var a = new GSTouch(TouchPhase.Began, 0, new Vector2(540, 960), false, 1, Vector2.zero, 0);
        pincher.touchBegan(a);
        // With zoom off, the second finger is refused and the handler is told once.
        Assert.False(pincher.touchBegan(new GSTouch(TouchPhase.Began, 1, new Vector2(640, 960), false, 1, Vector2.zero, 0)));
        Assert.Equal(1, limit.failed);
        // The finger moves 200 pixels right and 100 down, so the board pans by (2, -1) units and
        // its scale stays 1.
        a.assign(new GSTouch(TouchPhase.Moved, 0, new Vector2(740, 860), false, 1, Vector2.zero, 0));
        pincher.touchMoved(a);
        Near(new Vector2(2, -1), pincher.transformPinch.localPosition);
        Assert.Equal(1f, pincher.transformPinch.localScale.x);
    }

    [Fact]
    public void SceneLoadFadesOutGoesThroughTheLoaderToTheTargetAndFadesIn()
    {
        // Each scene name maps to a builder: A and B get screens with a fade overlay, and 1_Load
        // gets LoadScene's.
        Engine.SceneBuilders["1_Load"] = LoadScene.Build;
        foreach (var name in new[] { "A", "B" })
            Engine.SceneBuilders[name] = () => Scenery.Build(fade: true);
        SceneManager.LoadScene("A");
        Player.Frames(30);
        var a = UnityEngine.Object.FindObjectOfType<TestScreen>();
        Assert.False(a.fade.gameObject.activeSelf);

        GSSceneLoader.sceneLoad(new GSSceneIdentifier("B"));
        GSSceneLoader.sceneLoad(new GSSceneIdentifier("A"));   // refused: a load is under way
        // The load begins at once: A is already hiding.
        Assert.Equal(GSPopupManager.VisibilityState.Hiding, GSPopupManager.shared.visibilityOf(a));
        var scenes = new List<string> { "A" };
        var fades = new List<(string scene, float alpha)>();
        for (int i = 0; i < 60; i++)
        {
            Engine.Frame(Player.FrameTime);
            string scene = SceneManager.GetActiveScene().name;
            // Notes each scene change once, in order, and pairs the alpha of any visible fade with
            // its scene.
            if (scene != scenes[scenes.Count - 1]) scenes.Add(scene);
            var s = UnityEngine.Object.FindObjectOfType<TestScreen>();
            if (s != null && s.fade.gameObject.activeSelf) fades.Add((scene, s.fade.color.a));
        }
        Assert.Equal(new[] { "A", "1_Load", "B" }, scenes);
        var fadeOut = fades.FindAll(f => f.scene == "A").ConvertAll(f => f.alpha);
        var fadeIn = fades.FindAll(f => f.scene == "B").ConvertAll(f => f.alpha);
        // On the way out the alpha only rises, ending near 1. On the way in it starts near 1 and
        // only falls.
        Assert.Equal(fadeOut.OrderBy(x => x), fadeOut);
        Assert.InRange(fadeOut[fadeOut.Count - 1], 0.9f, 1f);
        Assert.Equal(fadeIn.OrderByDescending(x => x), fadeIn);
        Assert.InRange(fadeIn[0], 0.9f, 1f);
        var b = UnityEngine.Object.FindObjectOfType<TestScreen>();
        Assert.False(b.fade.gameObject.activeSelf);
        Assert.Equal(GSPopupManager.VisibilityState.Visible, GSPopupManager.shared.visibilityOf(b));
        Assert.False(GSSceneLoader.isEndingOrLoading);
    }
}
