using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;

// The start and the main menu's jobs, played from the first scene with taps and frames on the content in
// stubs/content; the results are what the screen shows, the game's hand-over state and the native data.
public class MainSceneTests
{
    readonly StringWriter _log = new StringWriter();

    // A fresh data folder and engine, the program started at its first scene and run into the menu.
    void Start()
    {
        Begin();
        Player.Frames(40);
    }

    // The program started at its first scene on a fresh data folder and engine.
    void Begin()
    {
        TestData.Fresh();
        Engine.Log = _log;
        Launch();
    }

    // The program started at its first scene on a fresh engine, on the data folder in use.
    internal static void Launch()
    {
        Engine.Reset();
        TestData.ForgetActiveScene();
        Player.Start(Program.FirstScene);
    }

    static string Screen() { return Screens.Describe(); }
    static void Tap(string name) { Assert.True(Screens.TapNamed(name), name); Player.Frames(40); }

    // Taps the visible button whose link is ltype with this id (any id when null).
    internal static void TapLink(string ltype, int? id = null, int frames = 40)
    {
        foreach (var target in Screens.Targets())
        {
            var b = target.Key.GetComponent<GSButton>();
            if (b == null || b.valueof<string>("ltype") != ltype) continue;
            if (id != null && !new[] { "spicture_id", "collection_id", "category", "dmonth" }.Any(k => b.values.TryGetValue(k, out var v) && Equals(v, id))) continue;
            Player.Tap(target.Value.center.x, target.Value.center.y);
            Player.Frames(frames);
            return;
        }
        Assert.Fail("no button " + ltype + " " + id + " on screen:\n" + Screen());
    }

    // Waits until the page stops: a press on a moving page only stops it.
    static void ScrollDown() { Player.Drag(540, 400, 540, 1000); Player.Frames(150); }

    // What the native library lists: pictures (internal id by server id) and saves.
    static int InternalId(int spictureId)
    {
        var pictures = new EBRIPictures();
        pictures.load();
        return pictures.pictures.First(p => p.spicture_id == spictureId).internal_id;
    }

    static int SaveCount()
    {
        var saves = new TALNOZOInProgress();
        saves.load();
        return saves.items.Count;
    }

    // A picture downloaded (the enumeration finishes a download) and activated, as the settings popup does it.
    static int Downloaded(int spictureId)
    {
        TALNOZOPlugin.talnozoSPictureDownload(spictureId, null);
        InternalId(spictureId);
        TALNOZOPlugin.talnozoSPictureActivate(spictureId);
        return InternalId(spictureId);
    }

    // A downloaded picture with a game started on it, as the game scene saves it.
    static void Saved(int spictureId)
    {
        TALNOZOPlugin.talnozoSaveCreate(Downloaded(spictureId), 0, 5, 3);
    }

    [Fact]
    public void StartShowsTheSplashThenTheMenuWithDiscoverFilled()
    {
        Begin();
        Assert.Contains("scene: 0_Gdpr", Screen());
        Assert.Contains("button: accept", Screen());
        Player.Frames(40);
        string screen = Screen();
        Assert.Contains("scene: 2_MainScene", screen);
        Assert.Contains("text: New puzzles", screen);
        Assert.Contains("[spicture 1001]", screen);
        Assert.Contains("[collection 11]", screen);
    }

    [Fact]
    public void TheSplashAcceptIsTapped()
    {
        Begin();
        Assert.True(Screens.TapNamed("accept"));
        Assert.True(Object.FindObjectOfType<Gdpr.GdprScreenController>().IsFirstScreenAccepted);
        Assert.Contains("ad_gdpr_personalize_screen_opened", _log.ToString());
    }

    [Fact]
    public void DiscoverCollectionOpensItsPictures()
    {
        Start();
        ScrollDown();
        TapLink("collection", 11);
        string screen = Screen();
        Assert.Contains("text: Mountains", screen);
        foreach (int id in new[] { 1101, 1102, 1103, 1104 }) Assert.Contains("[inapp " + id + "]", screen);

        // A link home while the collection still slides in takes it away; opened again, it answers taps.
        Tap("back");
        TapLink("collection", 11, 5);
        TALNOZOPlugin.talnozoLinkSet("discover", 1);
        Player.Frames(40);
        ScrollDown();
        TapLink("collection", 11);
        TapLink("inapp", 1101);
        Assert.Contains("popup: popupGameSettingsPhone (Visible)", Screen());
    }

