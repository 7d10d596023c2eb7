// The play screen, 3_GameScene, built in code (phone portrait): the components the scene holds and the
// serialized fields GameScreen.Processor uses, with blank placeholder art; and the pieces as `screen` shows them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using GameScreen;
using Processor = GameScreen.Processor;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// W and H are the play area in world units; at the 100 pixels a unit that Kit.Camera sets
        /// up, 10.8 by 19.2 units is 1080 by 1920 pixels, the same as the canvas reference size
        /// used for the background below.
        /// </summary>
        const float W = 10.8f, H = 19.2f;

        /// <summary>
        /// Builds the whole play scene in one pass: resource builders, camera anchors, the root
        /// with the Processor, deck layouts, toolbars, the work place, pools, completion screens,
        /// popups and the uGUI overlay. Every object is created before the final Kit.Set, which
        /// writes them all into the Processor's fields by name; Kit.Set throws
        /// MissingFieldException if any name is not found.
        /// </summary>
        public static void GameScene()
        {
            // This relies on the GameSize values from _3x3 to _20x20 being contiguous, because the
            // loop steps with ++.
            for (var s = GameUtils.GameSize._3x3; s <= GameUtils.GameSize._20x20; s++)
            {
                // The copy is needed because a C# for-loop variable is shared across iterations.
                // Without it, every lambda would see the value s has after the loop ends, one past
                // _20x20.
                var size = s;
                // Only a builder is stored here; Collection runs later, when the engine asks for
                // the resource under that name.
                Engine.ResourceBuilders[CollectionName(size)] = () => Collection(size);
            }

            var cam = Kit.Camera(z: -100);
            // Both anchors follow this camera. Only the bottom-right anchor changes its
            // AnchorPoint, so the top-left one keeps the component default. Their transforms go to
            // the Processor as _trTopLeft and _trBottomRight.
            var tl = Kit.Add<tk2dCameraAnchor>("topLeft", cam.transform);
            var br = Kit.Add<tk2dCameraAnchor>("bottomRight", cam.transform);
            tl.AnchorCamera = br.AnchorCamera = cam;
            br.AnchorPoint = tk2dBaseSprite.Anchor.LowerRight;

            // The GSPauseObject on the root is later passed to the Processor as _pauseObject.
            var root = Kit.Obj("GameScreen", null, typeof(GSPauseObject));
            var p = root.AddComponent<Processor>();
            // The Processor becomes the touch manager's default button handler.
            Kit.TouchManager(p);
            var layoutRoot = Kit.Layout(root.transform, "layoutRoot", W, H, GSLayoutV2.enAnchor.fill);

            var designs = new GameScreenABDesign[4];
            for (int i = 0; i < 4; i++) designs[i] = Design(layoutRoot.transform, i);
            // Only the fourth design (index 3) gets the workbord and initPlace children; the other
            // three have neither.
            var phone = designs[3].transform;
            var workbord = Kit.Layout(phone, "workbord", 0, 0, GSLayoutV2.enAnchor.fill);
            var initPlace = Kit.Layout(phone, "initPlace", 7.6f, 15.2f);
            // isBreak lets this 7.6 x 15.2 place lay itself out independently inside the filling
            // design.
            initPlace.isBreak = true;

            var controls = new RootControl[6];
            for (int i = 0; i < 6; i++) controls[i] = Controls(root.transform, i);

            var workPlace = Kit.Obj("workPlace", root.transform);
            var elements = Kit.Obj("rootElements", workPlace.transform).transform;
            var board = Kit.Add<GSTouchPerformer>("board", workPlace.transform);
            board.boxSize = new Vector2(W, H);
            // The selection performer starts with a zero touch box and _isActive false, so it
            // takes no touches until something changes those values.
            var selection = Kit.Add<GSTouchPerformer>("selection", workPlace.transform);
            selection.boxSize = Vector2.zero;
            Kit.Set(selection, "_isActive", false);
            var rect = Kit.Add<SelectionRectangle>("selectionRectangle", elements);
            rect.gameObject.SetActive(false);
            var cmBoard = Kit.ColorMesh(elements, "board frame", 1, 1);
            // The frame sits at z -20 and the preview at z -26, which places the preview nearer
            // the camera, whose z is -100.
            cmBoard.transform.localPosition = new Vector3(0, 0, -20f);
            var preview = Kit.Picture(elements, "preview");
            preview.transform.localPosition = new Vector3(0, 0, -26f);
            var buffer = Kit.Picture(elements, "buffer game");
            buffer.gameObject.SetActive(false);

            // The empty fill gives the deck items a bare prefab with no components.
            var items = Kit.Pool(root.transform, "deck items", go => { });
            // The deck scrolls along X and covers the full width with a height of 2.5. The
            // Processor is passed as the scroll handler.
            var deck = Kit.Scroll(root.transform, "deck", W, 2.5f, GSScrollCtrl.enDirection.FloatX, items, p);
            deck.transform.localPosition = new Vector3(0, 0, -1f);
            // Each pooled piece gets a PuzzleElement whose accentRenderer is a child holding a
            // MeshFilter and a MeshRenderer.
            var pieces = Kit.Pool(root.transform, "pieces", go =>
            {
                var pe = go.AddComponent<PuzzleElement>();
                pe.accentRenderer = Kit.Obj("accent", go.transform, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            });

            var completed = new CompletedLayout[6];
            // There are six completion screens, matching the six toolbars. Each has an 8 x 8 place
            // and a tap text, and each starts hidden.
            for (int i = 0; i < 6; i++)
            {
                var c = completed[i] = Kit.Add<CompletedLayout>("completed " + i, root.transform);
                c.completedPlace = Kit.Layout(c.transform, "completedPlace", 8, 8);
                c.tapToContinueText = Kit.Text(c.transform, "tapToContinue");
                c.gameObject.SetActive(false);
            }
            var anchorControls = Kit.Obj("anchorControls", root.transform);
            var tapAny = Kit.Button(root.transform, "tapAny", W, H);
            tapAny.gameObject.SetActive(false);

            var results = new GSLayoutV2[4];
            var settings = new GSLayoutV2[4];
            // Index i pairs settings popup i with result popup i, because Result receives the
            // GameSettingsPopup created in the same pass.
            for (int i = 0; i < 4; i++)
            {
                GameSettingsPopup gs;
                settings[i] = MainMenu.SettingsPopup("gameSettings " + i, out gs);
                settings[i].gameObject.SetActive(false);
                results[i] = Result(i, gs);
            }
            var loading = Kit.Add<EmptyPopup>("popupLoading");
            loading.gameObject.AddComponent<GSPauseObject>();
            var popover = Kit.Add<PopoverPopup>("popupPopover");
            popover.gameObject.AddComponent<GSPauseObject>();
            // The popover starts with empty button and line arrays and only a close button.
            Kit.Set(popover, "_btns", new TextButton[0], "_layoutLines", new GSLayoutV2[0], "_btnClose", Kit.Button(popover.transform, "close"));

            var canvas = Kit.Canvas("overlay_canvas");
            // The background is 1080 x 1920 pixels (W*100 by H*100). Because raycastTarget is
            // false, it never blocks clicks on the popups above it.
            var background = Kit.Rect(canvas.transform, "game background", W * 100, H * 100).gameObject.AddComponent<Image>();
            background.raycastTarget = false;
            var ugui = canvas.gameObject.AddComponent<UGUIManager>();
            // The same list serves both the Android phone and the Android pad. Its order matches
            // the _popupNames list below: index 0 is background_popup and index 1 is clear_popup.
            var popups = new List<GameObject> { BackgroundPopup(canvas.transform, p), ClearPopup(canvas.transform, p) };
            // Every other platform's popup list is set to an empty list rather than left unset.
            foreach (var f in new[] { "_landscapePopupsIPad", "_landscapePopupsIPadABE", "_landscapePopupsIPadABL", "_portraitPopupsIPad",
                "_landscapePopupsArIPad", "_landscapePopupsArIPadABE", "_landscapePopupsArIPadABL", "_portraitPopupsArIPad", "_iphonePopups" })
                Kit.Set(ugui, f, new List<GameObject>());
            Kit.Set(ugui, "_androidPhonePopups", popups, "_androidPadPopups", popups,
                "_popupNames", new List<string> { "background_popup", "clear_popup" });

            // The arguments are name/value pairs. Kit.Set copies an array into a new one of the
            // field's element type when the given array's type does not match the field.
            Kit.Set(p, "_platformDeckLayouts", designs, "_gameSettingsLayouts", settings, "_gameResultLayouts", results,
                "_rootControls", controls, "_gameCompletedLayouts", completed,
                "_androidHorizontalCompletePlace", Kit.Obj("completeH", root.transform).transform,
                "_androidVerticalCompletePlace", Kit.Obj("completeV", root.transform).transform,
                "_uguiManager", ugui, "_popupPopover", popover, "_popupLoading", loading, "_selectionRectangle", rect,
                "_layoutWorkbord", workbord, "_layoutRoot", layoutRoot, "_layoutPopover", Kit.Layout(root.transform, "layoutPopover", W, H),
                "_layoutInitPlace", initPlace, "_tpScrollDeck", deck.GetComponent<GSTouchPerformer>(), "_touchPerformerSelection", selection,
                "_mainTouchPerformer", board, "_pauseObject", root.GetComponent<GSPauseObject>(), "_scrollDeck", deck, "_poolElements", pieces,
                "_cmBoard", cmBoard, "_btnCompletedTapAny", tapAny, "_spritePreview", preview, "_spriteBufferGame", buffer,
                "_workPlace", workPlace.transform, "_trTopLeft", tl.transform, "_trBottomRight", br.transform,
                "_trAnchorControls", anchorControls.transform, "_rootElements", elements, "_gameBackgroundSprite", background,
                "_shaderElements", Shader.Find("Puzzles/Mask"), "_shaderAccent", Shader.Find("Puzzles/Accent"));
        }

        static string CollectionName(GameUtils.GameSize size)
        {
            // For example, a size whose underlying value is 4 gives n = 5 and the name
            // "classic_5x5".
            int n = (int)size + 1;
            return "classic_" + n + "x" + n;
        }

        /// The piece masks of one grid size: sprite "_k" (zero-padded, k = y * n + x + 1) is the size of
        /// piece (x, y)'s rectangle; all share one blank mask texture.
        static GameObject Collection(GameUtils.GameSize size)
        {
            int n = 0, digits = 0;
            // Passing n for both ref parameters leaves n holding whichever value was written last,
            // so the grid is treated as square. digits is the zero-padding width used for sprite
            // names.
            GameUtils.gameSizeValues(size, ref n, ref n, ref digits);
            var mask = new Material(Shader.Find("Unlit/Transparent"));
            // All n*n sprite definitions share this one 2048 x 2048 blank texture through a single
            // material.
            mask.mainTexture = new Texture2D(2048, 2048) { name = CollectionName(size) + " mask" };
            var data = Engine.NewPrefab(CollectionName(size)).AddComponent<tk2dSpriteCollectionData>();
            data.spriteDefinitions = new tk2dSpriteDefinition[n * n];
            for (int y = 0; y < n; y++)
            {
                for (int x = 0; x < n; x++)
                {
                    int l, r, t, b, w, h;
                    // Only l, r, t and b are used. The sprite size is (r - l, b - t).
                    MaskCollectionCorrection.getSpriteCorrectInfo(size, x, y, out l, out r, out t, out b, out w, out h);
                    // For example, with n = 5 and digits = 2, piece (1, 2) gives k = 2*5 + 1 + 1 =
                    // 12 and the name "_12", and piece (0, 0) gives "_01".
                    string name = "_" + (y * n + x + 1).ToString(new string('0', digits), CultureInfo.InvariantCulture);
                    data.spriteDefinitions[y * n + x] = new tk2dSpriteDefinition(name, new Vector2(r - l, b - t), mask);
                }
            }
            return data.gameObject;
        }

        /// A deck layout: banner slot and deck at the bottom, toolbar space at the top, work place over all.
        static GameScreenABDesign Design(Transform parent, int index)
        {
            var d = Kit.Add<GameScreenABDesign>("deckLayout " + index, parent);
            // The design itself fills layoutRoot; its children are then anchored inside it.
            Kit.Layout(d.gameObject, 0, 0, GSLayoutV2.enAnchor.fill);
            d.layoutBanner = Kit.Layout(d.transform, "layoutBanner", W, 1.5f, GSLayoutV2.enAnchor.bottom);
            d.layoutBanner.dHeight.extendedValues = new float[0];
            d.layoutDeck = Kit.Layout(d.transform, "layoutDeck", W, 3.4f, GSLayoutV2.enAnchor.bottom);
            d.layoutDeck.gameObject.AddComponent<GSPauseObject>();
            // A 0.9-high row sits at the top of the deck. Its buttons are moved to z -30, which
            // places them nearer the camera than the board frame at -20.
            var row = Kit.Layout(d.layoutDeck.transform, "deckControls", W, 0.9f, GSLayoutV2.enAnchor.top);
            var buttons = Kit.Obj("buttons", row.transform, 0, 0).transform;
            buttons.localPosition = new Vector3(0, 0, -30f);
            // The three text buttons are 2.2 wide at x = -3.9, -1.3 and 1.3, which is 2.6 apart.
            // The hide button sits at 4.2.
            d.edgesButton = Kit.TextButton(buttons, "btnEdges", "", 2.2f, 0.8f, -3.9f, 0);
            d.moveInButton = Kit.TextButton(buttons, "btnMoveIn", "", 2.2f, 0.8f, -1.3f, 0);
            d.moveOutButton = Kit.TextButton(buttons, "btnMoveOut", "", 2.2f, 0.8f, 1.3f, 0);
            d.btnHideCtrls = Kit.Button(buttons, "btnHideCtrls", 1.6f, 0.8f, 4.2f, 0);
            d.lScrollPlace = Kit.Layout(d.layoutDeck.transform, "lScrollPlace", 0, 0, GSLayoutV2.enAnchor.fill);
            // The toolbar place is not kept in any variable; it only takes up 1.6 units at the
            // top.
            Kit.Layout(d.transform, "toolbarPlace", W, 1.6f, GSLayoutV2.enAnchor.top);
            d.lWorkPlace = Kit.Layout(d.transform, "lWorkPlace", 0, 0, GSLayoutV2.enAnchor.fillOver);
            // The whole deck, including its buttons and scroll place, is what the design hides.
            Kit.Set(d, "_gobToHide", new[] { d.layoutDeck.gameObject });
            return d;
        }

        /// A toolbar: exit, lock, clear, preview, background and hint (with its counter badge) across the top.
        static RootControl Controls(Transform parent, int index)
        {
            var c = Kit.Add<RootControl>("rootControl " + index, parent, 0, H / 2 - 0.8f);
            // Add has already placed the toolbar at y = 9.6 - 0.8 = 8.8; this line sets the same
            // position again and adds z -30.
            c.transform.localPosition = new Vector3(0, H / 2 - 0.8f, -30f);
            float x = -4.5f;
            // The lambda captures x and advances it by 1.8 after each button, so buttons must be
            // made in order. The result is exit at -4.5, lock at -2.7, clear at -0.9, preview at
            // 0.9, background at 2.7 and hint at 4.5.
            Func<string, TextButton> button = name => { var b = Kit.TextButton(c.transform, name, "", 1.6f, 1.4f, x, 0); x += 1.8f; return b; };
            c.exitButton = button("btnExit");
            c.lockButton = button("btnLock");
            c.lockButtonSpriteContainer = Kit.Button(c.lockButton.transform, "lockIcon", 0.8f, 0.8f);
            // The lock icon is a GSButton, but its own touch box is reduced to zero.
            c.lockButtonSpriteContainer.GetComponent<GSTouchPerformer>().boxSize = Vector2.zero;
            c.clearButton = button("btnClear");
            c.previewButton = button("btnPreview");
            c.backgroundButton = button("btnBackground");
            c.hintButton = button("btnHint");
            c.hintBackground = Kit.Sliced(c.hintButton.transform, "hintBadge", 0.54f, 0.54f);
            // The badge sits 0.5 up and 0.5 right of the hint button's centre, pulled 0.1 toward
            // the camera.
            c.hintBackground.transform.localPosition = new Vector3(0.5f, 0.5f, -0.1f);
            c.hintCounter = Kit.Text(c.hintBackground.transform, "hintCounter");
            var off = Kit.Layout(c.transform, "rotationOff", W, 1, GSLayoutV2.enAnchor.top);
            off.gameObject.SetActive(false);
            c.rotationOff = off.transform;
            return c;
        }

        /// The result popup: the board anchor, the next pictures as icons and the menu button, each animated in.
        static GSLayoutV2 Result(int index, GameSettingsPopup settings)
        {
            // The result layout has no parent, so it is a root object of the scene.
            var l = Kit.Layout(null, "gameResult " + index, W, H);
            l.gameObject.AddComponent<GSPauseObject>();
            var r = l.gameObject.AddComponent<GameResultPopup>();
            r.lBoardAnchor = Kit.Layout(l.transform, "boardAnchor", 5, 5);
            r.lBoardAnchor.isBreak = true;
            var icons = new IconPicture[3];
            var buttons = new GameResultPopup.AnimationItem[6];
            var holder = Kit.Obj("icons", l.transform).transform;
            for (int i = 0; i < 3; i++)
            {
                icons[i] = Kit.Icon(holder, "nextPicture " + i, 2.8f, 2.8f);
                // The three icons sit at x = -3.3, 0 and 3.3, at y -4.5.
                icons[i].transform.localPosition = new Vector3(-3.3f + 3.3f * i, -4.5f, -1f);
            }
            var menu = Kit.Button(l.transform, "btnMenu", 3, 1, 0, -7.5f);
            // Button already placed the menu at (0, -7.5); this line sets that position again with
            // z -1.
            menu.transform.localPosition = new Vector3(0, -7.5f, -1f);
            for (int i = 0; i < 6; i++)
                buttons[i] = new GameResultPopup.AnimationItem { target = (i < 3 ? icons[i].transform : i == 3 ? menu.transform : Kit.Obj("slot " + i, l.transform).transform) };
            r.animation1 = new GameResultPopup.AnimationItem { target = Kit.Obj("title", l.transform).transform };
            r.animationsButtons = buttons;
            Kit.Set(r, "_icons", icons, "_btnMenu", menu, "_popupGameSettings", settings);
            return l;
        }

        static GameObject BackgroundPopup(Transform canvas, Processor p)
        {
            UiPopupChooseBackground popup;
            // The popup component sits on the hidden body child that AnimPopup creates, not on the
            // animated holder.
            Kit.AnimPopup(canvas, "background_popup", out popup);
            var buttons = new List<Button>();
            for (int i = 0; i < 6; i++)
            {
                // The six 160-pixel buttons are spaced 180 pixels apart: x = -450, -270, -90, 90,
                // 270 and 450, all at y -700.
                var b = Kit.UButton(popup.transform, "background " + i, "", 160, 160, -450 + 180 * i, -700);
                // SetAsFirstSibling places the 170-pixel highlight before the button's label
                // child, so the label is drawn over it.
                Kit.Rect(b.transform, "selected", 170, 170).SetAsFirstSibling();
                buttons.Add(b);
            }
            var done = Kit.UButton(popup.transform, "done", "", 400, 120, 0, -880);
            done.onClick.AddListener(popup.OnCloseButtonPressed);
            Kit.Set(popup, "_processor", p, "_label", Kit.UText(popup.transform, "label", "", 900, 80, 0, -560),
                "_labelBack", Kit.UText(done.transform, "Text", "", 400, 120), "_buttonsLayout", popup.transform, "_pointer", popup.transform,
                "_doneButton", done.gameObject, "_layoutButtons", buttons);
            return popup.gameObject;
        }

        static GameObject ClearPopup(Transform canvas, Processor p)
        {
            UiPopupClearPuzzles popup;
            Kit.AnimPopup(canvas, "clear_popup", out popup);
            // "Yes" at x -220 calls OnButtonPressed, and "No" at x 220 closes the popup.
            Kit.UButton(popup.transform, "clear yes", "", 400, 120, -220, 0).onClick.AddListener(popup.OnButtonPressed);
            Kit.UButton(popup.transform, "clear no", "", 400, 120, 220, 0).onClick.AddListener(popup.OnCloseButtonPressed);
            Kit.Set(popup, "_processor", p);
            return popup.gameObject;
        }

        // ---- what `screen` shows of the play screen ----

        static string n(float v, string format = "0.##") { return v.ToString(format, CultureInfo.InvariantCulture); }

        /// Each piece: where it is (deck slot, or board place and screen point), its group, rotation, and
        /// the screen point of its right place.
        public static string DescribePieces()
        {
            // If there is no Processor, no _elements array or no main camera, the result is an
            // empty string. Kit.Get throws if the Processor lacks the field.
            var p = UnityEngine.Object.FindObjectOfType<Processor>();
            var all = p == null ? null : Kit.Get<PuzzleElement[,]>(p, "_elements");
            var cam = Camera.main;
            if (all == null || cam == null) return "";
            var board = Kit.Get<Transform>(p, "_rootElements");
            var sb = new StringBuilder();
            // y is the outer loop, so pieces are listed row by row. For example, (0,0), (1,0) and
            // so on come before (0,1).
            for (int y = 0; y < all.GetLength(1); y++)
            {
                for (int x = 0; x < all.GetLength(0); x++)
                {
                    var pe = all[x, y];
                    sb.Append("piece ").Append(x).Append(',').Append(y).Append(": ");
                    // A negative group_id means the piece is in the deck, and the slot printed is
                    // its negation; for example, -3 prints "deck 3".
                    if (pe.group_id < 0) sb.Append("deck ").Append(-pe.group_id);
                    else sb.Append("board ").Append(n(pe.positioned.x)).Append(' ').Append(n(pe.positioned.y));
                    Vector3 s = cam.WorldToScreenPoint(pe.transform.position);
                    // A screen point is printed, rounded to whole pixels, only when the object is
                    // active and its point falls inside the screen rectangle; otherwise the piece
                    // is listed as out of view.
                    if (pe.gameObject.activeInHierarchy && s.x >= 0 && s.x <= Screen.width && s.y >= 0 && s.y <= Screen.height)
                        sb.Append(" at ").Append(n(s.x, "0")).Append(' ').Append(n(s.y, "0"));
                    else sb.Append(" (out of view)");
                    // Group membership is printed only for a positive group id with more than one
                    // member.
                    if (pe.group_id > 0 && pe.inGroupedCount > 1) sb.Append(", group ").Append(pe.group_id).Append(" of ").Append(pe.inGroupedCount);
                    sb.Append(", ").Append(pe.rotation.ToString().ToLowerInvariant());
                    if (pe.isBordered) sb.Append(", fixed");
                    if (!pe.isVisible) sb.Append(", faded");
                    // maskOffset is read as a local point of _rootElements, converted to world
                    // space and then to a screen point.
                    Vector3 h = cam.WorldToScreenPoint(board.TransformPoint(pe.maskOffset));
                    sb.Append("; right place at ").Append(n(h.x, "0")).Append(' ').Append(n(h.y, "0")).AppendLine();
                }
            }
            return sb.ToString();
        }
    }
}
