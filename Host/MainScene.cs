// The main menu scene, 2_MainScene: MainScene.Processor with its tab roots, view controllers, scrolls,
// prefab pools and popups (GS popups as root objects, uGUI popups under the phone popover canvas).
using System.Collections.Generic;
using MainScene;
using UnityEngine;
using UnityEngine.UI;
using Anchor = GSLayoutV2.enAnchor;

namespace Host
{
    /// <summary>
    /// Builds the main menu scene in code. It creates the Processor, collects every object the
    /// Processor needs into one dictionary keyed by field name, and hands the whole dictionary over
    /// in a single Kit.Set call at the end of Build. Every helper below writes into that same
    /// dictionary, so all helpers must run before that call.
    /// </summary>
    public static class MainMenu
    {
        /// <summary>
        /// The order is: camera, processor with touch manager and root layout, shared settings,
        /// status bar and footer, the four tabs, pools, popups, and last the single Kit.Set.
        /// Writing an existing key through the dictionary indexer replaces it, so a key written
        /// twice keeps only its last value.
        /// </summary>
        public static void Build()
        {
            Engine.Tags.Add("game_load_texture");
            Engine.Tags.Add("game_load_texture_mystery");
            Kit.Camera();
            // The processor's object is a scene root (null parent) and carries a GSPauseObject,
            // which is passed to Kit.Obj as an extra component type. The Processor component is
            // then added to that same object.
            var processor = Kit.Obj("MainScene", null, typeof(GSPauseObject)).AddComponent<Processor>();
            Kit.TouchManager(processor);
            // The root GSLayoutV2 sits on the processor's own object. All tab, pool and footer
            // layouts hang under its transform. Popup roots do not, because PopupRoot creates them
            // with a null parent.
            var root = processor.gameObject.AddComponent<GSLayoutV2>();
            var p = new Dictionary<string, object>();
            // One ScrollParameters value is built and stored under both the phone key and the
            // tablet key, so both devices get the same five timings.
            var steps = new Processor.ScrollParameters { T1 = 0.3f, T2 = 0.9f, T3 = 0.2f, T4 = 1.0f, T5 = 0.01f };
            p["_phoneScrollParameters"] = steps;
            p["_tabletScrollParameters"] = steps;
            p["_layoutRoot"] = root;
            // The fade mesh covers 10.8 by 19.6, the design area used throughout this scene. It is
            // white, moved to z -40 (far past the -1 and -0.1 offsets used elsewhere), and starts
            // hidden.
            var fade = Kit.ColorMesh(root.transform, "sceneLoader", 10.8f, 19.6f);
            fade.transform.localPosition = new Vector3(0, 0, -40);
            fade.color = Color.white;
            fade.gameObject.SetActive(false);
            p["_colorMeshSceneLoader"] = fade;
            // The corner markers at ±5.4, ±9.8 are half of 10.8 by 19.6, so they sit on the
            // top-left and bottom-right corners of the design area around the root's origin.
            p["_trTopLeft"] = Kit.Obj("topLeft", root.transform, -5.4f, 9.8f).transform;
            p["_trBottomRight"] = Kit.Obj("bottomRight", root.transform, 5.4f, -9.8f).transform;

            // The status bar goes in as a one-element array. The overflow and top-line entries
            // start as empty lists.
            var statusBar = Kit.Layout(root.transform, "statusBar", 0, 0);
            p["_statusBar"] = new[] { statusBar };
            p["_statusBarOverflow"] = new List<GSLayoutV2>();
            p["_topLines"] = new List<GSLayoutV2>();

            // The footer is 1.6 high, anchored to the bottom, and moved to z -1, off the plane of
            // the content that fills the rest of the root.
            var footer = Kit.Layout(root.transform, "footer", 0, 1.6f, Anchor.bottom);
            footer.transform.localPosition = new Vector3(0, 0, -1);
            p["_footer"] = footer;
            p["_layoutFooterSpaces"] = new GSLayoutV2[0];
            p["_layoutCategoriesWidth"] = new GSLayoutV2[0];
            // Each label becomes a 2.7 by 1.6 text button, so the four together span 10.8, the
            // full width. Each key is "_tbtn" plus the label with its spaces removed; for example
            // "My Puzzles" gives "_tbtnMyPuzzles".
            foreach (var tab in new[] { "Discover", "Daily", "Categories", "My Puzzles" })
            {
                var tb = Kit.TextButton(footer.transform, tab, tab, 2.7f, 1.6f);
                var l = tb.GetComponent<GSLayoutV2>();
                // Each footer button's layout has isBreak cleared and its anchor defaulted to
                // left. The title and header layouts built below set isBreak to true instead.
                l.isBreak = false;
                l.dAnchor.defaultValue = Anchor.left;
                p["_tbtn" + tab.Replace(" ", "")] = tb;
            }

            // The content layout fills the root. Each tab builder hangs its tab roots under this
            // transform.
            var content = Kit.Layout(root.transform, "content", 0, 0, Anchor.fill);
            // The eight slots are filled by the tab builders at fixed indexes: 0 categories, 1 my
            // puzzles, 2 filter, 3 category content, 4 discover, 5 daily list, 6 daily content, 7
            // the categories' second header button. The Processor receives the array in this index
            // order.
            var more = new GSButton[8];
            Discover(content.transform, p, more);
            Daily(content.transform, p, more);
            Categories(content.transform, processor, p, more);
            MyPuzzles(content.transform, p, more);
            // This is stored only after all four builders have run, so every slot of the array is
            // already set.
            p["_btnMore"] = more;
            Pools(root.transform, p);
            Popups(processor, p);
            // The dictionary goes in flattened to alternating name and value items. That is the
            // same shape as the literal name, value pairs passed to Kit.Set elsewhere in this
            // file.
            Kit.Set(processor, Flatten(p));
        }

        /// <summary>
        /// Each entry adds two items, its key and then its value, so n entries give 2n items. For
        /// example, {"_footer": footer} becomes ["_footer", footer]. Pairs come out in the
        /// dictionary's enumeration order.
        /// </summary>
        static object[] Flatten(Dictionary<string, object> p)
        {
            var l = new List<object>();
            foreach (var kv in p) { l.Add(kv.Key); l.Add(kv.Value); }
            return l.ToArray();
        }