    [Fact]
    public void ASidewaysDragMovesADiscoverRowAndBringsAFurtherItemIntoView()
    {
        Start();
        Assert.DoesNotContain("[inapp 1004]", Screen());
        Player.Drag(1000, 550, 200, 550);
        Player.Frames(150);
        Assert.Contains("[inapp 1004]", Screen());
    }

    [Fact]
    public void ATapOnTheSelectedTabOpensNothingFromTheListBehindIt()
    {
        Start();
        var tab = new Vector2(135, 60);
        Assert.Contains(Screens.Targets(), t => t.Key.name == "collection(Clone)" && t.Value.Contains(tab));
        Player.Tap(tab.x, tab.y);
        Player.Frames(40);
        Assert.DoesNotContain("itemTap", _log.ToString());
        Assert.Contains("text: New puzzles", Screen());
    }

    [Fact]
    public void DailyShowsTodayAndTheMonthsAndOpensADay()
    {
        Start();
        Tap("Daily");
        Assert.Contains("text: January 5, 2024", Screen());
        Tap("months");
        Assert.Contains("popup: dailyList (shown)", Screen());
        Assert.Contains("button: month(Clone) \"December\"", Screen());
        Tap("December");
        Assert.Contains("[spicture 2331]", Screen());
        TapLink("spicture", 2331);
        Assert.Contains("popup: popupGameSettingsPhone (Visible)", Screen());
    }

    [Fact]
    public void CategoryShowsItsContentAndACollectionInIt()
    {
        Start();
        Tap("Categories");
        TapLink("category", 1);
        Assert.Contains("[spicture 1007]", Screen());
        Tap("back");
        TapLink("category", 2);
        TapLink("collection-category", 12);
        Assert.Contains("text: Seaside", Screen());
        Assert.Contains("[inapp 1201]", Screen());
    }

    [Fact]
    public void MyPuzzlesListsSavesPicturesAndCollectionsAndDeletesASave()
    {
        Start();
        Saved(1002);
        com.calrorex.billing.unity.BillingPlugin.ApproveNextPurchase();
        ScrollDown();
        TapLink("collection", 11);
        Tap("price");
        Tap("My Puzzles");
        Assert.Contains("[ipicture]", Screen());
        Tap("myCollections");
        Assert.Contains("[collection-game]", Screen());
        Tap("inProgress");
        Assert.Contains("[save]", Screen());

        Tap("edit");
        TapLink("save");
        Tap("delete");
        Assert.Contains("popup: deletePopup (shown)", Screen());
        Assert.Equal(1, SaveCount());
        Tap("delete");
        Assert.Equal(0, SaveCount());
        Assert.DoesNotContain("[save]", Screen());
    }

    [Fact]
    public void ASolvedMysteryShowsItsPopoverAndThePreview()
    {
        Start();
        TALNOZOPlugin.talnozoOnPictureSolved(Downloaded(1003));
        Tap("My Puzzles");
        TapLink("ipicture");
        Assert.Contains("popup: mysteryPopup (shown)", Screen());
        Tap("preview");
        Assert.Contains("popup: popupPreview (Visible)", Screen());
    }

