/*
 * Plays the puzzle screen end to end the way a player would. Each puzzle is started from the menu,
 * pieces are scrolled out of the bottom deck and dragged onto the board, and buttons are tapped by
 * name, with frames run after every action so that animations finish. The Processor's private
 * state is read by field name through Kit.Get, and two private rules are called by reflection.
 * group_id tells where a piece is: below zero it sits in the deck at place -group_id counted from
 * 1, zero means loose on the board, and above zero means a joined group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameScreen;
using Host;
using UnityEngine;
using Xunit;

// The play screen (3_GameScene) built by the host, driven by taps, drags and frames.
public class GameSceneTests
{
    Processor _game;

    // A new puzzle on a fresh data folder: grid n x n, rotation on or off.
    void Start(int n, bool rotation = false)
    {
        TestData.Fresh();
        _game = Play(n, rotation);
    }

    // Where a player starts a puzzle: the program run into the menu, a free picture tapped, the size and the
    // rotation set in its settings popup, and Start tapped.
    internal static Processor Play(int n, bool rotation = false)
    {
        MainSceneTests.Launch();
        Player.Frames(40);
        MainSceneTests.TapLink("spicture", 1001);
        // The sizer's knob, dragged a division at a time (a division is about 35 pixels).
        for (int i = 0; i < 20 && (int)GameUtils.activeGameSize != n - 1; i++)
        {
            var knob = Screens.Targets().First(t => t.Key.name == "sizer").Value.center;
            Player.Drag(knob.x, knob.y, knob.x + ((int)GameUtils.activeGameSize < n - 1 ? 40 : -40), knob.y);
        }
        Assert.Equal(n - 1, (int)GameUtils.activeGameSize);
        if (rotation) Tap("rotation");
        // Seeding UnityEngine.Random before Start makes whatever the start draws come out the same
        // on every run.
        UnityEngine.Random.InitState(1);
        Tap("start");
        Player.Frames(30);
        return UnityEngine.Object.FindObjectOfType<Processor>();
    }

    T Field<T>(string name) { return Kit.Get<T>(_game, name); }
    PuzzleElement Piece(int x, int y) { return Field<PuzzleElement[,]>("_elements")[x, y]; }
    IEnumerable<PuzzleElement> Pieces() { foreach (var pe in Field<PuzzleElement[,]>("_elements")) yield return pe; }
    static Vector2 ToScreen(Vector3 world) { return Camera.main.WorldToScreenPoint(world); }
    Vector2 OnScreen(PuzzleElement pe) { return ToScreen(pe.transform.position); }
    // The screen point where a piece's centre goes for board place `at` (board units).
    Vector2 BoardPoint(Vector2 at) { return ToScreen(Field<Transform>("_rootElements").TransformPoint(at)); }
    Vector2 RightPlace(PuzzleElement pe) { return BoardPoint(pe.maskOffset); }
    static void Tap(Vector2 at) { Player.Tap(at.x, at.y); Player.Frames(20); }
    static void Tap(string name) { Assert.True(Screens.TapNamed(name), name); Player.Frames(20); }
    static void Drag(Vector2 from, Vector2 to) { Player.Drag(from.x, from.y, to.x, to.y); Player.Frames(20); }

    // Scrolls the deck until the piece is in view, then drags it out to the screen point.
    void TakeOut(PuzzleElement pe, Vector2 to)
    {
        var deck = Field<GSScrollCtrl>("_scrollDeck");
        for (int i = 0; i < 10; i++)
        {
            // The piece's place along the deck is the mover's position plus the piece's offset
            // from it. A piece whose screen x lies between 100 and 980 counts as reachable.
            float x = ToScreen(deck.transform.TransformPoint(deck.mover.localPosition.x + pe.scrollItem.offsetFromMover, 0, 0)).x;
            if (x > 100 && x < 980) break;
            // Each swipe moves the deck by the piece's distance from the centre column 540, capped
            // at 500 pixels, for up to ten tries.
            Swipe(new Vector2(540, 250), new Vector2(540 + Mathf.Clamp(540 - x, -500, 500), 250));
        }
        Drag(OnScreen(pe), to);
        Assert.True(pe.group_id >= 0, "taken out of the deck");
    }

    // A drag held still at its end before the finger lifts, so nothing flings.
    static void Swipe(Vector2 from, Vector2 to)
    {
        for (int i = 0; i <= 30; i++)
        {
            // The finger reaches the end in 10 frames and then holds still for 20, so the release
            // carries no speed.
            var at = Vector2.Lerp(from, to, Mathf.Min(i, 10) / 10f);
            var phase = i == 0 ? TouchPhase.Began : i == 30 ? TouchPhase.Ended : TouchPhase.Moved;
            Engine.SetTouches(new Touch { position = at, deltaPosition = i > 0 && i <= 10 ? (to - from) / 10 : Vector2.zero, phase = phase, tapCount = 1, deltaTime = Player.FrameTime });
            Player.Frames(1);
        }
        Player.Frames(30);
    }

    // A board point away from the frame, where pieces lie loose.
    Vector2 Loose(PuzzleElement pe) { return RightPlace(pe) + new Vector2(0, -260); }

    [Fact]
    public void NewPuzzlePutsEveryPieceOfTheGridInTheDeck()
    {
        Start(3);
        Assert.Equal(9, Field<PuzzleElement[,]>("_elements").Length);
        var order = new List<int>();
        foreach (var pe in Pieces())
        {
            Assert.True(pe.group_id < 0);
            Assert.NotNull(pe.scrollItem);
            // Deck places are -group_id. The sorted list must be exactly 1 to 9, so each piece has
            // its own place.
            order.Add(-pe.group_id);
        }
        order.Sort();
        Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9 }, order);
    }

    static PuzzleElement.Rotation Next(PuzzleElement.Rotation r)
    {
        // The order one tap turns a piece: Up, Right, Down, Left, then Up again.
        return r == PuzzleElement.Rotation.Up ? PuzzleElement.Rotation.Right : r == PuzzleElement.Rotation.Right ? PuzzleElement.Rotation.Down
            : r == PuzzleElement.Rotation.Down ? PuzzleElement.Rotation.Left : PuzzleElement.Rotation.Up;
    }

    [Fact]
    public void DeckScrollsGivesPiecesOutAndTakesThemBack()
    {
        Start(3);
        var deck = Field<GSScrollCtrl>("_scrollDeck");
        float at = deck.mover.localPosition.x;
        Swipe(new Vector2(900, 250), new Vector2(300, 250));
        // A 600-pixel swipe to the left moves the deck 6 units.
        Assert.Equal(at - 6f, deck.mover.localPosition.x, 3);
        var pe = Piece(1, 1);
        TakeOut(pe, Loose(pe));
        Assert.Equal(0, pe.group_id);
        Assert.Null(pe.scrollItem);
        Assert.Equal(8, Field<List<PuzzleElement>>("_scrollElements").Count);
        // btnMoveOut puts every piece loose on the board, and btnMoveIn puts them all back into
        // the deck.
        Tap("btnMoveOut");
        Assert.All(Pieces(), x => Assert.Equal(0, x.group_id));
        Assert.Empty(Field<List<PuzzleElement>>("_scrollElements"));
        Tap("btnMoveIn");
        Assert.All(Pieces(), x => Assert.True(x.group_id < 0 && x.scrollItem != null));
        Assert.Equal(9, Field<List<PuzzleElement>>("_scrollElements").Count);
    }

    [Fact]
    public void PiecesJoinNeighboursGroupsJoinGroupsAndTheFrameFixesEdges()
    {
        Start(4);
        PuzzleElement a = Piece(1, 1), b = Piece(2, 1), c = Piece(1, 2), d = Piece(2, 2), e = Piece(0, 0);
        TakeOut(a, Loose(a));
        TakeOut(b, Loose(b));
        // a and b are grid neighbours dropped at their loose spots, so they sit in place relative
        // to each other and join as a group of 2.
        Assert.True(a.group_id > 0 && a.group_id == b.group_id && a.inGroupedCount == 2);
        var up = new Vector2(0, 560);
        // c and d go 560 pixels higher, too far to join a and b, so they form a second group.
        TakeOut(c, Loose(c) + up);
        TakeOut(d, Loose(d) + up);
        Assert.True(c.group_id > 0 && c.group_id == d.group_id && c.group_id != a.group_id);
        // Dragging c's group down by the same 560 pixels brings it into place beside a's group.
        // The two merge into one group of 4, not fixed to the frame.
        Drag(OnScreen(c), OnScreen(c) - up);
        Assert.All(new[] { a, b, c, d }, x => Assert.True(x.group_id == a.group_id && x.inGroupedCount == 4 && !x.isBordered));
        // (0, 0) is an edge piece, so dropping it on its right place fixes it to the frame and
        // snaps it exactly there.
        TakeOut(e, RightPlace(e));
        Assert.True(e.isBordered);
        Assert.Equal(e.maskOffset, e.positioned);
    }

    [Fact]
    public void TapRotatesAndOnlyPiecesFacingTheSameWayJoin()
    {
        Start(3, rotation: true);
        PuzzleElement a = Piece(0, 1), b = Piece(1, 1);
        TakeOut(a, Loose(a));
        var r = a.rotation;
        Tap(OnScreen(a));
        Assert.Equal(Next(r), a.rotation);
        while (a.rotation == b.rotation) Tap(OnScreen(a));
        // This is the spot where b fits beside a: a's place plus the pair's picture offset turned
        // by a's rotation. b still faces another way, so it stays loose.
        TakeOut(b, BoardPoint(a.positioned + PuzzleElement.rotateOffset(b.maskOffset - a.maskOffset, a.rotation)));
        Assert.Equal(0, b.group_id);
        // Turning b to match, in at most three taps, joins it to a's group.
        for (int i = 0; i < 3 && b.rotation != a.rotation; i++) Tap(OnScreen(b));
        Assert.True(b.group_id > 0 && b.group_id == a.group_id);
    }

    [Fact]
    public void BoardPansPinchZoomsAndLocks()
    {
        Start(3);
        var board = Field<Transform>("_rootElements");
        Vector3 at = board.localPosition;
        Player.Drag(540, 1000, 700, 1100);
        // A drag of (160, 100) pixels pans the board by (1.6, 1) units.
        Assert.True((at + new Vector3(1.6f, 1f, 0) - board.localPosition).magnitude < 0.01f);
        float scale = board.localScale.x;
        Pinch(200, 400);
        // Fingers going from 200 to 400 pixels apart double the scale.
        Assert.Equal(scale * 2, board.localScale.x, 3);
        Tap("btnLock");
        at = board.localPosition;
        scale = board.localScale.x;
        Player.Drag(540, 1000, 700, 1100);
        Pinch(200, 300);
        // With the board locked, the same drag and pinch change nothing.
        Assert.Equal(at, board.localPosition);
        Assert.Equal(scale, board.localScale.x);
    }

    // Two fingers on the board, from distance d0 to d1 about the point (540, 1000).
    static void Pinch(float d0, float d1)
    {
        Player.Pinch(540, 1000, d0, d1);
    }

    [Fact]
    public void PreviewShowsThePictureAndEdgesLeaveBorderPiecesInTheDeck()
    {
        Start(4);
        var preview = Field<TALNOZOCore.UPJThreadedSprite>("_spritePreview");
        Tap("btnPreview");
        Assert.True(preview.gameObject.activeSelf && preview.isLoaded);
        // While the preview shows, no piece is drawn.
        Assert.All(Pieces(), x => Assert.False(x.isVisible));
        Tap("btnPreview");
        Assert.False(preview.gameObject.activeSelf);
        Assert.All(Pieces(), x => Assert.True(x.isVisible));
        Tap("btnEdges");
        var deck = Field<List<PuzzleElement>>("_scrollElements");
        // Edges keeps in the deck only the 12 border pieces of the 4 × 4 grid: 16 less the 4 inner
        // ones, whose x and y are both 1 or 2. Inner pieces are hidden, and a second tap brings
        // back all 16.
        Assert.Equal(12, deck.Count);
        Assert.All(deck, x => Assert.True(x.xGrid % 3 == 0 || x.yGrid % 3 == 0));
        Assert.False(Piece(1, 1).isVisible);
        Tap("btnEdges");
        Assert.Equal(16, deck.Count);
    }

    [Fact]
    public void HintPlacesPiecesCountsDownAndWithNoneLeftFollowsTheNoFillRule()
    {
        Start(3);
        Tap("btnHint");
        // One hint places two pieces exactly on their right places, taking the deck from 9 to 7
        // and leaving 2 hints.
        Assert.Equal(7, Field<List<PuzzleElement>>("_scrollElements").Count);
        var placed = new List<PuzzleElement>(Pieces()).FindAll(x => x.group_id > 0);
        Assert.Equal(2, placed.Count);
        Assert.All(placed, x => Assert.Equal(x.maskOffset, x.positioned));
        Assert.Equal(2, Field<int>("_hintsCount"));
        Tap("btnHint");
        Tap("btnHint");
        // After three hints the stored count is 0. The fourth tap only logs gameScreen_hint_zero
        // and places nothing.
        Assert.Equal(0u, TALNOZOPlugin.talnozoSettingsGetInt("hints_count", 9));
        int inDeck = Field<List<PuzzleElement>>("_scrollElements").Count;
        string log = TestData.Logged(() => Tap("btnHint"));
        Assert.Contains("gameScreen_hint_zero", log);
        Assert.Equal(inDeck, Field<List<PuzzleElement>>("_scrollElements").Count);
        Assert.Equal(0, Field<int>("_hintsCount"));
    }

    [Fact]
    public void ClearAsksThenSendsLoosePiecesOffThePicture()
    {
        Start(3);
        var pe = Piece(1, 1);
        // Dropped 30 pixels off in both axes, the piece is loose and not in place.
        TakeOut(pe, RightPlace(pe) + new Vector2(30, 30));
        Vector2 min = Field<Vector2>("_minBoardPosition"), max = Field<Vector2>("_maxBoardPosition");
        Tap("btnClear");
        Assert.True(Field<UGUIManager>("_uguiManager").IsPopupActive("clear_popup"));
        Tap("clear yes");
        Player.Frames(150);
        Assert.False(Field<UGUIManager>("_uguiManager").IsPopupActive("clear_popup"));
        Vector2 half = pe.size * 0.5f;
        // The piece's box, half its size on either side of its place, lies wholly outside the
        // board rectangle on at least one side.
        Assert.True(pe.positioned.x + half.x < min.x || pe.positioned.x - half.x > max.x || pe.positioned.y + half.y < min.y || pe.positioned.y - half.y > max.y);
    }

    [Fact]
    public void ChoosingABackgroundStoresItAndShowsIt()
    {
        Start(3);
        Tap("btnBackground");
        Assert.True(Field<UGUIManager>("_uguiManager").IsPopupActive("background_popup"));
        Tap("background 2");
        // The choice is stored under background_number and shown as texture_02 before the popup is
        // closed.
        Assert.Equal(2, PlayerPrefs.GetInt("background_number"));
        Assert.Equal("texture_02", Field<UnityEngine.UI.Image>("_gameBackgroundSprite").sprite.name);
        Tap("done");
        Player.Frames(150);
        Assert.False(Field<UGUIManager>("_uguiManager").IsPopupActive("background_popup"));
    }

    // Deck slot, or board place; group, rotation and frame.
    static string State(PuzzleElement pe)
    {
        // Deck pieces print no position, since their deck slot already says where they are. Two
        // states match only if group, place, group size, rotation and frame state all match.
        return pe.group_id + " " + (pe.group_id < 0 ? "" : pe.positioned.ToString()) + " " + pe.inGroupedCount + " " + pe.rotation + " " + pe.isBordered;
    }

    [Fact]
    public void LeavingSavesAndALaterRunRestoresEachPieceAndGroup()
    {
        Start(3);
        var loose = Piece(1, 1);
        // One loose piece plus the two pieces placed by the hint give the save deck, loose and
        // grouped pieces to restore.
        TakeOut(loose, Loose(loose));
        Tap("btnHint");
        var before = new Dictionary<string, string>();
        foreach (var pe in Pieces()) before[pe.name] = State(pe);
        int inDeck = Field<List<PuzzleElement>>("_scrollElements").Count;
        Tap("btnExit");
        Player.Frames(5);

        // A later run resumes it from the menu's In Progress list.
        MainSceneTests.Launch();
        Player.Frames(40);
        Tap("My Puzzles");
        Tap("inProgress");
        MainSceneTests.TapLink("save");
        Player.Frames(30);
        // The restored puzzle runs on a new Processor, so _game is looked up again before any
        // field is read.
        _game = UnityEngine.Object.FindObjectOfType<Processor>();
        foreach (var pe in Pieces()) Assert.Equal(before[pe.name], State(pe));
        Assert.Equal(inDeck, Field<List<PuzzleElement>>("_scrollElements").Count);
    }

    [Fact]
    public void JoiningTheLastPieceCompletesThePicture()
    {
        Start(3);
        // The solved picture's id is read first, so it can be found in the log and in the
        // completed list.
        int picture = Field<GameResultPopup>("_popupGameResult").solvedPictureId;
        string log = TestData.Logged(() =>
        {
            // The deck list is copied first, because taking a piece out removes it from the list
            // being walked.
            foreach (var pe in new List<PuzzleElement>(Field<List<PuzzleElement>>("_scrollElements"))) TakeOut(pe, RightPlace(pe));
        });
        Assert.Contains("puzzle_solved", log);
        Assert.Contains("picture " + picture + " solved", log);
        Assert.True(Field<bool>("_wasCompleted"));
        // 300 frames let the completion play out until the result popup is visible with some
        // next-picture icon shown.
        Player.Frames(300);
        var result = Field<GameResultPopup>("_popupGameResult");
        Assert.Equal(GSPopupManager.VisibilityState.Visible, GSPopupManager.shared.visibilityOf(result));
        Assert.Contains(Kit.Get<IconPicture[]>(result, "_icons"), x => x.gameObject.activeSelf);
        Tap("nextPicture 0");
        Player.Frames(30);
        Assert.Equal(GSPopupManager.VisibilityState.Visible, GSPopupManager.shared.visibilityOf(Kit.Get<GameSettingsPopup>(result, "_popupGameSettings")));
        var done = new TALNOZOCompleted();
        // The completed list, loaded from storage, now holds the solved picture.
        done.load();
        Assert.Contains(done.items, x => x.internal_id == picture);
    }

    [Fact]
    public void ExitGoesThroughLoadingToTheMenu()
    {
        Start(3);
        var loads = new List<string>();
        var build = Engine.SceneBuilders["1_Load"];
        // The loading scene's builder is wrapped to count its builds. Exiting builds it exactly
        // once before 2_MainScene becomes active.
        Engine.SceneBuilders["1_Load"] = () => { loads.Add("1_Load"); build(); };
        Tap("btnExit");
        Player.Frames(60);
        Assert.Equal(new[] { "1_Load" }, loads);
        Assert.Equal("2_MainScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    // ---- the rules the jobs rest on ----

    // Screen pixels per board unit.
    float Pixels() { return Field<Transform>("_rootElements").localScale.x * 100f; }

    [Fact]
    public void JoinNeedsAGridNeighbourWithinTheConnectDistanceAndSnapsIt()
    {
        Start(4);
        // The join reach in pixels is the square root of _connectSize times the pixels per board
        // unit. Offsets of 1.2 reaches stay apart, while 0.8 reaches join and snap to a zero join
        // distance.
        float reach = Mathf.Sqrt(Field<float>("_connectSize")) * Pixels();
        PuzzleElement a = Piece(1, 1), b = Piece(2, 1), c = Piece(1, 2), d = Piece(2, 2);
        var up = new Vector2(0, 560);
        TakeOut(c, Loose(c) + up);
        TakeOut(d, Loose(d) + up + new Vector2(reach * 1.2f, 0));
        Assert.Equal(0, d.group_id);
        TakeOut(a, Loose(a));
        TakeOut(b, Loose(b) + new Vector2(reach * 0.8f, 0));
        Assert.True(b.group_id > 0 && b.group_id == a.group_id);
        Assert.True(PuzzleElement.elementJoinDistance(a, b, true).magnitude < 0.001f);
    }

    [Fact]
    public void NeighboursAreTheFourGridSides()
    {
        Start(3);
        // Only the four side neighbours connect: (1, 1) with (0, 1) and (1, 2). Neither the
        // diagonal (2, 2) nor pieces two apart, such as (0, 0) and (2, 0), connect.
        Assert.True(Piece(1, 1).isConnectableTo(Piece(0, 1)) && Piece(1, 1).isConnectableTo(Piece(1, 2)));
        Assert.False(Piece(1, 1).isConnectableTo(Piece(2, 2)) || Piece(0, 0).isConnectableTo(Piece(2, 0)));
        var a = Piece(1, 1);
        TakeOut(a, Loose(a));
        var diagonal = Piece(2, 2);
        TakeOut(diagonal, Loose(diagonal));
        Assert.Equal(0, diagonal.group_id);
    }

    [Fact]
    public void TheBorderIsTheOuterRowsAndColumnsAndOnlyUprightEdgesNearTheirPlaceAreFixed()
    {
        Start(4, rotation: true);
        // IsBorderContainsElement is private, so it is called by reflection. On 4 × 4 it holds
        // where x or y is 0 or 3.
        var isBorder = typeof(Processor).GetMethod("IsBorderContainsElement", BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (var pe in Pieces())
            Assert.Equal(pe.xGrid == 0 || pe.yGrid == 0 || pe.xGrid == 3 || pe.yGrid == 3, (bool)isBorder.Invoke(_game, new object[] { pe }));
        float reach = Mathf.Sqrt(Field<float>("_connectSize")) * Pixels();
        PuzzleElement edge = Piece(0, 1), inner = Piece(1, 1);
        TakeOut(inner, RightPlace(inner));
        Assert.False(inner.isBordered);
        // An edge piece 1.2 reaches from its place stays unfixed. Turned Up and dropped within 0.8
        // reaches, it is fixed and snapped. The inner piece is not fixed even on its place.
        TakeOut(edge, RightPlace(edge) + new Vector2(0, reach * 1.2f));
        Assert.False(edge.isBordered);
        while (edge.rotation != PuzzleElement.Rotation.Up) Tap(OnScreen(edge));
        Drag(OnScreen(edge), RightPlace(edge) + new Vector2(0, reach * 0.8f));
        Assert.True(edge.isBordered);
        Assert.Equal(edge.maskOffset, edge.positioned);
    }

    [Fact]
    public void TheBoardKeepsItsZoomAndPlacesInLimits()
    {
        Start(3);
        var board = Field<Transform>("_rootElements");
        // Pinching out tenfold stops at scale 1.4. Pinching in tenfold stops at max(10.8, 12.7) /
        // 50 = 0.254.
        Pinch(100, 1000);
        Assert.Equal(1.4f, board.localScale.x, 3);
        Pinch(1000, 100);
        Assert.Equal(Mathf.Max(10.8f, 12.7f) / 50f, board.localScale.x, 3);
        float scale = 1f;
        var at = new Vector2(100, 100);
        // Asked for (100, 100) at scale 1, the board limit gives back (-5.4 + 25, -4.7 + 25) =
        // (19.6, 20.3).
        _game.pincherLimit(null, ref scale, ref at);
        Assert.True((new Vector2(-5.4f + 25, -4.7f + 25) - at).magnitude < 0.001f);
        PuzzleElement a = Piece(0, 0), b = Piece(1, 0);
        a.inSelection = b.inSelection = true;
        a.positioned = new Vector2(30, 0);
        b.positioned = new Vector2(31, 5);
        // The selected pair is limited as one group. b, at x = 31, is pulled back to 25 less half
        // its width, and a moves with it, keeping their offset of (-1, -5).
        typeof(Processor).GetMethod("LimitDraggingPuzzleGroupOnBoard", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_game, new object[] { true });
        Assert.Equal(25 - b.size.x / 2, b.positioned.x, 3);
        Assert.True((new Vector2(-1, -5) - (a.positioned - b.positioned)).magnitude < 0.001f);
    }

    [Fact]
    public void TheDeckKeepsItsOrderAndTakesPiecesBackWhereTheyAreDropped()
    {
        Start(3);
        var deck = Field<List<PuzzleElement>>("_scrollElements");
        // Two pieces far apart on the board, wherever the shuffle put them in the deck.
        PuzzleElement a = Piece(0, 0), b = Piece(2, 2);
        TakeOut(a, Loose(a));
        TakeOut(b, Loose(b) + new Vector2(0, 560));
        // Four swipes to the right scroll the deck back to its start.
        for (int i = 0; i < 4; i++) Swipe(new Vector2(100, 250), new Vector2(1000, 250));
        // Dropped at pixel (40, 275), the deck's left end, a goes back in first. btnMoveIn then
        // adds b, which lay on the board, last.
        Drag(OnScreen(a), new Vector2(40, 275));
        Assert.Same(a, deck[0]);
        Tap("btnMoveIn");
        Assert.Same(b, deck[deck.Count - 1]);
        // Deck places follow list order: index i has group_id -(i + 1).
        for (int i = 0; i < deck.Count; i++) Assert.Equal(-(i + 1), deck[i].group_id);
    }
}