        /// <summary>
        /// A tab root is a zero-size, fill-anchored layout under the content. The caller gets its
        /// GameObject, not the layout.
        /// </summary>
        static GameObject TabRoot(Transform content, string name)
        {
            return Kit.Layout(content, name, 0, 0, Anchor.fill).gameObject;
        }

        /// A scroll filling a view controller's content, with its row pool (rows are plain holders).
        static GSScrollCtrl Scroll(ViewController vc, string name, MonoBehaviour handler = null)
        {
            // The row pool's build action is empty, so this code adds no components to pooled
            // rows.
            var rows = Kit.Pool(Kit.Content(vc), name + " rows", row => { });
            // Every scroll made here is 10.8 wide, 15 high, vertical, and placed in the view's
            // content. The handler is passed through when given; only the category content scroll
            // passes one.
            return Kit.Scroll(Kit.Content(vc), name, 10.8f, 15, GSScrollCtrl.enDirection.FloatY, rows, handler);
        }

        static GSButton More(ViewController vc)
        {
            // A 1 by 1 button in the view's header at x 4.8, which is near the right edge of the
            // 10.8 width (half width 5.4).
            return Kit.Button(Kit.Header(vc), "more", 1, 1, 4.8f, 0);
        }

        /// <summary>
        /// The Discover tab root holds three view controllers: the main list, the filter and the
        /// collection. Of these, only vcDiscover is given the "Discover" title.
        /// </summary>
        static void Discover(Transform content, Dictionary<string, object> p, GSButton[] more)
        {
            var rootDiscover = TabRoot(content, "rootDiscover");
            p["_rootDiscover"] = rootDiscover;

            var vcDiscover = Kit.View(rootDiscover.transform, "vcDiscover", "Discover");
            p["_vcDiscover"] = vcDiscover;
            more[4] = More(vcDiscover);
            p["_scrollMainDiscover"] = Scroll(vcDiscover, "scrollMainDiscover");
            // The main list stores Kit.Loading's result itself. The collection view below stores
            // the GameObject of its loading indicator instead.
            p["_loadingMainDiscover"] = Kit.Loading(Kit.Content(vcDiscover), "loadingMainDiscover");
            p["_failedMainDiscover"] = Kit.Retry(Kit.Content(vcDiscover), "failedMainDiscover", "No connection", "Retry");
            // The title is its own object in the view's content: a 1.6 high layout marked isBreak,
            // holding the title text and 0.3-wide spacers on the left and right.
            var title = Kit.Obj("titleMainDiscover", Kit.Content(vcDiscover)).AddComponent<ViewControllerTitle>();
            title.layout = Kit.Layout(title.gameObject, 0, 1.6f);
            title.layout.isBreak = true;
            title.title = Kit.Text(title.transform, "title", "Discover");
            Kit.Set(title, "_layoutLeftSpace1", Kit.Layout(title.transform, "left", 0.3f, 0, Anchor.left),
                "_layoutRightSpace1", Kit.Layout(title.transform, "right", 0.3f, 0, Anchor.right));
            p["_vcTitleMainDiscover"] = title;

            var vcFilter = Kit.View(rootDiscover.transform, "vcFilter");
            p["_vcFilter"] = vcFilter;
            more[2] = More(vcFilter);
            p["_scrollFilter"] = Scroll(vcFilter, "scrollFilter");

            var vcCollection = Kit.View(rootDiscover.transform, "vcCollection");
            p["_vcCollection"] = vcCollection;
            p["_scrollCollection"] = Scroll(vcCollection, "scrollCollection");
            p["_collectionHeader"] = CollectionHeader(Kit.Content(vcCollection), "collectionHeader");
            // Here the stored value is the loading indicator's GameObject, not the value
            // Kit.Loading returns.
            p["_loadingCollection"] = Kit.Loading(Kit.Content(vcCollection), "loadingCollection").gameObject;
            p["_failedCollection"] = Kit.Retry(Kit.Content(vcCollection), "failedCollection", "No connection", "Retry");
        }

        /// <summary>
        /// Shared by the Discover collection view and the category collection view. The header is a
        /// 10.8 by 5.5 layout with a featured picture of the same size. The empty title and the 2.4
        /// by 1 price button both sit at y -1.8; the price button is moved right to x 3.6.
        /// </summary>
        static CollectionHeader CollectionHeader(Transform parent, string name)
        {
            var go = Kit.Obj(name, parent);
            var h = go.AddComponent<CollectionHeader>();
            h.layout = Kit.Layout(go, 10.8f, 5.5f);
            h.layout.isBreak = true;
            Kit.Set(h, "_layoutLeftSpace", Kit.Layout(go.transform, "left", 0.3f, 0, Anchor.left),
                "_layoutRightSpace", Kit.Layout(go.transform, "right", 0.3f, 0, Anchor.right));
            h.thSprite = Kit.Picture(go.transform, "featured", 10.8f, 5.5f);
            h.tTitle = Kit.Text(go.transform, "title", "", 0, -1.8f);
            h.btnPrice = Kit.TextButtonWithBack(go.transform, "price", "", 2.4f, 1, 3.6f, -1.8f);
            return h;
        }