    [Fact]
    public void AFreePictureStartsThroughTheSettingsPopupAndTheLoader()
    {
        Start();
        TapLink("spicture", 1001);
        Assert.Contains("discover_featured_single {number=1, id=1001}", _log.ToString());
        Assert.Contains("popup: popupGameSettingsPhone (Visible)", Screen());
        var sizer = Screens.Targets().First(t => t.Key.name == "sizer").Value.center;
        Player.Drag(sizer.x, sizer.y, sizer.x + 200, sizer.y);
        Tap("rotation");
        uint size = TALNOZOPlugin.talnozoSettingsGetInt("game_size", 0);
        Assert.NotEqual(5u, size);
        Assert.True(TALNOZOPlugin.talnozoSettingsGetBool("game_rotation", false));

        // What the game scene is handed, as the loader scene starts.
        int picture = 0, gameSize = 0;
        bool rotation = false;
        var buildLoader = Engine.SceneBuilders["1_Load"];
        Engine.SceneBuilders["1_Load"] = () =>
        {
            picture = GameUtils.activePictureId;
            gameSize = (int)GameUtils.activeGameSize;
            rotation = GameUtils.activeRotation;
            buildLoader();
        };
        Tap("start");
        Player.Frames(20);
        Assert.Contains("scene: 3_GameScene", Screen());
        Assert.Equal(InternalId(1001), picture);
        Assert.Equal((int)size, gameSize);
        Assert.True(rotation);
    }

    [Fact]
    public void APictureLinkOpensItsSettingsEvenWhileTheyCloseAndAFailedPictureAlerts()
    {
        Start();
        TapLink("spicture", 1001);
        // The link arrives while the settings popup is still closing: it opens again, for the linked picture.
        Assert.True(Screens.TapNamed("cancel"));
        Player.Frames(5);
        TALNOZOPlugin.talnozoLinkSet("picture", 1002);
        Player.Frames(60);
        Assert.Contains("popup: popupGameSettingsPhone (Visible)", Screen());
        Assert.Equal(InternalId(1002), GameUtils.activePictureId);

        // A picture the server can't give closes the popup with an alert.
        Tap("cancel");
        TALNOZOPlugin.talnozoLinkSet("picture", 9999);
        Player.Frames(60);
        Assert.DoesNotContain("popup: popupGameSettingsPhone", Screen());
        Assert.Contains("alert: ", _log.ToString());
    }

    [Fact]
    public void ASaveInProgressContinuesIntoTheGame()
    {
        Start();
        Saved(1002);
        Tap("My Puzzles");
        Tap("inProgress");
        TapLink("save");
        Player.Frames(40);
        Assert.Contains("scene: 3_GameScene", Screen());
        Assert.Contains("gamescreen_opened {id=1002", _log.ToString());
        Assert.Contains("continue=true", _log.ToString());
    }

    [Fact]
    public void BuyingACollectionFailsAndItStaysLocked()
    {
        Start();
        ScrollDown();
        TapLink("collection", 11);
        Assert.True(Screens.TapNamed("price"));
        Assert.Contains("popup: popupInApp", Screen());
        Player.Frames(60);
        Assert.DoesNotContain("popup: popupInApp", Screen());
        Assert.Contains("iap_failed {iapid=puzzles_collection_11", _log.ToString());
        Assert.Contains("target: price \"BUY\"", Screen());
        Assert.False(TALNOZOPlugin.IsIapPurchased("puzzles_collection_11"));
    }

    [Fact]
    public void MoreAndSettingsStoreSoundBuyRestoreAndOpenLinks()
    {
        Start();
        Tap("more");
        Tap("settings");
        Assert.Contains("popup: settingsPopup (shown)", Screen());
        Tap("sound");
        Assert.Equal(1, PlayerPrefs.GetInt("sound"));
        Assert.True(TALNOZOPlugin.talnozoSettingsGetBool("enable_sounds", false));
        Tap("removeAds");
        Assert.Contains("iap_failed {iapid=puzzle_remove_ads_1", _log.ToString());
        Assert.False(AdsManagerOld.adsRemoved);
        int loads = 0;
        Kit.Get<CalroRex.EasyStore.EasyStoreController>(PuzzlesStore.Instance, "_easyStore").LoadProductsResult += (ok, error) => loads++;
        Assert.True(Screens.TapNamed("restore"));
        Player.Frames(3);
        Assert.Equal(1, loads);
        Tap("back");
        Tap("more");
        Tap("help");
        Assert.Contains("Helper: opens the help center", _log.ToString());
        Tap("terms");
        Assert.Contains("[OpenURL] https://www.puzzlestudio.example/terms.html", _log.ToString());
    }
}