        /// <summary>
        /// Daily has two roots, an empty-state root and the main root, which carries an
        /// AndroidDailyHandler. The main root holds two views: the month list and one day's
        /// content.
        /// </summary>
        static void Daily(Transform content, Dictionary<string, object> p, GSButton[] more)
        {
            p["_rootDailyEmpty"] = TabRoot(content, "rootDailyEmpty");
            var rootDaily = TabRoot(content, "rootDaily");
            p["_rootDaily"] = rootDaily;
            rootDaily.AddComponent<AndroidDailyHandler>();

            var vcDailyList = Kit.View(rootDaily.transform, "vcDailyList", "Daily");
            p["_vcDailyList"] = vcDailyList;
            more[5] = More(vcDailyList);
            // The daily list's row pool uses Row, the same builder as the categories list and the
            // daily year headers in Pools.
            var rows = Kit.Pool(Kit.Content(vcDailyList), "scrollDaily rows", Row);
            p["_scrollDaily"] = Kit.Scroll(Kit.Content(vcDailyList), "scrollDaily", 10.8f, 15, GSScrollCtrl.enDirection.FloatY, rows);
            p["_loadingDaily"] = Kit.Loading(Kit.Content(vcDailyList), "loadingDaily");
            p["_failedDaily"] = Kit.Retry(Kit.Content(vcDailyList), "failedDaily", "No connection", "Retry");

            var vcDailyContent = Kit.View(rootDaily.transform, "vcDailyContent", "Daily");
            p["_vcDailyContent"] = vcDailyContent;
            more[6] = More(vcDailyContent);
            // The Months and Today text buttons sit in the content view's header at x -3.8 and
            // 2.4.
            p["_btnMonthUGUI"] = Kit.TextButton(Kit.Header(vcDailyContent), "months", "Months", 2.4f, 1.2f, -3.8f, 0);
            p["_tbtnDailyToday"] = Kit.TextButton(Kit.Header(vcDailyContent), "today", "Today", 2, 1.2f, 2.4f, 0);
            // The day header is a 5.2 high layout. It holds a 4 by 4 icon pushed left to x -2.6,
            // and a date text and a 3 by 1 play button at x 2.4, with the play button 0.6 below
            // center.
            var header = Kit.Obj("dailyContentHeader", Kit.Content(vcDailyContent)).AddComponent<DailyContentHeader>();
            header.layout = Kit.Layout(header.gameObject, 0, 5.2f);
            header.icon = Kit.Icon(header.transform, "today", 4, 4);
            header.icon.layout.isBreak = true;
            header.icon.transform.localPosition = new Vector3(-2.6f, 0, 0);
            header.tDate = Kit.Text(header.transform, "date", "", 2.4f, 1);
            header.btnPlay = Kit.Button(header.transform, "play", 3, 1, 2.4f, -0.6f);
            // The play label is made on the play button's own object, with no text.
            header.tPlay = Kit.Text(header.btnPlay.transform, "tPlay");
            header.gobjDone = Kit.Off("done", header.transform);
            p["_dailyContentHeader"] = header;
            p["_scrollDailyContent"] = Scroll(vcDailyContent, "scrollDailyContent");
            p["_loadingDailyContent"] = Kit.Loading(Kit.Content(vcDailyContent), "loadingDailyContent");
            p["_failedDailyContent"] = Kit.Retry(Kit.Content(vcDailyContent), "failedDailyContent", "No connection", "Retry");
            p["_dailyTomorrowText"] = Kit.Text(Kit.Content(vcDailyContent), "tomorrow", "Tomorrow");
        }

        /// A list row (categories, daily months): a button with its name, selection, icon, daily mark and counter.
        static void Row(GameObject go)
        {
            var b = go.AddComponent<GSButton>();
            // The touch box is 10.8 by 1.6, while the row's layout is 1.06 high, so a row's press
            // area is taller than its layout height.
            b.GetComponent<GSTouchPerformer>().boxSize = new Vector2(10.8f, 1.6f);
            var it = go.AddComponent<CategoryItem>();
            it.layout = Kit.Layout(go, 10.8f, 1.06f);
            it.layout.touchPerformer = b.GetComponent<GSTouchPerformer>();
            it.tName = Kit.Text(go.transform, "name", "", 0, 0);
            // The selection mesh spans the full 10.8 width at height 1. The 0.02 high mesh below
            // it serves as a thin separator line.
            it.cmSelected = Kit.ColorMesh(go.transform, "selected", 10.8f, 1);
            it.icon = Kit.Picture(go.transform, "icon", 1.2f, 1.2f).gameObject;
            // The 1.2 square icon sits at x -4.4, near the left edge, and the counter text at x 4.
            it.icon.transform.localPosition = new Vector3(-4.4f, 0, 0);
            it.lineDown = Kit.ColorMesh(go.transform, "line", 10.8f, 0.02f);
            it.gobjDailyMark = Kit.Off("mark", go.transform);
            it.tDailyCounter = Kit.Text(go.transform, "counter", "", 4, 0);
        }

        /// <summary>
        /// The categories view has two header buttons: the usual more button at x 4.8 (slot 0) and
        /// a second 1 by 1 button at x 3.6 (slot 7).
        /// </summary>
        static void Categories(Transform content, Processor processor, Dictionary<string, object> p, GSButton[] more)
        {
            p["_rootCategoriesEmpty"] = TabRoot(content, "rootCategoriesEmpty");
            var rootCategories = TabRoot(content, "rootCategories");
            p["_rootCategories"] = rootCategories;

            var vcCategories = Kit.View(rootCategories.transform, "vcCategories", "Categories");
            p["_vcCategories"] = vcCategories;
            more[0] = More(vcCategories);
            more[7] = Kit.Button(Kit.Header(vcCategories), "more2", 1, 1, 3.6f, 0);
            var rows = Kit.Pool(Kit.Content(vcCategories), "scrollCategories rows", Row);
            p["_scrollCategories"] = Kit.Scroll(Kit.Content(vcCategories), "scrollCategories", 10.8f, 15, GSScrollCtrl.enDirection.FloatY, rows);
            p["_loadingCategories"] = Kit.Loading(Kit.Content(vcCategories), "loadingCategories");
            p["_failedCategories"] = Kit.Retry(Kit.Content(vcCategories), "failedCategories", "No connection", "Retry");

            var vcCategoryContent = Kit.View(rootCategories.transform, "vcCategoryContent");
            p["_vcCategoryContent"] = vcCategoryContent;
            more[3] = More(vcCategoryContent);
            // Its rows' tiles are made as they scroll into view, by the scene's processor (set in the scene).
            p["_scrollCategoryContent"] = Scroll(vcCategoryContent, "scrollCategoryContent", processor);
            p["_loadingCategoryContent"] = Kit.Loading(Kit.Content(vcCategoryContent), "loadingCategoryContent");
            p["_failedCategoryContent"] = Kit.Retry(Kit.Content(vcCategoryContent), "failedCategoryContent", "No connection", "Retry");

            var vcCategoryCollection = Kit.View(rootCategories.transform, "vcCategoryCollection");
            p["_vcCategoryCollection"] = vcCategoryCollection;
            p["_scrollCategoryCollection"] = Scroll(vcCategoryCollection, "scrollCategoryCollection");
            p["_collectionCategoryHeader"] = CollectionHeader(Kit.Content(vcCategoryCollection), "collectionCategoryHeader");
            p["_loadingCategoryCollection"] = Kit.Loading(Kit.Content(vcCategoryCollection), "loadingCategoryCollection").gameObject;
            p["_failedCategoryCollection"] = Kit.Retry(Kit.Content(vcCategoryCollection), "failedCategoryCollection", "No connection", "Retry");
        }

        /// <summary>
        /// My Puzzles uses a single view. Its header holds three tabs, a group of right-side
        /// controls, and delete controls. Its body holds three lists, one per tab.
        /// </summary>
        static void MyPuzzles(Transform content, Dictionary<string, object> p, GSButton[] more)
        {
            var rootMyPuzzles = TabRoot(content, "rootMyPuzzles");
            p["_rootMyPuzzles"] = rootMyPuzzles;
            var vc = Kit.View(rootMyPuzzles.transform, "vcMyPuzzles");
            p["_vcMyPuzzles"] = vc;
            var header = Kit.Header(vc);
            // The tab control is dropped to y -1.4 in the header. It is stored both in the view's
            // _titleTabsCtrl field and in the dictionary.
            var tabs = Kit.Tabs(header, "tabs", "My Puzzles", "Collections", "In Progress");
            tabs.transform.localPosition = new Vector3(0, -1.4f, 0);
            vc._titleTabsCtrl = tabs;
            p["_myPuzzles_tabsCtrl"] = tabs;
            // The three tab buttons get object names after creation. Their order (0 my puzzles, 1
            // collections, 2 in progress) matches the three button keys below.
            tabs.buttons[0].name = "myPuzzles";
            tabs.buttons[1].name = "myCollections";
            tabs.buttons[2].name = "inProgress";
            p["_tbtnMyPuzzles_MyPuzzles"] = tabs.buttons[0];
            p["_tbtnMyPuzzles_Collections"] = tabs.buttons[1];
            p["_tbtnMyPuzzles_InProgress"] = tabs.buttons[2];

            var controls = Kit.Obj("controlsRight", header);
            p["_gobjControlsRight"] = controls;
            // In the right-side group, the edit button sits at x 3.6 and is stored as _btnDelete1,
            // the photo button at -4.8, and the more button at 4.8 (slot 1). The separate delete
            // group holds _btnDelete2 and a Cancel button.
            p["_btnDelete1"] = Kit.Button(controls.transform, "edit", 1, 1, 3.6f, 0);
            p["_btnPhoto"] = Kit.Button(controls.transform, "photo", 1, 1, -4.8f, 0);
            more[1] = Kit.Button(controls.transform, "more", 1, 1, 4.8f, 0);
            var deleteCtrls = Kit.Off("deleteCtrls", header);
            p["_gobjDeleteCtrls"] = deleteCtrls;
            p["_btnDelete2"] = Kit.Button(deleteCtrls.transform, "delete", 1.6f, 1, 4.4f, 0);
            p["_btnDeleteCancel"] = Kit.TextButton(deleteCtrls.transform, "cancel", "Cancel", 2, 1, -4, 0);
            p["_androidBackgroundDelete"] = Kit.Off("backgroundDelete", header);

            var body = Kit.Layout(Kit.Content(vc), "body", 0, 0, Anchor.fill);
            // The body fills the content, and extraTop -1.4 matches the 1.4 drop given to the tabs
            // above.
            body.extraTop = -1.4f;
            // For each name, the loop makes a row pool, a 14-high vertical scroll and an
            // empty-state control labelled "Discover". For example, "InProgress" gives the keys
            // "_scrollInProgress" and "_ctrlEmptyInProgress".
            foreach (var name in new[] { "MyPuzzles", "MyCollections", "InProgress" })
            {
                var rows = Kit.Pool(body.transform, "scroll" + name + " rows", row => { });
                p["_scroll" + name] = Kit.Scroll(body.transform, "scroll" + name, 10.8f, 14, GSScrollCtrl.enDirection.FloatY, rows);
                p["_ctrlEmpty" + name] = Kit.Retry(body.transform, "empty" + name, "Nothing here yet", "Discover");
            }
        }

        // ---- the pools of the lists' cells ----

        static void Pools(Transform parent, Dictionary<string, object> p)
        {
            // All cell pools live under one "pools" object on the root. The action passed to each
            // Kit.Pool takes a GameObject and adds that item's parts to it.
            var pools = Kit.Obj("pools", parent).transform;
            p["_poolPictures"] = Kit.Pool(pools, "picture", go => Kit.Icon(go, 2, 2));
            // A reload picture gets a GSButton and a 2 by 2 layout. The layout's touch performer
            // is read from the object after the button is added.
            p["_poolPicturesReload"] = Kit.Pool(pools, "pictureReload", go =>
            {
                var r = go.AddComponent<ReloadPicture>();
                r.button = go.AddComponent<GSButton>();
                r.layout = Kit.Layout(go, 2, 2);
                r.layout.touchPerformer = go.GetComponent<GSTouchPerformer>();
                Kit.Text(go.transform, "reload", "Reload");
            });
            // A featured item has a 9.4 by 5.5 icon and a 2 by 0.6 label background. The
            // background holds the title and two 0.4 icons. The item also has a category object
            // with its text, a dday text, and an empty collection-icon array.
            p["_poolFeaturedItems"] = Kit.Pool(pools, "featured", go =>
            {
                var icon = Kit.Icon(go, 9.4f, 5.5f);
                var f = go.AddComponent<FeaturedItem>();
                f.iconPicture = icon;
                var label = Kit.Sliced(go.transform, "labelBack", 2, 0.6f);
                var category = Kit.Obj("category", go.transform);
                Kit.Set(f, "_sBackground", label, "_tTitle", Kit.Text(label.transform, "label"),
                    "_sIconDaily", Kit.Sprite(label.transform, "daily", 0.4f, 0.4f),
                    "_sIconMystery", Kit.Sprite(label.transform, "mystery", 0.4f, 0.4f),
                    "_gobjCategory", category, "_categoryTitle", Kit.Text(category.transform, "category"),
                    "_tDDay", Kit.Text(go.transform, "dday"), "_lCollectionIcon", new GSLayoutV2[0]);
            });
            // A collection item is a 9.6 by 4.6 icon, with its text 2.6 below center and a
            // separate lock object.
            p["_poolCollectionsItems"] = Kit.Pool(pools, "collection", go =>
            {
                var icon = Kit.Icon(go, 9.6f, 4.6f);
                var c = go.AddComponent<CollectionItem>();
                c.iconPicture = icon;
                c.tText = Kit.Text(go.transform, "text", "", 0, -2.6f);
                Kit.Set(c, "_gobjLock", Kit.Off("collectionLock", go.transform));
            });
            // A featured section is 10.8 by 7.2 and holds a sideways row 6 high.
            p["_poolFeaturedSection"] = Kit.Pool(pools, "featuredSection", go =>
            {
                var s = go.AddComponent<FeaturedSection>();
                s.layout = Kit.Layout(go, 10.8f, 7.2f);
                s.scroll = SideRow(go.transform, 6);
            });
            // A pictures section has a layout height of 0. Its 1.2 high head holds 0.3 spacers, a
            // name area that fills the rest, and a 2 by 1.2 "see all" button at x 4.2. Below the
            // head come a 5 high sideways row and a separator whose layout is 0.3 high.
            p["_poolPicturesSection"] = Kit.Pool(pools, "picturesSection", go =>
            {
                var s = go.AddComponent<PicturesSection>();
                s.layout = Kit.Layout(go, 10.8f, 0);
                var head = Kit.Layout(go.transform, "head", 0, 1.2f);
                Kit.Set(s, "_layoutLeftSpace1", Kit.Layout(head.transform, "left", 0.3f, 0, Anchor.left),
                    "_layoutRightSpace1", Kit.Layout(head.transform, "right", 0.3f, 0, Anchor.right));
                var name = Kit.Layout(head.transform, "name", 0, 0, Anchor.fill);
                s.textName = Kit.Text(name.transform, "textName");
                s.btnMore = Kit.Button(head.transform, "see all", 2, 1.2f, 4.2f, 0);
                s.scroll = SideRow(go.transform, 5);
                s.line = Kit.ColorMesh(go.transform, "line", 10.8f, 0.02f);
                Kit.Layout(s.line.gameObject, 0, 0.3f);
            });
            // Daily year headers reuse the Row builder.
            p["_poolDailyGroupHeader"] = Kit.Pool(pools, "dailyYear", Row);
            p["_poolDailyEmpty"] = Kit.Pool(pools, "dailyEmpty", go =>
            {
                var e = go.AddComponent<DailyEmptyIcon>();
                e.layout = Kit.Layout(go, 2, 2);
                e.tDay = Kit.Text(go.transform, "day");
            });
        }

        /// A sideways row of a section inside the page's scroll: in front of the page, so a press is offered to it
        /// first, and moving only once the drag goes sideways, so an up-and-down drag still moves the page.
        static GSScrollCtrl SideRow(Transform parent, float height)
        {
            // The row is 10.8 wide, scrolls along x, and is built with the caller's height: 6 for
            // featured sections, 5 for picture sections.
            var s = Kit.Scroll(parent, "scroll", 10.8f, height, GSScrollCtrl.enDirection.FloatX);
            s.transform.localPosition = new Vector3(0, 0, -0.1f);
            s.moveOnlyAfterDirection = true;
            // The anchor default is set to top, and the height default is set to the same height,
            // so the layout keeps the row at the size it was built with.
            s.GetComponent<GSLayoutV2>().dAnchor.defaultValue = Anchor.top;
            s.GetComponent<GSLayoutV2>().dHeight.defaultValue = height;
            return s;
        }

        // ---- popups ----

        static void Popups(Processor processor, Dictionary<string, object> p)
        {
            // The settings and subscription popups are each built twice, under different root
            // names, for the tablet and phone keys. Each call creates a separate root and
            // component, so the two copies share nothing.
            GameSettingsPopup settings, settingsPhone;
            p["_layoutRootGameSettings"] = SettingsPopup("popupGameSettings", out settings);
            p["_popupGameSettings"] = settings;
            p["_layoutGameSettingsIPhone"] = SettingsPopup("popupGameSettingsPhone", out settingsPhone);
            p["_popupGameSettingsIphone"] = settingsPhone;
            GameSubscriptionPopup sub, subPhone;
            p["_layoutRootSubsctiption"] = SubscriptionPopup("subPopup", processor, out sub);
            p["_subPopup"] = sub;
            p["_layoutRootSubsctiptionIphone"] = SubscriptionPopup("subPopupPhone", processor, out subPhone);
            p["_subPopupIphone"] = subPhone;

            // The in-app popup is a PopupRoot with a "Purchasing..." text. Its InAppPopup
            // component is added to the root's own object.
            var inApp = PopupRoot("popupInApp");
            Kit.Text(inApp.transform, "text", "Purchasing...");
            p["_popupInApp"] = inApp.gameObject.AddComponent<InAppPopup>();
            p["_layoutRootInApp"] = inApp;

            var popover = PopupRoot("popupPopover");
            var pp = popover.gameObject.AddComponent<PopoverPopup>();
            // The popover's content box is 8 by 4 and centered. A fill layout anchored fillOver
            // sits beside it, and holds the close button.
            var box = Kit.Layout(popover.transform, "content", 8, 4, Anchor.center);
            pp.layoutContent = box;
            pp.layoutFill = Kit.Layout(popover.transform, "fill", 0, 0, Anchor.fillOver);
            pp.tTitle = Kit.Text(box.transform, "title");
            pp.gobjTriangleDown = Kit.Off("down", box.transform);
            pp.gobjTriangleUp = Kit.Off("up", box.transform);
            var btns = new TextButton[2];
            var lines = new GSLayoutV2[2];
            // Each pass adds a 7 by 1.2 button and then a 0.02 line, so the box's children
            // alternate button0, line0, button1, line1. The buttons are moved to z -0.1.
            for (int i = 0; i < 2; i++)
            {
                btns[i] = Kit.TextButton(box.transform, "button" + i, "", 7, 1.2f);
                btns[i].GetComponent<GSLayoutV2>().isBreak = false;
                btns[i].transform.localPosition = new Vector3(0, 0, -0.1f);
                lines[i] = Kit.Layout(box.transform, "line" + i, 0, 0.02f);
            }
            // The close button covers the full 10.8 by 19.6 area on the fill layout.
            Kit.Set(pp, "_btns", btns, "_layoutLines", lines, "_btnClose", Kit.Button(pp.layoutFill.transform, "close", 10.8f, 19.6f));
            p["_popupPopover"] = pp;
            p["_layoutRootPopover"] = popover;

            var preview = PopupRoot("popupPreview");
            var pv = preview.gameObject.AddComponent<PreviewPopup>();
            // The preview shows a 10 by 10 picture. Its 1.2 close button sits at (4.6, 8.6), the
            // top-right corner of the design area.
            pv.thSpritePicture = Kit.Picture(preview.transform, "picture", 10, 10);
            Kit.Set(pv, "_btnClose", Kit.Button(preview.transform, "close", 1.2f, 1.2f, 4.6f, 8.6f));
            p["_popupPreivew"] = pv;
            p["_layoutRootPreview"] = preview;

            // The uGUI popups are built last, under their own canvas.
            UiPopups(p);
        }

        /// A GS popup's root object: a layout the scene sizes to the screen, a root of its own.
        static GSLayoutV2 PopupRoot(string name)
        {
            // The root is created with a null parent, fill-anchored, and sized 10.8 by 19.6. It
            // also gets a GSPauseObject, and a full-size dim mesh colored black at half alpha.
            var l = Kit.Layout(null, name, 10.8f, 19.6f, Anchor.fill);
            l.gameObject.AddComponent<GSPauseObject>();
            Kit.ColorMesh(l.transform, "dim", 10.8f, 19.6f).color = new Color(0, 0, 0, 0.5f);
            return l;
        }

        /// <summary>
        /// This is internal, not private, so it can be called from elsewhere in the assembly. The
        /// popup component is returned through out, and the root layout as the return value.
        /// </summary>
        internal static GSLayoutV2 SettingsPopup(string name, out GameSettingsPopup popup)
        {
            var root = PopupRoot(name);
            root.gameObject.AddComponent<Animator>();
            var t = root.transform;
            popup = root.gameObject.AddComponent<GameSettingsPopup>();
            // Passing typeof(GSTouchPerformer) to Kit.Obj is expected to add that component. The
            // next line reads it with GetComponent, so without it that line would throw on null.
            var picture = Kit.Obj("picture", t, 0, 3.5f, typeof(GSTouchPerformer));
            picture.GetComponent<GSTouchPerformer>().boxSize = new Vector2(8, 8);
            // The sizer sits at y -2.4 with a 0.8 touch box. Its background and fill bars are 6 by
            // 0.1.
            var sizer = Kit.Add<Sizer>("sizer", t, 0, -2.4f);
            sizer.GetComponent<GSTouchPerformer>().boxSize = new Vector2(0.8f, 0.8f);
            Kit.Set(sizer, "_cmBackground", Kit.ColorMesh(t, "sizerBack", 6, 0.1f), "_cmSliced", Kit.ColorMesh(t, "sizerFill", 6, 0.1f), "_limitPositionPhone", 3f);
            // The rotation switcher sits at (3, -4). A GSButton is added to it, and the touch box
            // is set to 1.6 by 0.9, the same size as the switcher's back and fill sprites.
            var switcher = Kit.Add<SwitcherCtrl>("rotation", t, 3, -4);
            switcher.gameObject.AddComponent<GSButton>().GetComponent<GSTouchPerformer>().boxSize = new Vector2(1.6f, 0.9f);
            Kit.Set(switcher, "_trDot", Kit.Obj("dot", switcher.transform).transform,
                "_spriteBackground", Kit.Sprite(switcher.transform, "back", 1.6f, 0.9f), "_spriteFill", Kit.Sprite(switcher.transform, "fill", 1.6f, 0.9f));
            var grid = Kit.Add<ShapeGridCtrl>("grid", picture.transform);
            grid.gameObject.AddComponent<GSLayoutV2>();
            // The three source tabs are created and their object is then deactivated. The
            // own-photos, camera and Facebook roots are each made with Kit.Off.
            var tabs = Kit.Tabs(t, "tabs", "Photos", "Camera", "Facebook");
            tabs.gameObject.SetActive(false);
            var own = Kit.Off("ownPhotos", t);
            var camera = Kit.Off("camera", t);
            var facebook = Kit.Off("facebook", t);
            var ownRows = Kit.Pool(own.transform, "ownPhotos rows", row => { });
            var fbRows = Kit.Pool(facebook.transform, "facebook rows", row => { });
            // All of the popup's fields are set in one call, mostly as underscore-prefixed names,
            // with thSpriteIcon and thSpritePicture named without the underscore. Of the three 8
            // by 8 pictures, only the "picture" one is wrapped by Layout. The Start text sits at y
            // -6.6, the same height as the start button.
            Kit.Set(popup,
                "_btnCancel", Kit.Button(t, "cancel", 1.2f, 1.2f, -4.6f, 8.6f),
                "_btnStart", Kit.Button(t, "start", 6, 1.4f, 0, -6.6f),
                "thSpriteIcon", Kit.Picture(picture.transform, "icon", 8, 8),
                "thSpritePicture", Layout(Kit.Picture(picture.transform, "picture", 8, 8)),
                "_thSpriteCropped", Kit.Picture(picture.transform, "cropped", 8, 8),
                "_sizerSizeCtrl", sizer, "_switcherRotationCtrl", switcher, "_gridCtrl", grid,
                "_loadingSprite", Kit.Loading(picture.transform, "loading").gameObject,
                "_tPlayButton", Kit.Text(t, "play", "Start", 0, -6.6f).gameObject,
                "_tSize", Kit.Text(t, "size", "", 0, -1.6f),
                "_tabsCtrl", tabs, "_tbtnOwnPhotos", tabs.buttons[0], "_tbtnCamera", tabs.buttons[1], "_tbtnFacebook", tabs.buttons[2],
                "_poolQuadPictures", Kit.Pool(own.transform, "quad", go => Kit.Icon(go, 2.4f, 2.4f)),
                "_rootOwnPhotos", own, "_loadingOwnPhotos", Kit.Loading(own.transform, "loading").gameObject,
                "_scrollOwnPhotos", Kit.Scroll(own.transform, "scroll", 10.8f, 8, GSScrollCtrl.enDirection.FloatY, ownRows),
                "_rootCamera", camera, "_btnTakeCamera", Kit.Button(camera.transform, "take", 3, 1.2f),
                "_gobjNoAccessPhotos", Kit.Off("noAccess", own.transform),
                "_tbtnOpenSettingsPhotos", Kit.TextButton(own.transform, "openSettings", "Settings", 3, 1),
                "_gobjNoAccessCamera", Kit.Off("noAccess", camera.transform),
                "_tbtnOpenSettingsCamera", Kit.TextButton(camera.transform, "openSettings", "Settings", 3, 1),
                "_rootFacebook", facebook,
                "_scrollFacebook", Kit.Scroll(facebook.transform, "scroll", 10.8f, 8, GSScrollCtrl.enDirection.FloatY, fbRows),
                "_fbBtnLogin", Kit.Button(facebook.transform, "login", 3, 1.2f),
                "_fbLoading", Kit.Loading(facebook.transform, "loading").gameObject,
                "_poolLoadings", Kit.Pool(facebook.transform, "loadings", go => go.AddComponent<LoadingCtrl>()),
                "_iphoneXButtonSpace", Kit.Layout(t, "buttonSpace", 0, 0, Anchor.bottom),
                "_iphoneXtopSpace", Kit.Layout(t, "topSpace", 0, 0),
                "_rootPicture", picture.GetComponent<GSTouchPerformer>());
            // The caller stores this root layout under its own key, separately from the popup
            // component.
            return root;
        }

        /// <summary>
        /// Uses the same frame as SettingsPopup: a dimmed root, an Animator, and an 8 by 8 touch
        /// picture area at y 3.5. The rewarded button, its play text and the reward text all sit at
        /// y -4.6, and the subscribe button at -6.6. The same processor is given to both processor
        /// fields.
        /// </summary>
        static GSLayoutV2 SubscriptionPopup(string name, Processor processor, out GameSubscriptionPopup popup)
        {
            var root = PopupRoot(name);
            root.gameObject.AddComponent<Animator>();
            var t = root.transform;
            popup = root.gameObject.AddComponent<GameSubscriptionPopup>();
            var picture = Kit.Obj("picture", t, 0, 3.5f, typeof(GSTouchPerformer));
            picture.GetComponent<GSTouchPerformer>().boxSize = new Vector2(8, 8);
            Kit.Set(popup,
                "_btnCancel", Kit.Button(t, "cancel", 1.2f, 1.2f, -4.6f, 8.6f),
                "_btnRewarded", Kit.Button(t, "rewarded", 6, 1.4f, 0, -4.6f),
                "_btnSubscribe", Kit.Button(t, "subscribe", 6, 1.4f, 0, -6.6f),
                "thSpriteIcon", Kit.Picture(picture.transform, "icon", 8, 8),
                "thSpritePicture", Layout(Kit.Picture(picture.transform, "picture", 8, 8)),
                "_thSpriteCropped", Kit.Picture(picture.transform, "cropped", 8, 8),
                "_loadingSprite", Kit.Loading(picture.transform, "loading").gameObject,
                "_tPlayButton", Kit.Text(t, "play", "", 0, -4.6f).gameObject,
                "_iphoneXButtonSpace", Kit.Layout(t, "buttonSpace", 0, 0, Anchor.bottom),
                "_iphoneXtopSpace", Kit.Layout(t, "topSpace", 0, 0),
                "_stuff", Kit.Layout(t, "stuff", 0, 0, Anchor.fill),
                "_rewardText", Kit.Text(t, "reward", "", 0, -4.6f),
                "_mainProcessor", processor, "_mainProcessorIphone", processor,
                "_rootPicture", picture.GetComponent<GSTouchPerformer>());
            return root;
        }

        /// <summary>
        /// Gives the picture an 8 by 8 layout marked isBreak and returns the same sprite, so the
        /// call can be used inline inside a Kit.Set argument list.
        /// </summary>
        static TALNOZOCore.UPJThreadedSprite Layout(TALNOZOCore.UPJThreadedSprite s)
        {
            Kit.Layout(s.gameObject, 8, 8).isBreak = true;
            return s;
        }

        // ---- uGUI popups under the phone popover canvas ----

        static void UiPopups(Dictionary<string, object> p)
        {
            // All five uGUI popups are created under this one canvas. Sizes in this section are in
            // the canvas's units, with 1080 by 1920 used for the more popup's full-screen back
            // button.
            var canvas = Kit.Canvas("popover_canvas_android_phone").transform;

            DailyPopupUgui daily;
            // The daily popup's body gets a 900 by 1400 ScrollRect view. The months object inside
            // it carries a VerticalLayoutGroup and is set as the ScrollRect's content.
            var dailyList = Kit.AnimPopup(canvas, "dailyList", out RectTransform dailyBody);
            daily = dailyList.gameObject.AddComponent<DailyPopupUgui>();
            var view = Kit.Rect(dailyBody, "view", 900, 1400);
            view.gameObject.AddComponent<ScrollRect>();
            var months = Kit.Rect(view, "months", 900, 1400);
            var group = months.gameObject.AddComponent<VerticalLayoutGroup>();
            view.GetComponent<ScrollRect>().content = months;
            // The Back listener is bound to daily.OnBackPressed, so the DailyPopupUgui component
            // must be added before this line.
            Kit.UButton(dailyBody, "back", "Back", 300, 120, -300, 820).onClick.AddListener(daily.OnBackPressed);
            // The year and month prefabs are built here and handed to the daily popup together
            // with the months container.
            Kit.Set(daily, "_contentParent", months, "_yearPrefab", YearPrefab(), "_monthPrefab", MonthPrefab());
            p["_dailyList"] = dailyList;

            var deleteAnim = Kit.AnimPopup(canvas, "deletePopup", out DeletePuzzlesPopupUGUI delete);
            Kit.Set(delete, "_description", Kit.UText(delete.transform, "description", "", 800, 200, 0, 200),
                "_delete", Kit.UButton(delete.transform, "delete", "", 600, 140, 0, -100).GetComponentInChildren<Text>(true));
            // Transform.Find looks up a child by name. If no child named "delete" exists, Find
            // returns null and the GetComponent call throws.
            delete.transform.Find("delete").GetComponent<Button>().onClick.AddListener(delete.OnDeletePressed);
            Kit.UButton(delete.transform, "cancel", "Cancel", 600, 140, 0, -300).onClick.AddListener(delete.OnBackPressed);
            p["_animDeletePuzzle"] = deleteAnim;

            // The button named "preview" feeds its label to _startNew, and the one named
            // "startNew" feeds its label to _continue. The click handlers are found by object
            // name: preview goes to OnPreview, and startNew to OnStartNew.
            var previewAnim = Kit.AnimPopup(canvas, "mysteryPopup", out SolvedPopupUGUI solved);
            Kit.Set(solved, "_desctiption", Kit.UText(solved.transform, "description", "", 800, 200, 0, 200),
                "_startNew", Kit.UButton(solved.transform, "preview", "-", 600, 140, 0, -100).GetComponentInChildren<Text>(true),
                "_continue", Kit.UButton(solved.transform, "startNew", "-", 600, 140, 0, -300).GetComponentInChildren<Text>(true));
            solved.transform.Find("preview").GetComponent<Button>().onClick.AddListener(solved.OnPreview);
            solved.transform.Find("startNew").GetComponent<Button>().onClick.AddListener(solved.OnStartNew);
            Kit.UButton(solved.transform, "close", "Close", 600, 140, 0, -500).onClick.AddListener(solved.OnBackButtonPressed);
            p["_animPreview"] = previewAnim;

            // Here, the "continue" button's label goes to _continue and its click to OnContinue.
            // The "startNew" button's label goes to _startNew and its click to OnStartContinue.
            var startAnim = Kit.AnimPopup(canvas, "inProgressPopup", out StartPuzzlePopupUGUI start);
            Kit.Set(start, "_desctiption", Kit.UText(start.transform, "description", "", 800, 200, 0, 200),
                "_continue", Kit.UButton(start.transform, "continue", "-", 600, 140, 0, -100).GetComponentInChildren<Text>(true),
                "_startNew", Kit.UButton(start.transform, "startNew", "-", 600, 140, 0, -300).GetComponentInChildren<Text>(true));
            start.transform.Find("continue").GetComponent<Button>().onClick.AddListener(start.OnContinue);
            start.transform.Find("startNew").GetComponent<Button>().onClick.AddListener(start.OnStartContinue);
            Kit.UButton(start.transform, "close", "Close", 600, 140, 0, -500).onClick.AddListener(start.OnBackButtonPressed);
            p["_animStart"] = startAnim;

            // The settings body's VerticalLayoutGroup is added but left disabled. The four 800 by
            // 140 controls get no explicit position. This popup is not stored in the dictionary;
            // it is reached only through the more popup's _settingsPopup fields.
            var settingsAnim = Kit.AnimPopup(canvas, "settingsPopup", out RectTransform settingsBody);
            var settings = settingsAnim.gameObject.AddComponent<AndroidSettingsPopup>();
            var vertical = settingsBody.gameObject.AddComponent<VerticalLayoutGroup>();
            vertical.enabled = false;
            Kit.Set(settings, "_soundToggle", Kit.UToggle(settingsBody, "sound", "Sound", 800, 140),
                "_removeAdsButton", Kit.UButton(settingsBody, "removeAds", "Remove ads", 800, 140),
                "_restoreButton", Kit.UButton(settingsBody, "restore", "Restore purchases", 800, 140),
                "_backButton", Kit.UButton(settingsBody, "back", "Back", 800, 140));

            var moreAnim = Kit.AnimPopup(canvas, "morePopup", out RectTransform moreBody);
            var more = moreAnim.gameObject.AddComponent<AndroidMorePopup>();
            // The 600 by 800 pivot sits at (200, 400) in the more popup's body, and holds its menu
            // items and the new-messages badge.
            var pivot = Kit.Rect(moreBody, "pivot", 600, 800, 200, 400);
            var texts = new List<Text>();
            // Each call adds a 600 by 120 button to the pivot at height y, attaches a
            // UguiTextLocalize with the given key, and appends its Text to the captured list.
            // Arguments are evaluated left to right, so _texts ends in the order settings, help,
            // terms, policy, newMessages.
            Button item(string n, string key, float y)
            {
                var b = Kit.UButton(pivot, n, "", 600, 120, 0, y);
                var t = b.GetComponentInChildren<Text>(true);
                Kit.Set(t.gameObject.AddComponent<UguiTextLocalize>(), "_key", key);
                texts.Add(t);
                return b;
            }
            // The 80 by 80 new-messages badge sits at (250, -200), beside the newMessages item
            // placed at y -300.
            var newMessages = Kit.Rect(pivot, "newMessages", 80, 80, 250, -200);
            // The items step down by 150, from 300 to -300. The back button is the body's full
            // 1080 by 1920.
            Kit.Set(more, "_settingsButton", item("settings", "more_settings", 300),
                "_helpButton", item("help", "more_help", 150), "_termsButton", item("terms", "more_terms", 0),
                "_policyButton", item("policy", "more_policy", -150),
                "_backButton", Kit.UButton(moreBody, "back", "", 1080, 1920),
                "newMessagesButton", item("newMessages", "more_messages", -300),
                "newMessagesTransform", newMessages, "newMessagesText", Kit.UText(newMessages, "count", "", 80, 80),
                "_settingsPopup", settingsAnim, "_settingsPopupTransform", settingsBody,
                "_texts", texts, "_holder", moreBody.gameObject, "_pivot", pivot);
            // The full-screen back button was created after the pivot. Moving it to first sibling
            // makes uGUI draw it first and raycast it last, so presses on the menu items reach
            // them, and presses elsewhere reach back.
            moreBody.Find("back").SetAsFirstSibling();
            p["_androidMorePopup"] = moreAnim;
        }

        static GameObject MonthPrefab()
        {
            // A month row is 900 by 144 with an Image and a Button. Inside it, the name text is
            // 600 wide at x -100, the counter is 200 wide at x 300, and the 60 by 60 tick image
            // sits at x 380.
            return Kit.Prefab("month", go =>
            {
                var rt = go.AddComponent<RectTransform>();
                rt.sizeDelta = new Vector2(900, 144);
                go.AddComponent<Image>();
                go.AddComponent<Button>();
                var item = go.AddComponent<DailyListItemUgui>();
                var tick = Kit.Rect(rt, "tick", 60, 60, 380, 0).gameObject.AddComponent<Image>();
                Kit.Set(item, "_mounthName", Kit.UText(rt, "name", "", 600, 144, -100, 0),
                    "_counter", Kit.UText(rt, "counter", "", 200, 144, 300, 0), "_tick", tick);
            });
        }

        static GameObject YearPrefab()
        {
            // A year header is 900 by 80, with a same-size "date" child that holds a
            // TextMeshProUGUI.
            return Kit.Prefab("year", go =>
            {
                go.AddComponent<RectTransform>().sizeDelta = new Vector2(900, 80);
                Kit.Rect(go.transform, "date", 900, 80).gameObject.AddComponent<TMPro.TextMeshProUGUI>();
            });
        }
    }
}
