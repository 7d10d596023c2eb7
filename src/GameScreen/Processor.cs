/*
 * Runs the jigsaw play screen: it builds a grid of pieces from a sprite collection, deals them
 * into the scroll deck or restores a save fed back through a static plugin callback, and routes
 * touches to piece drags, to pan and zoom, or to rectangle selection. Every drop ends in
 * DraggingPuzzleGroupTransformed, which joins grid neighbours, snaps edge pieces, keeps groups on
 * the board and detects completion. group_id encodes each piece's place: negative is a deck slot,
 * 0 a loose board piece, positive a joined group. _elements, _orderElements, _scrollElements and
 * _joinedGroups must stay in step with it, and SaveElementsState writes the grid after each
 * change.
 */
using GSAction;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using CalroRex.Utils;
using Action = GSAction.Action;
using Delegate = GSAction.Delegate;
using Transform = UnityEngine.Transform;

namespace GameScreen
{
    /// <summary>
    /// Drives the play screen. It owns the piece grid, the deck (scroll tray), joined groups,
    /// hints, preview and edge filtering, saving, and the solved-state transition. It is also the
    /// handler for touches, pinch, popups, scroll and banner placement.
    /// </summary>
    public class Processor : MonoBehaviour, GSButton.IHandler, GSTouchPerformer.IHandler, PuzzleElement.IMessager, TouchPincher.IHandler, GSPopupManager.IHandler, GSSceneLoader.IHandler, AdsManagerOld.IHandler, GSScrollCtrl.IHandler
    {
        /// <summary>
        /// Indexed by PlatformType. Start rewrites the banner heights of every entry, but
        /// popupBeforeReTransform only ever activates the AndroidPhone or AndroidPad entry and
        /// deactivates the rest. The array therefore needs at least four entries, and
        /// CheckIphonePlacements also reads entry 1 on iPhone X.
        /// </summary>
        [SerializeField] private GameScreenABDesign[] _platformDeckLayouts;

        /// <summary>
        /// Each entry's GameObject must carry a GameSettingsPopup. Start collects them in inspector
        /// order and hides them, then keeps entry 3 on phones and entry 2 on tablets as the live
        /// settings popup.
        /// </summary>
        [SerializeField] private GSLayoutV2[] _gameSettingsLayouts;
        /// <summary>
        /// Each entry must carry a GameResultPopup. Start hands every popup _layoutRoot and hides
        /// it, and the live one is entry 3 on phones and entry 2 on tablets. PopupAfterReTransform
        /// resizes all of them to the full screen span, not only the live one.
        /// </summary>
        [SerializeField] private GSLayoutV2[] _gameResultLayouts;
        /// <summary>
        /// Toolbars. popupBeforeReTransform uses fixed indices: 0 to 2 are always hidden, tablets
        /// show 3 or 4, phones show only 5. At least six entries are needed. Update moves a child
        /// of entry 2 on iPhone X, and CheckIphonePlacements adds a spacer under entry 3.
        /// </summary>
        [SerializeField] private RootControl[] _rootControls;
        /// <summary>
        /// Indexed by LayoutType. Entries 3 and 4 give the solved-board place on tablets, and entry
        /// 5 the place used by the phone completion animation. SetBackground recolours the tap text
        /// in every entry.
        /// </summary>
        [SerializeField] private CompletedLayout[] _gameCompletedLayouts;

        /// <summary>
        /// Its world position is copied into _androidHorizontalVector3 at the end of Start, and
        /// only that copy is used afterwards as the landscape tablet result position.
        /// </summary>
        [SerializeField] private Transform _androidHorizontalCompletePlace;
        /// <summary>
        /// Copied into _androidVerticalVector3 at the end of Start. It is used for every tablet
        /// orientation other than landscape.
        /// </summary>
        [SerializeField] private Transform _androidVerticalCompletePlace;

        /// <summary>
        /// Serialized, but Start overwrites it, so any inspector value is replaced before it is
        /// read.
        /// </summary>
        [SerializeField] private Vector3 _androidHorizontalVector3;
        [SerializeField] private Vector3 _androidVerticalVector3;

        /// <summary>
        /// Source of UGUI popup state. Banner visibility, phone button gating and the hint button
        /// all ask it whether any popup is open, and it shows and hides the clear and background
        /// popups by name.
        /// </summary>
        [SerializeField] private UGUIManager _uguiManager;
        [SerializeField] private PopoverPopup _popupPopover;
        [SerializeField] private EmptyPopup _popupLoading;
        /// <summary>
        /// Rectangle drawn over the board while selecting. OnSelectionRegionUpdated redraws its
        /// mesh, ReorderElements gives it a depth between selected and unselected pieces, and it is
        /// hidden when selection ends or the puzzle is solved.
        /// </summary>
        [SerializeField] private SelectionRectangle _selectionRectangle;
        /// <summary>
        /// Visible board area. GetBoardLocation turns it into a world-space Rect that bounds both
        /// the pinch zoom limits and the accent overlay positions.
        /// </summary>
        [SerializeField] private GSLayoutV2 _layoutWorkbord;
        [SerializeField] private GSLayoutV2 _layoutRoot;
        [SerializeField] private GSLayoutV2 _layoutPopover;
        /// <summary>
        /// Target area for fitting the board. CenterZoom fits the board into it, and the layout
        /// passes store and restore the board's offset from its world position.
        /// </summary>
        [SerializeField] private GSLayoutV2 _layoutInitPlace;
        /// <summary>
        /// Touch region of the deck. Its boxSize drives every deck scale, and PuzzleElementMoved
        /// and scrollCtrlScrolling use its isInTouchRegion to decide whether a finger is over the
        /// deck.
        /// </summary>
        [SerializeField] private GSTouchPerformer _tpScrollDeck;
        /// <summary>
        /// Receives touches that start a rectangle selection. touchBegan accepts them only while no
        /// selection is in progress.
        /// </summary>
        [SerializeField] private GSTouchPerformer _touchPerformerSelection;

        /// <summary>
        /// Board-level touch performer. Touches that hit no piece go through it to the pincher or
        /// to a selection move. It is switched off on completion so the solved board can no longer
        /// be touched.
        /// </summary>
        [SerializeField] private GSTouchPerformer _mainTouchPerformer;
        [SerializeField] private GSPauseObject _pauseObject;
        [SerializeField] private GSScrollCtrl _scrollDeck;
        /// <summary>
        /// Supplies the piece GameObjects. CreateElements takes one per grid cell and then calls
        /// destroyUnused, so the pool is trimmed to exactly the grid size.
        /// </summary>
        [SerializeField] private GSInstantiatePool _poolElements;
        [SerializeField] private GSColorMesh _colorMeshSceneLoader;
        /// <summary>
        /// Board backdrop. CreateElements sizes it to the union of all piece bounds, and Update
        /// keeps the result popup's board anchor on its position scaled by the current zoom.
        /// </summary>
        [SerializeField] private GSColorMesh _cmBoard;
        [SerializeField] private GSButton _btnDebug1;
        [SerializeField] private GSButton _btnCompletedTapAny;
        /// <summary>
        /// Holds the picture shown by the preview button. On a normal game its texture is also the
        /// _PictureTex of every piece material. CreateElements re-centres it and leaves it inactive
        /// until the preview is shown.
        /// </summary>
        [SerializeField] private TALNOZOCore.UPJThreadedSprite _spritePreview;
        /// <summary>
        /// Holds the real picture in the mystery case, where _spritePreview holds only an icon.
        /// Piece materials then read their picture from here, and on completion the preview is
        /// reloaded from its address.
        /// </summary>
        [SerializeField] private TALNOZOCore.UPJThreadedSprite _spriteBufferGame;

        /// <summary>
        /// Re-parented under the current layout's lWorkPlace on every layout pass.
        /// </summary>
        [SerializeField] private Transform _workPlace;

        /// <summary>
        /// Together with _trBottomRight, its local position defines the full-screen width and
        /// height that PopupAfterReTransform gives the root, popover, result and settings layouts.
        /// </summary>
        [SerializeField] private Transform _trTopLeft;
        [SerializeField] private Transform _trBottomRight;
        /// <summary>
        /// Parent of the controls. The completion animation slides it up by 1.5 and then
        /// deactivates it.
        /// </summary>
        [SerializeField] private Transform _trAnchorControls;
        /// <summary>
        /// Parent of every board piece and the transform the pincher moves. Its localScale is the
        /// board zoom, so local offsets are divided by it wherever finger motion is turned into
        /// piece motion.
        /// </summary>
        [SerializeField] private Transform _rootElements;

        [SerializeField] private Transform _iphoneXAbSpaceFooter;
        [SerializeField] private Transform _iphoneXAbSpace;

        /// <summary>
        /// Background image behind the board. SetBackground swaps its sprite or hides it.
        /// </summary>
        [SerializeField] private UnityEngine.UI.Image _gameBackgroundSprite;
        [SerializeField] private Stack<Sprite> _backSprites = new Stack<Sprite>();

        /// <summary>
        /// The board spans -25..25 on both axes in _rootElements local space. Scattered pieces are
        /// kept inside 70% of that area, and LimitDraggingPuzzleGroupOnBoard keeps every piece's
        /// centre at least half its size inside ±25.
        /// </summary>
        private readonly Vector2 BOARD_HALF_SIZE = new Vector2(25f, 25f);
        /// <summary>
        /// With _maxBoardPosition, the union of all piece bounds from CreateElements, in
        /// _rootElements space. It sizes _cmBoard and the preview, gives CenterZoom and the
        /// completion scale the board's smaller side, and marks the area the clear action pushes
        /// pieces out of.
        /// </summary>
        private Vector2 _minBoardPosition = Vector2.zero;
        private Vector2 _maxBoardPosition = Vector2.zero;
        /// <summary>
        /// Shader for the shared per-mask piece materials. CreateElements sets their _PictureTex
        /// and _MaskTex.
        /// </summary>
        [SerializeField] private Shader _shaderElements;
        /// <summary>
        /// Shader for the accent overlay materials. SetAccentWhiteBlackValue drives their
        /// _whiteBlack and _opacity.
        /// </summary>
        [SerializeField] private Shader _shaderAccent;
        
        [SerializeField] private Font _regular48;
        [SerializeField] private Font _regular44;
        
        /// <summary>
        /// Save slot for this game. Start either takes it from GameUtils.activeSaveId or creates it
        /// with talnozoSaveCreate, and every later save, hint, commit and delete call passes it. It
        /// is -1 only until Start assigns it.
        /// </summary>
        private int _saveid = -1;
        /// <summary>
        /// Banners found in the scene. Update calls RecalculateBannersTouchSize each frame to
        /// initialise or resize their active entries. When ads are removed, the list is refilled
        /// only after CoDestroyBanners has waited a frame.
        /// </summary>
        private List<GSBanner> _banners = new List<GSBanner>();
        /// <summary>
        /// Every live group of joined pieces, each holding its own groupId. Single loose pieces are
        /// not listed. IsPuzzleCompleted relies on all pieces ending up in exactly one entry.
        /// </summary>
        private readonly List<ElementsGroup> _joinedGroups = new List<ElementsGroup>();
        /// <summary>
        /// A reusable one-slot group for dragging a single loose piece, so no list is allocated per
        /// drag. Slot 0 is reset to null once a drag is resolved in DraggingPuzzleGroupTransformed.
        /// </summary>
        private readonly ElementsGroup _bufferDragingGroupOne = new ElementsGroup() { null };
        /// <summary>
        /// Pan and zoom controller for _rootElements. The lock button switches both its modes
        /// together, and its limits come back through pincherLimit.
        /// </summary>
        private readonly TouchPincher _pincher = new TouchPincher();
        /// <summary>
        /// Current step of the rectangle selection. touchBegan, touchMoved and touchEnded all
        /// branch on it before falling back to the pincher.
        /// </summary>
        private SelectionRegionTouchModes _selectionRegionTouchMode = SelectionRegionTouchModes.None;
        private List<GameSettingsPopup> _gameSettingsPopups = new List<GameSettingsPopup>();
        private List<GameResultPopup> _gameResultPopups = new List<GameResultPopup>();
        /// <summary>
        /// The live result popup. Start picks it from _gameResultPopups by device, and the solved
        /// picture id and share name are written into it.
        /// </summary>
        private GameResultPopup _popupGameResult;
        private GameSettingsPopup _popupGameSettings;
        /// <summary>
        /// Chosen in popupBeforeReTransform on every layout pass. Deck placement, the edges and
        /// move buttons, and the banner anchor test in PuzzleElementMoved all read it, so that pass
        /// must run before any piece enters the deck.
        /// </summary>
        private GameScreenABDesign _currentPlatformLayout;
        /// <summary>
        /// The visible toolbar chosen by popupBeforeReTransform. buttonClick compares the pressed
        /// button only against this control's buttons, so presses on hidden toolbars are not
        /// matched.
        /// </summary>
        private RootControl _currentRootControl;

        /// <summary>
        /// Next unused positive group id. It starts at 1 so 0 stays free for loose pieces.
        /// LoadSavedProgress raises it above every loaded id, and each fresh group takes the value
        /// and increments it.
        /// </summary>
        private int _groupId = 1;
        /// <summary>
        /// Cached rewarded-ad readiness. It is polled every second by CoCheckForBadgesAd and every
        /// frame in Update while hints are zero, and read by UpdateHintsBadge.
        /// </summary>
        private bool _rewardedReady;
        /// <summary>
        /// One accent material per distinct mask texture, shared by all pieces with that mask.
        /// SetAccentWhiteBlackValue animates every entry, so all overlays pulse together.
        /// </summary>
        private readonly Dictionary<Texture2D, Material> _accentMaterials = new Dictionary<Texture2D, Material>();
        /// <summary>
        /// False while an accent cycle is showing its overlays. touchBegan and elementBegan cancel
        /// the accent only when it is true, and the accent's end delegate sets it back.
        /// </summary>
        private bool _accentCanCancel = true;
        /// <summary>
        /// Pieces whose overlays are shown in the current accent cycle. AccentPositionElements
        /// fills and positions it, and the accent end delegate hides and clears it.
        /// </summary>
        private readonly List<PuzzleElement> _accentElements = new List<PuzzleElement>();
        /// <summary>
        /// Deck contents in slot order. Sorting by descending group_id keeps index k at slot k + 1,
        /// for example group -3 at index 2, and many deck routines rely on that match.
        /// </summary>
        private List<PuzzleElement> _scrollElements = new List<PuzzleElement>();

        /// <summary>
        /// Depth values start at ELEMENTS_Z_UP. ReorderElements subtracts the negative step, so
        /// each later piece in display order gets z 0.01 higher (-24.99, -24.98, ...). A dragged
        /// group is placed at or below -25 instead, which sits on the other side of every resting
        /// piece.
        /// </summary>
        private const float ELEMENTS_Z_UP = -25f;
        /// <summary>
        /// Negative, so subtracting it raises z by 0.01 per step.
        /// </summary>
        private const float ELEMENTS_Z_STEP = -0.01f;

        /// <summary>
        /// Join distance. It holds the plain distance until the end of the size table in
        /// CreateElements squares it, and it is compared with squared distances after that.
        /// </summary>
        private float _connectSize;
        /// <summary>
        /// Grid width and height from GameUtils.gameSizeValues. _elements, the neighbour checks and
        /// IsBorderContainsElement use them as bounds.
        /// </summary>
        private int _xGrid;
        private int _yGrid;
        /// <summary>
        /// Hint balance, shared across puzzles through the hints_count setting. It is 0 when the
        /// badge shows "Ad" or "0".
        /// </summary>
        private int _hintsCount;
        /// <summary>
        /// Hints spent on this puzzle. The save stores it and analytics events report it.
        /// </summary>
        private int _hintsUsed;
        /// <summary>
        /// True while the edge filter is on and only edge pieces (plus grouped ones) are shown.
        /// buttonClick toggles it, and DraggingPuzzleGroupTransformed clears it when no loose
        /// non-edge piece is left.
        /// </summary>
        private bool _isBorders;
        /// <summary>
        /// Total play time including earlier sessions, restored by LoadSavedProgress.
        /// _timerStartedAt holds the value at load, so the time_5s and time_1s event fields measure
        /// only this visit.
        /// </summary>
        private float _timer;
        private float _timerStartedAt;
        /// <summary>
        /// Set once when the puzzle is first found solved. Banners, toolbar activation, hint saving
        /// and layout restore all branch on it.
        /// </summary>
        private bool _wasCompleted;
        private bool _isResultShown;
        /// <summary>
        /// True once the result animation in CoTapAny has finished. PopupAfterReTransform then pins
        /// the tablet board to the stored result position.
        /// </summary>
        private bool _isBoardInResultPlace;
        /// <summary>
        /// Set when completion starts, so layout passes during and after the completion animation
        /// apply the solved-board scale.
        /// </summary>
        private bool _isBoardInCompletedPlace;
        /// <summary>
        /// True when this visit resumed an existing save. It is only reported as the "continue"
        /// field in events.
        /// </summary>
        private bool _isSave;
        /// <summary>
        /// Mystery game: the preview shows a separate icon and the real picture sits in
        /// _spriteBufferGame until solved.
        /// </summary>
        private bool _isMystery;
        /// <summary>
        /// Non-zero marks a daily picture, which makes completion log puzzle_solved a second time
        /// under a daily name.
        /// </summary>
        private int _dday;
        private int _currentThemeNumber;
        /// <summary>
        /// Pieces moving under the current drag, or null. It is either an entry of _joinedGroups or
        /// _bufferDragingGroupOne, and DraggingPuzzleGroupTransformed always sets it back to null.
        /// </summary>
        private ElementsGroup _draggingGroup;
        /// <summary>
        /// Indexed [x, y] by grid cell, so _elements[xGrid, yGrid] finds a piece's neighbour
        /// directly.
        /// </summary>
        private PuzzleElement[,] _elements;
        /// <summary>
        /// The same pieces in depth order. ReorderElements re-sorts it with __CompareDisplayOrder
        /// and writes z values down the sorted order.
        /// </summary>
        private PuzzleElement[] _orderElements;

        private Coroutine _routineRegionSelection;
        /// <summary>
        /// Selection corners in _rootElements local space. They are in drag order and
        /// IsElementInSelection normalises them.
        /// </summary>
        private Vector2 _selectionFrom;
        private Vector2 _selectionTo;
        private bool _needSelectionTip;
        private bool _isModeTipGroupSelection;
        /// <summary>
        /// True while the preview picture replaces the pieces. Drops, hints and the edges button
        /// check it.
        /// </summary>
        private bool _isPreview;
        /// <summary>
        /// Fade actions built in Start. OnClickBtnPreview reinitialises one and cancels the other,
        /// and Update advances both every frame.
        /// </summary>
        private Action _actionPreviewHide;
        private Action _actionPreviewShow;
        private Action _actionDeckHide;
        private Action _actionDeckShow;
        /// <summary>
        /// Preview and edge-filter use counts. Every save commit passes them, so they persist with
        /// the save.
        /// </summary>
        private int _previewCounter;
        private int _borderCounter;
        /// <summary>
        /// Popup manager created in Awake and destroyed in OnDestroy. Start makes this screen its
        /// root.
        /// </summary>
        private GSPopupManager _popupManager;
        private Action _actionAccent;
        private string _event_category = string.Empty;
        private tk2dSpriteCollectionData _collectionData;
        /// <summary>
        /// Deck piece pressed in elementBegan. scrollCtrlScrolling pulls it out when the finger
        /// leaves the deck and then clears it, so one press extracts at most one piece.
        /// </summary>
        private PuzzleElement _scrollElement;
        /// <summary>
        /// Deck scroll offset saved before each layout pass and re-applied after, so re-sizing
        /// items does not change the visible part of the deck.
        /// </summary>
        private float _scrollDeckOffset;
        /// <summary>
        /// Whether ads were removed, recorded only on the Create layout pass. AdsBannerPosition
        /// refuses a banner when it is set.
        /// </summary>
        private bool _adsIsNone;
        /// <summary>
        /// Picture id from talnozoPictureInfo, used in analytics and to request the next-pictures
        /// list.
        /// </summary>
        private int _spicture_id;
        private bool _animateLockButton;
        private Action _animationLockButton;
        private Action _animationLockButtonZoom;
        /// <summary>
        /// Duration of the deck-controls slide. It is also reused as the tap time limit and the
        /// rotation notice and result slide lengths, and SetAccentWhiteBlackValue multiplies by it.
        /// </summary>
        private const float ANIMATION_DECK_CTRLS_TIME = 0.3f;
        /// <summary>
        /// Progress of the deck-controls slide from 0 (hidden) to ANIMATION_DECK_CTRLS_TIME
        /// (shown). It starts fully shown.
        /// </summary>
        private float _animationDeckCtrls = ANIMATION_DECK_CTRLS_TIME;
        /// <summary>
        /// 0 is idle, positive shows, negative hides, and 3 snaps to shown. Update returns it to 0
        /// when the end is reached.
        /// </summary>
        private int _animationDeckCtrlsDirection;
        /// <summary>
        /// Last requested direction, kept after the animation ends. The hide-controls button reads
        /// it to toggle, so negative means the panel was last hidden.
        /// </summary>
        private int _animationDeckCtrlsNextDirection;
        /// <summary>
        /// Asynchronous next-pictures request. Update polls it until loaded, and until then Update
        /// returns early.
        /// </summary>
        private readonly GameUtils.LoadObject _loNextPictures = new GameUtils.LoadObject();
        private Action _actionRotationOff;
        /// <summary>
        /// Remote banner layout key. Start sets it to "ban_out", which matches no named branch in
        /// AdsBannerPosition and so falls to the plain bottom banner.
        /// </summary>
        private string _abBanner = string.Empty;
        /// <summary>
        /// Offset from the init place to the pinched board, stored before a layout pass and
        /// subtracted afterwards, so the board keeps its place relative to the layout.
        /// </summary>
        private Vector3 _workplaceOffset = Vector3.zero;
        private const float XK1 = 1f;
        /// <summary>
        /// Per-visit counters reported as counter_gs in the matching events. They are not saved.
        /// </summary>
        private int _evLockCounter;
        private int _evClearCounter;
        private int _evClearConfirmCounter;
        private int _evPreviewCounter;
        private int _evEdgesCounter;
        private int _evMoveInCounter;
        private int _evMoveOutCounter;
        private int _evHintCounter;
        /// <summary>
        /// Square deck layout flag. Start sets it to false, and every branch that lays deck pieces
        /// out three per column checks it.
        /// </summary>
        private bool _isBannerSquare;
        /// <summary>
        /// Makes the phone-only forced-hide in the deck animation run only on its first frame.
        /// </summary>
        private bool _isIphoneDeckInited;
        /// <summary>
        /// Lets the ads-removed banner hide in Update run once.
        /// </summary>
        private bool isBannerUpdated;

        /// <summary>
        /// Neighbour offsets indexed together: k = 0..3 gives (-1,0), (0,1), (1,0), (0,-1), i.e.
        /// left, up, right, down in grid coordinates.
        /// </summary>
        private static readonly int[] _dxlist = { -1, 0, 1, 0 };
        /// <summary>
        /// Paired with _dxlist: entry k gives the grid step for neighbour k.
        /// </summary>
        private static readonly int[] _dylist = { 0, 1, 0, -1 };

        /// <summary>
        /// Static so the static ad and native callbacks can reach the live screen. It is cleared in
        /// OnDestroy, so late callbacks become no-ops.
        /// </summary>
        private static Processor activeGameScreen;
        /// <summary>
        /// Set from GameUtils.isIphone in Start. Layout choice, popup indices, deck spacers and the
        /// solved-board placement branch on it.
        /// </summary>
        private bool _isPhone = false;

        /// <summary>
        /// Set from GameUtils.isIphoneX in Start. It selects the iPhone X board offsets and spacers
        /// and the per-frame fix-up in Update.
        /// </summary>
        private bool _isPhoneX = false;
        /// <summary>
        /// Footer spacer made by CheckIphonePlacements on iPhone X and hidden on completion.
        /// </summary>
        private Transform _bottomSpace;

        /// <summary>
        /// Target of the static save-enumeration callback. It is only non-null while
        /// talnozoSaveLoad runs inside LoadSavedProgress.
        /// </summary>
        private static Processor __ProcessorEnumerateSaveElements;

        /// <summary>
        /// Found in Awake on non-phones. Update switches its reference resolution with the
        /// orientation.
        /// </summary>
        private UnityEngine.UI.CanvasScaler _canvasScaler;
        private tk2dCamera _tk2dcamera;
        /// <summary>
        /// Helper component added in Start. CoTapAny uses it for the rate dialog.
        /// </summary>
        private IEasyUtils _utils;

        /// <summary>
        /// Position forced each frame on iPhone X for the parent of root control 2's rotation
        /// notice.
        /// </summary>
        private readonly Vector3 iXposition = new Vector3(0f, -3f, 0f);
        /// <summary>
        /// Board centre positions for CenterZoom, one pair per device and orientation: the "Banner"
        /// value is used while ads show and the "NoBanner" value once ads are removed.
        /// </summary>
        private readonly Vector2 _ipadLandscapeBanner = new Vector2(0.4f, 1.8f);
        private readonly Vector2 _ipadLandscapeNoBanner = new Vector2(0.37f, 0.8552911f);
        private readonly Vector2 _ipadPortBanner = new Vector2(0f, 1.17f);
        private readonly Vector2 _ipadPortNoBanner = new Vector2(0f, 0.35f);
        private readonly Vector2 _iphoneVertNoBanner = new Vector2(0f, 0.14f);
        private readonly Vector2 _iphonexVertNoBanner = new Vector2(0f, 0.3f);
        private readonly Vector2 _iphoneVertBanner = new Vector2(0f, 1.1f);
        private readonly Vector2 _iphonexVertBanner = new Vector2(0f, 1.1f);
        /// <summary>
        /// Canvas reference resolutions used on non-phone devices. Update switches between them
        /// whenever the orientation flips.
        /// </summary>
        private readonly Vector2 _verticalCanvasPadResolution = new Vector2(1080f, 1536f);
        private readonly Vector2 _horizontalCanvasPadResolution = new Vector2(1536f, 1536f);
        /// <summary>
        /// Buffer the native save callback fills during LoadSavedProgress. It is cleared before the
        /// load and once the load has been applied.
        /// </summary>
        private readonly List<Save> _frameSaves = new List<Save>();

        /// <summary>
        /// Runs before Start. It creates the popup manager, publishes this instance for static
        /// callbacks and subscribes to reward events, which OnDestroy undoes.
        /// </summary>
        void Awake()
        {
            GameUtils.initializeApplication();

            _popupManager = GSPopupManager.createPopupManager();
            activeGameScreen = this;

            if (AdsManagerSingleton.adsManager != null)
            {
                Debug.Log("[Ads Manager] Subbed to reward");
                // Subscribed only when the singleton exists. OnDestroy unsubscribes under the same
                // null check, so the handler does not outlive the screen.
                AdsManagerSingleton.adsManager.RewardedStateChanged += AdsManagerOnRewardedStateChanged;
            }

            if (!_isPhone)
                _canvasScaler = GameObject.Find("overlay_canvas").GetComponent<UnityEngine.UI.CanvasScaler>();

            // Reports "gamescreen" to the plugin as the active screen. Popup events later replace
            // this name.
            TALNOZOPlugin.talnozoSetActiveScreen("gamescreen");
            AdsManagerOld.allowUpdateNative = true;
        }

        /// <summary>
        /// Reward event from the ads manager. Only the completed state grants hints, and it reaches
        /// them through activeGameScreen, so an event after OnDestroy does nothing.
        /// </summary>
        private void AdsManagerOnRewardedStateChanged(CalroRex.Ads.AdState state)
        {
            if (state == CalroRex.Ads.AdState.completed)
            {
                Debug.Log("[Ads Reward] " + state.ToString());
                if (activeGameScreen != null)
                {
                    activeGameScreen.OnShouldRewardDelegate();
                }
            }
        }

        /// <summary>
        /// One-time setup. It sizes banner slots, collects popups, builds the reusable animations,
        /// creates or schedules the pieces, then resumes or creates the save and logs the visit.
        /// CreateElements has to come after the Create layout pass, because adding pieces to the
        /// deck reads _currentPlatformLayout.
        /// </summary>
        void Start()
        {
            // Converts the banner height from pixels to world units per layout. Both screen edges
            // are normalised to 2048 and blended by the camera's fillConvergence. Example: a
            // 1080x1920 screen with convergence 0 gives variableHeight = 1080/2048 ≈ 0.527, so a
            // 150 px banner becomes 150 / 100 / 0.527 ≈ 2.85.
            float cbannerHeight = 150.0f;
            _tk2dcamera = FindObjectOfType<tk2dCamera>();

            // The ads manager's height replaces the 150 px default.
            cbannerHeight = AdsManagerSingleton.adsManager.GetBannerHeight();

            if (GameUtils.isIphone)
            {
                // Phones reporting exactly the 150 px default get 15 px extra, i.e. 165.
                if (cbannerHeight == 150.0f)
                {
                    cbannerHeight += 15f;
                }
            }

            _tk2dcamera = FindObjectOfType<tk2dCamera>();
            // Blend factor of the tk2d resolution override, used to weigh the long and short
            // screen edges below.
            float fillConvergence = _tk2dcamera.CurrentResolutionOverride.fillConvergence;

            // Height and width here are the longer and shorter screen edges, so the result does
            // not depend on the orientation at startup.
            int heightToUse_ = Screen.height >= Screen.width ? Screen.height : Screen.width;
            int widthToUse_ = Screen.height >= Screen.width ? Screen.width : Screen.height;
            float variableHeight = UnityEngine.Mathf.Lerp(widthToUse_ / 2048.0f, heightToUse_ / 2048.0f, fillConvergence);
            // Mirror of variableHeight with the edges swapped, used for the second banner slot.
            // With the same 1080x1920 screen and convergence 0 it is 1920/2048 = 0.9375, so 150 px
            // becomes 150 / 100 / 0.9375 = 1.6.
            float variableWidth = UnityEngine.Mathf.Lerp(heightToUse_ / 2048.0f, widthToUse_ / 2048.0f, fillConvergence);


            Debug.LogError("[Banner] banner Height is : " + cbannerHeight);
            Debug.LogError("BW: " + widthToUse_ + "; BH: " + heightToUse_ + "; cov: " + fillConvergence + "; SV: " + variableHeight + "; SH: " + variableWidth);

            // Each layout's banner slots are written only when its extendedValues array is long
            // enough. A layout with no extended values keeps its inspector defaultValue.
            foreach (GameScreenABDesign platformDeckLayout in _platformDeckLayouts)
            {
                if (platformDeckLayout.layoutBanner.dHeight.extendedValues.Length > 0)
                {
                    platformDeckLayout.layoutBanner.dHeight.extendedValues[0] = cbannerHeight / 100.0f / variableHeight;
                    Debug.LogError("Value is :" + platformDeckLayout.layoutBanner.dHeight.extendedValues[0]);
                }

                if (platformDeckLayout.layoutBanner.dHeight.extendedValues.Length > 1)
                {
                    platformDeckLayout.layoutBanner.dHeight.extendedValues[1] = cbannerHeight / 100.0f / variableWidth;
                    Debug.LogError("Value is :" + platformDeckLayout.layoutBanner.dHeight.extendedValues[1]);
                }
            }

            // With ads removed, every layout's banner slot is collapsed to zero height, overriding
            // the values written just above.
            if (AdsManagerOld.adsRemoved)
            {
                foreach (GameScreenABDesign platformDeckLayout in _platformDeckLayouts)
                {
                    if (platformDeckLayout.layoutBanner.dHeight.extendedValues.Length > 0)
                    {
                        platformDeckLayout.layoutBanner.dHeight.extendedValues[0] = 0.0f;
                    }

                    if (platformDeckLayout.layoutBanner.dHeight.extendedValues.Length > 1)
                    {
                        platformDeckLayout.layoutBanner.dHeight.extendedValues[1] = 0.0f;
                    }

                    // defaultValue is zeroed too, so layouts with no extended values also lose the
                    // banner space.
                    platformDeckLayout.layoutBanner.dHeight.defaultValue = 0.0f;
                }
            }

            // Added at runtime rather than placed in the scene. It is initialised at once if its
            // own IsInited is false.
            _utils = gameObject.AddComponent<CalroRex.Utils.EasyUtilsAndroid>();

            if (!_utils.IsInited)
            {
                _utils.InitUtils(true);
            }

            ApplicationChrome.statusBarState = ApplicationChrome.States.Hidden;

            // Every result popup is hidden here. Only the one chosen below is ever opened.
            foreach (GSLayoutV2 gsl in _gameResultLayouts)
            {
                GameResultPopup popup = gsl.gameObject.GetComponent<GameResultPopup>();
                popup._layoutRoot = _layoutRoot;
                popup.gameObject.SetActive(false);
                _gameResultPopups.Add(popup);
            }

            foreach (GSLayoutV2 gsl in _gameSettingsLayouts)
            {
                GameSettingsPopup popup = gsl.gameObject.GetComponent<GameSettingsPopup>();
                popup.gameObject.SetActive(false);
                _gameSettingsPopups.Add(popup);
            }

            // Tells GameUtils the application has entered this screen.
            GameUtils.applicationEntered();

            _abBanner = "ban_out";

            // Read here rather than in Awake. CheckIphonePlacements and the popup choice below
            // both need these flags.
            _isPhone = GameUtils.isIphone;
            _isPhoneX = GameUtils.isIphoneX;

            CheckIphonePlacements();

            _isBannerSquare = false;

            // Makes this screen the popup root, which is why popupClosing can compare the top
            // handler with this.
            _popupManager.root = this;
            // Registers with the scene loader, which later asks sceneLoaderColorMesh for its fade
            // mesh.
            GSSceneLoader.sceneLoaded(this);
            _popupLoading.gameObject.SetActive(false);
            _popupPopover.gameObject.SetActive(false);

            // Index 3 holds the phone variants of the result and settings popups, index 2 the
            // tablet ones. Both inspector arrays need at least four entries.
            if (_isPhone)
            {
                _popupGameResult = _gameResultPopups[3];
                _popupGameSettings = _gameSettingsPopups[3];
            }
            else
            {
                _popupGameResult = _gameResultPopups[2];
                _popupGameSettings = _gameSettingsPopups[2];
            }

            // The board starts unlocked: pan and zoom on.
            _pincher.isPanEnabled = true;
            _pincher.isZoomEnabled = true;

            // Both touch performers report here, and the pincher moves _rootElements and calls
            // back through pincherLimit and pincherPositioned.
            _touchPerformerSelection.handler = this;
            _mainTouchPerformer.handler = this;
            _pincher.transformPinch = _rootElements;
            _pincher.handler = this;

            // Requests the first layout pass with type Create, which popupBeforeReTransform
            // handles by recording _adsIsNone. That pass is also where _currentPlatformLayout and
            // _currentRootControl are first assigned.
            _popupManager.reTransform(true, GSPopupManager.ReTransformType.Create);

            // With ads removed, the banners are destroyed in a coroutine and the list is filled
            // only afterwards. Otherwise every banner in the scene is collected now.
            if (AdsManagerOld.adsRemoved)
            {
                StartCoroutine(CoDestroyBanners());
            }
            else
            {
                _banners = FindObjectsOfType<GSBanner>().ToList();
            }

            // First visit: theme 0 is stored so later reads and the theme analytics have a value.
            if (!PlayerPrefs.HasKey("background_number"))
            {
                PlayerPrefs.SetInt("background_number", 0);
            }

            // Banner visibility check that runs every second for the lifetime of the screen.
            StartCoroutine(CoCheckBanner());

            _currentThemeNumber = PlayerPrefs.GetInt("background_number", 0);
            // false: applying the stored theme on open is not logged as a theme preview.
            SetBackground(_currentThemeNumber, false);

            // Preview fade pairs. Show activates the sprite before fading in, and Hide deactivates
            // it only after fading out, so the sprite is never visible while inactive.
            _actionPreviewHide = new Sequence(
                new FadeMesh(0.25f, 0f, _spritePreview.sprite.mesh),
            new Delegate(0f, delegate (Delegate a, GameObject b)
            {
                _spritePreview.gameObject.SetActive(false);
            }));
            _actionPreviewShow = new Sequence(
            new Delegate(0f, delegate (Delegate a, GameObject b)
            {
                _spritePreview.gameObject.SetActive(true);
            }),
                new FadeMesh(0.25f, 1f, _spritePreview.sprite.mesh));

            // Vertical offset from which the non-first root controls' "rotation off" banner slides
            // in.
            float rotationDelta = _isPhone ? -0.8f : -0.7f;

            // Plays when a tap tries to rotate a piece while rotation is disabled. The first root
            // control's banner slides to -1.28, the others slide from rotationDelta to 0. It holds
            // for 1 s, slides back, then hides.
            _actionRotationOff = new Sequence(
            new Delegate(0f, delegate(Delegate a, GameObject b)
            {
                bool first = true;
                foreach (RootControl rootControl in _rootControls)
                {
                    Transform rotationOff_ = rootControl.rotationOff;
                    rotationOff_.gameObject.SetActive(true);
                    rotationOff_.GetComponent<GSLayoutV2>().layoutChilds();
                    rotationOff_.localPosition = GSUtils.vec3y(rotationOff_.localPosition, first ? 0.0f : rotationDelta);
                    first = false;
                }
            }),
                new Delegate(ANIMATION_DECK_CTRLS_TIME, delegate(Delegate action, GameObject target)
            {
                bool first = true;
                foreach (RootControl rootControl in _rootControls)
                {
                    Transform rotationOff_ = rootControl.rotationOff;
                    rotationOff_.localPosition = GSUtils.vec3y(rotationOff_.localPosition, first ? -1.28f * action.time01 : -1f * rotationDelta * (1f - action.time01));
                    first = false;
                }
            }),
                new Delay(1f),
                new Delegate(ANIMATION_DECK_CTRLS_TIME, delegate(Delegate action, GameObject target)
            {
                bool first = true;
                foreach (RootControl rootControl in _rootControls)
                {
                    Transform rotationOff_ = rootControl.rotationOff;
                    rotationOff_.localPosition = GSUtils.vec3y(rotationOff_.localPosition, first ? -1.28f * (1f - action.time01) : -1f * rotationDelta * action.time01);
                    first = false;
                }
            }),
                 new Delegate(0f, delegate (Delegate a, GameObject b)
            {
                foreach (RootControl rootControl in _rootControls)
                {
                    Transform rotationOff_ = rootControl.rotationOff;
                    rotationOff_.gameObject.SetActive(false);
                }
          }));

            // Idle hint: after 3 s without touches, loose pieces get an accent overlay that pulses
            // through five 0.5 s phases. _accentCanCancel is false from the moment the overlays
            // appear, so touches no longer cancel it mid-pulse.
            _actionAccent = new Sequence(new Delay(3f),
                new Delegate(0f, delegate (Delegate a, GameObject b)
                {
                    _accentCanCancel = false;
                    AccentPositionElements(true, _rootElements.localPosition, _rootElements.localScale.x);
                }),
                new Delegate(0.5f, delegate (Delegate action, GameObject target)
                {
                    SetAccentWhiteBlackValue(0f, action.time01);
                }),
                new Delegate(0.5f, delegate (Delegate action, GameObject target)
                {
                    SetAccentWhiteBlackValue(action.time01, 1f);
                }),
                new Delegate(0.5f, delegate (Delegate action, GameObject target)
                {
                    SetAccentWhiteBlackValue(1f - action.time01, 1f);
                }),
                new Delegate(0.5f, delegate (Delegate action, GameObject target)
                {
                    SetAccentWhiteBlackValue(action.time01, 1f);
                }),
                new Delegate(0.5f, delegate (Delegate action, GameObject target)
                {
                    SetAccentWhiteBlackValue(1f, 1f - action.time01);
                }));
            // Runs when the accent ends or is cancelled. It hides the overlays and re-allows
            // cancelling, so the next touch can stop a fresh cycle.
            _actionAccent.delegateActionEnded = delegate (Action a)
            {
                foreach (PuzzleElement puzzleElement in _accentElements)
                {
                    puzzleElement.accentRenderer.gameObject.SetActive(false);
                }
                _accentElements.Clear();
                _accentCanCancel = true;
            };

            // Blinks the lock icon three times at 0.15 s steps and ends in the locked look. It is
            // triggered when a touch on a locked board lands on a piece.
            _animationLockButton = new Sequence(
                new Delegate(0f, delegate (Delegate a, GameObject b)
                {
                    SetLockButtonState(false);
                }),
                new Delay(0.15f),
                new Delegate(0f, delegate (Delegate a, GameObject b)
                {
                    SetLockButtonState(true);
                }),
                new Delay(0.15f),
                new Delegate(0f, delegate(Delegate a, GameObject b)
                {
                    SetLockButtonState(false);
                }),
                new Delay(0.15f),
                new Delegate(0f, delegate(Delegate a, GameObject b)
                {
                    SetLockButtonState(true);
                }),
                new Delay(0.15f),
                new Delegate(0f, delegate(Delegate a, GameObject b)
                {
                    SetLockButtonState(false);
                }),
                new Delay(0.15f),
                new Delegate(0f, delegate(Delegate a, GameObject b)
                {
                    SetLockButtonState(true);
                }));
            // _pincher.isPanEnabled is true here (set above), so the button starts in its
            // "unlocked" look.
            SetLockButtonState(_pincher.isPanEnabled);

            // Lock icon wobble: 0° to 45° in 0.1 s, to -45° in 0.2 s, back to 0° in 0.1 s, on
            // every root control. pincherFailedStartZoom plays it.
            _animationLockButtonZoom = new Sequence(
                            new Delegate(0.1f, delegate(Delegate action, GameObject target)
                            {
                                foreach(RootControl rootControl in _rootControls){
                                    rootControl.lockButtonSpriteContainer.transform.localEulerAngles = new Vector3(0f,0f, Mathf.Lerp(0f, 45f, action.time01));
                                }
                            }),
                            new Delegate(0.2f, delegate(Delegate action, GameObject target)
                            {
                                foreach(RootControl rootControl in _rootControls){
                                    rootControl.lockButtonSpriteContainer.transform.localEulerAngles = new Vector3(0f,0f, Mathf.Lerp(45f, -45f, action.time01));
                                }
                            }),
                            new Delegate(0.1f, delegate(Delegate action, GameObject target)
                            {
                                foreach(RootControl rootControl in _rootControls){
                                    rootControl.lockButtonSpriteContainer.transform.localEulerAngles = new Vector3(0f,0f, Mathf.Lerp(-45f, 0f, action.time01));
                                }
                            }));


            // Self-loaded picture path. The textures load asynchronously, so CreateElements and
            // LoadSavedProgress are deferred to Update, which runs once the sprites report
            // isLoaded. The loading popup covers the wait.
            if (GameUtils.gameSelfLoadTexture != null)
            {
                // Loading popup stays open until Update finishes the deferred setup and closes it.
                GSPopupManager.shared.popupOpen(_popupLoading, true);
                if (GameUtils.iconSelfLoadTexture != null)
                {
                    // A separate icon marks a mystery game: the real picture goes into
                    // _spriteBufferGame and the icon into the preview.
                    _isMystery = true;
                    // Parked far off-screen while the texture streams in. CreateElements moves the
                    // preview back to the origin.
                    _spriteBufferGame.transform.localPosition = new Vector3(1000f, 1000f, _spriteBufferGame.transform.localPosition.z);
                    TALNOZOCore.Processor.shared.loadSpriteFile(_spriteBufferGame, GameUtils.gameSelfLoadTexture);
                    _spritePreview.transform.localPosition = new Vector3(1000f, 1000f, _spritePreview.transform.localPosition.z);
                    TALNOZOCore.Processor.shared.loadSpriteFile(_spritePreview, GameUtils.iconSelfLoadTexture);
                }
                else
                {
                    _spritePreview.transform.localPosition = new Vector3(1000f, 1000f, _spritePreview.transform.localPosition.z);
                    TALNOZOCore.Processor.shared.loadSpriteFile(_spritePreview, GameUtils.gameSelfLoadTexture);
                }
            }
            else
            {
                // Runs before the save block below, so on a resumed game GameUtils.activeSaveId
                // still holds the save id and CreateElements skips dealing a fresh deck.
                CreateElements(true);
            }
   
            // Hint balance is stored globally, not per save. It falls back to the /hints_start
            // setting the first time and is written back immediately, so that default is
            // persisted.
            _hintsCount = (int)TALNOZOPlugin.talnozoSettingsGetInt("hints_count", (uint)EBRJson.settings("/hints_start").asInt);
            TALNOZOPlugin.talnozoSettingsSetInt("hints_count", (uint)_hintsCount);
            // Filled from the save on resume or from activePictureId on a new game, then used for
            // the picture info lookup.
            int picture_id = 0;
            // An activeSaveId of -1 means a fresh game. Any other value resumes that save and is
            // then reset to -1 so the next scene load does not resume it again.
            _isSave = !(GameUtils.activeSaveId == -1);
            if (GameUtils.activeSaveId != -1)
            {
                _saveid = GameUtils.activeSaveId;
                GameUtils.activeSaveId = -1;
                // On the self-loaded path the elements do not exist yet, so progress is loaded
                // later in Update instead.
                if (GameUtils.gameSelfLoadTexture == null) LoadSavedProgress();
                var psrotation = 0;
                // Reads the saved picture id and fills _hintsUsed with the hints already spent on
                // this puzzle.
                picture_id = TALNOZOPlugin.talnozoSavePicture(_saveid, ref psrotation, ref _hintsUsed);
                _popupGameResult.solvedPictureId = picture_id;
            }
            else
            {
                // The active picture id is read here before it is reset to -1 a few lines below.
                _popupGameResult.solvedPictureId = GameUtils.activePictureId;
                picture_id = GameUtils.activePictureId;
                // A new save is created with the picture, rotation flag, size index and current
                // hint balance. The returned id is used by every later save call on this screen.
                _saveid = TALNOZOPlugin.talnozoSaveCreate(GameUtils.activePictureId, GameUtils.activeRotation ? 1 : 0, (int)GameUtils.activeGameSize, _hintsCount);
                GameUtils.activePictureId = -1;
            }

            // Fills the daily flag, the picture id used in events and the event category.
            TALNOZOPlugin.talnozoPictureInfo(picture_id, out _dday, out _spicture_id, out _event_category);

            // Drawn once now. With no hints left, Update redraws it every frame.
            UpdateHintsBadge();

            // With no hints left, a rewarded ad is cached and its readiness polled every second,
            // so the hint badge can switch to "Ad".
            if (_hintsCount == 0 && !PuzzlesAbSubscriptionManager.IsSubsBought)
            {
                AdsManagerOld.shared.rewardedCache();
                StartCoroutine(CoCheckForBadgesAd());
            }

            // A missing next-pictures object is rebuilt from the saved string. Either way it is
            // saved back at once.
            if (GameUtils.activeNextPictures == null)
            {
                GameUtils.activeNextPictures = new NextPictures(null, 0, null, 0, "");
                GameUtils.activeNextPictures.load(TALNOZOPlugin.talnozoSettingsGetString("game_nextPictures", ""));
            }
            TALNOZOPlugin.talnozoSettingsSetString("game_nextPictures", GameUtils.activeNextPictures.save());
            // Starts the asynchronous request. Update polls it and merges the server icons when it
            // completes.
            _loNextPictures.load(TALNOZOPlugin.talnozoContentLoadNextPictures(_spicture_id, GameUtils.activeNextPictures.source_type, GameUtils.activeNextPictures.source_id));

            // Writes the freshly shuffled or loaded layout at once, so a crash before the first
            // move still leaves a valid save.
            if (GameUtils.gameSelfLoadTexture == null)
            {
                SaveElementsState();
                ReorderElements();
            }

            TALNOZOEvent.create("gamescreen_opened")
                    .param("id", _spicture_id)
                    .param("rotation", GameUtils.activeRotation ? "on" : "off")
                    .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                    .param("from", GameUtils.activeNextPictures.event_from)
                    .param("continue", _isSave ? "true" : "false")
                    .param("counterDay", TALNOZOEvent.talnozoEventGet_counterDay("gamescreen_opened"))
                    .param("counterSession", TALNOZOEvent.talnozoEventGet_counterSession("gamescreen_opened"))
                    .param("type", _isMystery ? "mystery" : "normal")
                    .param("category", _event_category)
                    .log();

            // Volume is bucketed down to multiples of 5 percent. For example 0.87 becomes 87, and
            // 87 / 5 * 5 = 85.
            TALNOZOEvent.create("gameScreen_volume").param("volume", (int)(TALNOZOPlugin.talnozoSystemGetVolume() * 100f) / 5 * 5).log();

            if (!TALNOZOPlugin.talnozoSettingsGetBool("tips_group_selection", false) && GameUtils.gameSelfLoadTexture == null)
            {
                uint count = TALNOZOPlugin.talnozoSettingsGetInt("counter_tips_group_selection", 0) + 1;
                TALNOZOPlugin.talnozoSettingsSetInt("counter_tips_group_selection", count);
                if (count >= 5)
                {
                    _needSelectionTip = true;
                }
            }
            
            _needSelectionTip = false;

            // The very first game start uses a separate interstitial placement. The flag is set
            // right after, so later starts use "game_start".
            if (TALNOZOPlugin.talnozoSettingsGetBool("was_first_gameStart", false))
            {
                AdsManagerOld.shared.placementShow("game_start", AdsManagerOld.PlacementInterstitial);
            }
            else
            {
                AdsManagerOld.shared.placementShow("first_gameStart", AdsManagerOld.PlacementInterstitial);
                TALNOZOPlugin.talnozoSettingsSetBool("was_first_gameStart", true);
            }
            // Reports the screen name for whichever popup is currently on top.
            UpdateScreenNameForTimeEvent(_popupManager.commonHandler);

            // Sized once at start, then again every frame in Update.
            RecalculateBannersTouchSize();

            if (_isPhone)
            {
                // Phones start with direction 3, so the first Update frame reaches the end of the
                // deck-controls animation and runs the phone-only forced hide.
                _animationDeckCtrlsDirection = 3;
            }

            // Captures the inspector anchors' world positions for the solved-state board placement
            // on tablets.
            _androidVerticalVector3 = _androidVerticalCompletePlace.position;
            _androidHorizontalVector3 = _androidHorizontalCompletePlace.position;
        }

        /// <summary>
        /// A square screen counts as landscape.
        /// </summary>
        private bool IsOrientationPortrait()
        {
            // Compares raw screen pixels. Update uses it to pick the tablet canvas resolution.
            if (Screen.width < Screen.height)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Per-frame work in this order: device fix-ups, banners, plugin tick, play timer, piece
        /// animations, the reusable actions, deep links, deferred self-loaded setup, the
        /// deck-controls slide, the next-pictures poll, then the hint badge and result anchor.
        /// </summary>
        void Update()
        {
            // Applied only on iPhone X. Root control 2 is hidden by popupBeforeReTransform, so
            // this only affects its rotation notice when that notice is shown.
            if (_isPhoneX)
            {
                // Re-applied every frame, so any layout pass that moves this parent is overridden.
                _rootControls[2].rotationOff.transform.parent.localPosition = iXposition;
            }

            // Tablets only. _canvasScaler is found in Awake for the same case.
            if (!_isPhone)
            {
                // The reference resolution is only assigned when it differs, so the canvas is not
                // rebuilt every frame.
                if (IsOrientationPortrait())
                {
                    if (_canvasScaler.referenceResolution != _verticalCanvasPadResolution)
                    {
                        _canvasScaler.referenceResolution = _verticalCanvasPadResolution;
                    }
                }
                else
                {
                    if (_canvasScaler.referenceResolution != _horizontalCanvasPadResolution)
                    {
                        _canvasScaler.referenceResolution = _horizontalCanvasPadResolution;
                    }
                }
            }

            // Banners are hidden once after ads are removed. The flag prevents repeating the call.
            if (AdsManagerOld.adsRemoved && !isBannerUpdated)
            {
                AdsManagerOld.updateBannerVisible(false, true, false);
                isBannerUpdated = true;
            }
            
            RecalculateBannersTouchSize();
            
            // Gives the native plugin a tick every frame, whether or not the game is paused.
            TALNOZOPlugin.talnozoUpdate();
            // Play time only accumulates while unpaused. It feeds the saved time and the 5 s
            // analytics buckets.
            if (!_pauseObject.isPaused)
            {
                _timer += Time.deltaTime;
            }

            // _elements is null until CreateElements has run, which on the self-loaded path
            // happens several frames later.
            if (_elements != null)
            {
                // Two passes. Pieces that are not following another piece's rotation animate
                // first, then the followers, so followers read their anchor's state from the same
                // frame.
                foreach (PuzzleElement puzzleElement in _elements)
                {
                    if (puzzleElement.relativeRotationElement == null || puzzleElement.relativeRotationElement == puzzleElement)
                    {
                        puzzleElement.updateAnimation();
                    }
                }
                foreach (PuzzleElement puzzleElement in _elements)
                {
                    if (puzzleElement.relativeRotationElement != null && puzzleElement.relativeRotationElement != puzzleElement)
                    {
                        puzzleElement.updateAnimation();
                    }
                }
            }
            // The only place these sequences advance. They run on Time.deltaTime every frame
            // whether or not _pauseObject is paused.
            _actionPreviewShow.process(null, Time.deltaTime, false);
            _actionPreviewHide.process(null, Time.deltaTime, false);
            _actionRotationOff.process(null, Time.deltaTime, false);
            _actionAccent.process(null, Time.deltaTime, false);
            _animationLockButton.process(null, Time.deltaTime, false);
            _animationLockButtonZoom.process(null, Time.deltaTime, false);

            // Deep links pending in the plugin leave the game: progress is committed first, then
            // the main scene loads. isEndingOrLoading stops the load from being requested again
            // while it runs.
            if (!GSSceneLoader.isEndingOrLoading && TALNOZOPlugin.talnozoLinkGet("discover", false) != 0)
            {
                // Every deep-link branch does the same thing: commit the active save with time and
                // counters, then load the main scene. Only the first pending link found in this
                // order is handled in a frame.
                TALNOZOPlugin.talnozoSaveCommitActive(_saveid, _timer, _previewCounter, _borderCounter);
                GSSceneLoader.sceneLoad(GameUtils.sceneMain, "1_Load");
            }
            else if (!GSSceneLoader.isEndingOrLoading && TALNOZOPlugin.talnozoLinkGet("daily", false) != 0)
            {
                TALNOZOPlugin.talnozoSaveCommitActive(_saveid, _timer, _previewCounter, _borderCounter);
                GSSceneLoader.sceneLoad(GameUtils.sceneMain, "1_Load");
            }
            else if (!GSSceneLoader.isEndingOrLoading && TALNOZOPlugin.talnozoLinkGet("mypuzzles", false) != 0)
            {
                TALNOZOPlugin.talnozoSaveCommitActive(_saveid, _timer, _previewCounter, _borderCounter);
                GSSceneLoader.sceneLoad(GameUtils.sceneMain, "1_Load");
            }
            else if (!GSSceneLoader.isEndingOrLoading && TALNOZOPlugin.talnozoLinkGet("inprogress", false) != 0)
            {
                TALNOZOPlugin.talnozoSaveCommitActive(_saveid, _timer, _previewCounter, _borderCounter);
                GSSceneLoader.sceneLoad(GameUtils.sceneMain, "1_Load");
            }
            else if (!GSSceneLoader.isEndingOrLoading && TALNOZOPlugin.talnozoLinkGet("collection-game", false) != 0)
            {
                TALNOZOPlugin.talnozoSaveCommitActive(_saveid, _timer, _previewCounter, _borderCounter);
                GSSceneLoader.sceneLoad(GameUtils.sceneMain, "1_Load");
            }
            else if (!GSSceneLoader.isEndingOrLoading && TALNOZOPlugin.talnozoLinkGet("collection", false) != 0)
            {
                TALNOZOPlugin.talnozoSaveCommitActive(_saveid, _timer, _previewCounter, _borderCounter);
                GSSceneLoader.sceneLoad(GameUtils.sceneMain, "1_Load");
            }
            else if (!GSSceneLoader.isEndingOrLoading && TALNOZOPlugin.talnozoLinkGet("category", false) != 0)
            {
                TALNOZOPlugin.talnozoSaveCommitActive(_saveid, _timer, _previewCounter, _borderCounter);
                GSSceneLoader.sceneLoad(GameUtils.sceneMain, "1_Load");
            }
            else if (!GSSceneLoader.isEndingOrLoading && TALNOZOPlugin.talnozoLinkGet("picture", false) != 0)
            {
                TALNOZOPlugin.talnozoSaveCommitActive(_saveid, _timer, _previewCounter, _borderCounter);
                GSSceneLoader.sceneLoad(GameUtils.sceneMain, "1_Load");
            }

            // Completes the deferred self-loaded setup. The mystery case also waits for the
            // separate game texture. The globals are cleared so this block runs once.
            if (GameUtils.gameSelfLoadTexture != null)
            {
                // Both sprites must report loaded before the pieces are built, because the piece
                // materials take their picture texture from them.
                if (_spritePreview.isLoaded)
                {
                    if (GameUtils.iconSelfLoadTexture == null || _spriteBufferGame.isLoaded)
                    {
                        // false skips the tagged texture objects and the fresh deck deal, so the
                        // saved layout below is the only thing that places pieces. Order matters:
                        // pieces must exist before LoadSavedProgress fills them, and the result is
                        // saved and depth-ordered straight after.
                        CreateElements(false);
                        LoadSavedProgress();
                        SaveElementsState();
                        ReorderElements();

                        GSPopupManager.shared.popupClose(_popupLoading, true);
                        GameUtils.gameSelfLoadTexture = null;
                        GameUtils.iconSelfLoadTexture = null;
                    }
                }
            }

            // Deck-controls animation. Direction 3 jumps straight to fully shown: adding 0.3 - dt
            // to a value already at 0.3 passes the limit in one frame. Positive directions count
            // up to 0.3, negative ones count down to 0.
            if (_animationDeckCtrlsDirection != 0)
            {
                // Only direction 3 adds 0.3 - dt, so on any frame shorter than 0.3 s it reaches
                // the end at once.
                if (_animationDeckCtrlsDirection == 3)
                {
                    _animationDeckCtrls += ANIMATION_DECK_CTRLS_TIME - Time.deltaTime;
                    if (_animationDeckCtrls >= ANIMATION_DECK_CTRLS_TIME)
                    {
                        _animationDeckCtrls = ANIMATION_DECK_CTRLS_TIME;
                        _animationDeckCtrlsDirection = 0;
                    }
                }
                else if (_animationDeckCtrlsDirection > 0)
                {
                    _animationDeckCtrls += Time.deltaTime;
                    if (_animationDeckCtrls >= ANIMATION_DECK_CTRLS_TIME)
                    {
                        _animationDeckCtrls = ANIMATION_DECK_CTRLS_TIME;
                        _animationDeckCtrlsDirection = 0;
                    }
                }
                else
                {
                    _animationDeckCtrls -= Time.deltaTime;
                    if (_animationDeckCtrls <= 0f)
                    {
                        _animationDeckCtrls = 0f;
                        _animationDeckCtrlsDirection = 0;
                    }
                }
                // Linear progress 0..1 before easing. It reaches exactly 1 at the upper end, so
                // the ease ends at 1.
                float ctrlState = _animationDeckCtrls >= ANIMATION_DECK_CTRLS_TIME ? 1f : _animationDeckCtrls / ANIMATION_DECK_CTRLS_TIME;
                // Cosine ease-in-out of the 0..1 progress: 0 → 0, 0.25 → 0.15, 0.5 → 0.5, 1 → 1.
                ctrlState = -0.5f * (Mathf.Cos(ctrlState * Mathf.PI) - 1f);

                // First pass on phones forces the controls hidden and queues the hide direction,
                // so phones start with the panel collapsed.
                if (!_isIphoneDeckInited && _isPhone)
                {
                    ctrlState = 0;
                    _animationDeckCtrlsNextDirection = _animationDeckCtrlsDirection = -1;
                    _isIphoneDeckInited = true;
                }
                
                // Every layout gets the eased state, including inactive ones, so they agree when
                // the active layout changes.
                foreach (GameScreenABDesign platformDeckLayout in _platformDeckLayouts)
                {
                    platformDeckLayout.SetControlsAnimationState(ctrlState, _isPhone);
                
                }

                // Re-applies the clamped offset so the deck stays in range while its visible size
                // changes.
                _scrollDeck.scrollToOffset(Mathf.Clamp(_scrollDeck.offset, 0f, 1f));
            }

            // Until the next-pictures request finishes, this returns early and skips the
            // hint-badge refresh and the result-anchor sync below.
            if (!_loNextPictures.loaded)
            {
                // Advances the asynchronous request. A loaded request with no content leaves
                // loaded true, so later frames skip this block and continue to the badge and
                // anchor code.
                _loNextPictures.update();
                if (!_loNextPictures.loaded || _loNextPictures.content == IntPtr.Zero)
                {
                    return;
                }
                // Server-provided icons replace any from an earlier response. Local entries are
                // kept.
                GameUtils.activeNextPictures.icons.RemoveAll(obj => obj.isServer);
                // Expected shape: a "pictures" array whose entries have picture_id, icon, dday and
                // event_type.
                EBRJson json = new EBRJson(_loNextPictures.content);
                EBRJson pictures = json["pictures"];
                for (int i = 0; i < pictures.count; i++)
                {
                    EBRJson icon = pictures[i];
                    // Each added entry is flagged as server-provided, so the next response can
                    // remove it with the RemoveAll above.
                    GameUtils.activeNextPictures.addSpicture(icon["picture_id"].asInt, icon["icon"].asString, icon["dday"].asInt, icon["event_type"].asString).isServer = true;
                }
                TALNOZOPlugin.talnozoSettingsSetString("game_nextPictures", GameUtils.activeNextPictures.save());
            }

            // With zero hints the badge is refreshed every frame, so the "Ad" state follows
            // rewarded readiness.
            if (_hintsCount == 0)
            {
                UpdateHintsBadge();
                if (!AdsManagerOld.adsRemoved)
                    _rewardedReady = AdsManagerOld.shared.rewardedReady("game_hint");
            }

            // Keeps the result popup's board anchor matched to the on-screen board position and
            // its scaled size.
            _popupGameResult.lBoardAnchor.transform.position = GSUtils.vec3z(_cmBoard.transform.position, _popupGameResult.lBoardAnchor.transform.position.z);
            // The anchor takes the board's world position with its own z, and its size is the
            // board size times the current zoom.
            _popupGameResult.lBoardAnchor.dWidth.defaultValue = _cmBoard.size.x * _rootElements.localScale.x;
            _popupGameResult.lBoardAnchor.dHeight.defaultValue = _cmBoard.size.y * _rootElements.localScale.y;
            _popupGameResult.lBoardAnchor.layoutChilds();
        }

        /// <summary>
        /// Destroyed banners stay in the scene until the frame ends. Waiting one frame lets the
        /// re-layout and FindObjectsOfType see only the survivors.
        /// </summary>
        private IEnumerator CoDestroyBanners()
        {
            // Each layout destroys its own banner. The frame wait below lets Unity finish those
            // destructions before the layout pass.
            foreach (GameScreenABDesign platformDeckLayout in _platformDeckLayouts)
            {
                platformDeckLayout.DestroyBanner();
            }

            yield return null;

            PopupAfterReTransform(GSPopupManager.ReTransformType.Manual);

            _banners = FindObjectsOfType<GSBanner>().ToList();
        }

        /// <summary>
        /// Started from Start only when the balance is zero and no subscription is bought. It then
        /// runs for the lifetime of the screen.
        /// </summary>
        IEnumerator CoCheckForBadgesAd()
        {
            while (true)
            {
                if (!AdsManagerOld.adsRemoved)
                    _rewardedReady = AdsManagerOld.shared.rewardedReady("game_hint");

                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// False from completion on, and also once the result screen or its board placement has
        /// been reached.
        /// </summary>
        private bool ShouldShowBanner()
        {
            // Banners are suppressed from the moment the puzzle is solved through the result
            // screen.
            return !_wasCompleted && !_isResultShown && !_isBoardInResultPlace;
        }

        /// <summary>
        /// On regaining focus the banner is hidden and then shown again, but only when no popup is
        /// open. Losing focus always hides it.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus)
            {
                if (ShouldShowBanner() && !AdsManagerOld.adsRemoved)
                {
                    // true means no UGUI popup is open, so the banner may show again.
                    var state = !_uguiManager.IsAnyPopupActive();
                    if (state)
                    {
                        // state is true here, so this first call passes false and hides the banner
                        // before the second call shows it.
                        AdsManagerOld.updateBannerVisible(!state, true, false);
                        AdsManagerOld.updateBannerVisible(true, false, false);
                    }
                }
            }
            else
            {
                // Losing focus hides the banner even when ads are removed.
                AdsManagerOld.updateBannerVisible(false, true, false);
            }
        }
        
        /// <summary>
        /// Re-asserts banner visibility every second: hidden while a popup is open or after
        /// completion.
        /// </summary>
        private IEnumerator CoCheckBanner()
        {
            while (true)
            {
                if (!AdsManagerOld.adsRemoved)
                {
                    // Visibility follows the UGUI popups: any open popup hides the banner.
                    var state = !_uguiManager.IsAnyPopupActive();
                    if (_wasCompleted || _isResultShown || _isBoardInResultPlace)
                    {
                        state = false;
                    }


                    // Sent every second, so a banner hidden elsewhere comes back within a second
                    // while nothing blocks it.
                    AdsManagerOld.updateBannerVisible(state, true, false);
                }

                yield return new WaitForSeconds(1f);
            }
        }

        /// <summary>
        /// Badge text shows the hint count, "Ad" when empty with a rewarded ad ready, otherwise
        /// "0". The green background marks a usable hint.
        /// </summary>
        private void UpdateHintsBadge()
        {
            // Reads the cached flag once, so all root controls in this pass show the same state.
            bool rewardedReady = _rewardedReady;

            foreach (RootControl rootControl in _rootControls)
            {
                var hintCounterText = rootControl.hintCounter;
                var hintBackground_ = rootControl.hintBackground;

                // With ads removed, the count and its background are both hidden on every root
                // control.
                if (AdsManagerOld.adsRemoved)
                {
                    hintCounterText.gameObject.SetActive(false);
                }
                else
                {
                    hintCounterText.gameObject.SetActive(true);
                    hintCounterText.text = _hintsCount > 0 ?
                        string.Format("{0}", (_hintsCount)) :
                        rewardedReady ? "Ad" : "0";
                }

                if (AdsManagerOld.adsRemoved)
                {
                    hintBackground_.gameObject.SetActive(false);
                }
                else
                {
                    hintBackground_.gameObject.SetActive(true);
                    hintBackground_.color = _hintsCount > 0 || rewardedReady ?
                        new Color(44.0f / 255f, 199.0f / 255f, 113.0f / 255f, 1.0f) :
                        new Color(160.0f / 255f, 160.0f / 255f, 160.0f / 255f, 1.0f);

                    // The "Ad" label widens the badge by 15. Example on a phone: 54 becomes 69.
                    int adAdded = _hintsCount > 0 ? 0 : rewardedReady ? 1 : 0;
                    // Base badge width: 54 on phones and 36 on tablets, the same for both sides.
                    int sizeToUse_ = _isPhone ? 54 : 36;
                    hintBackground_.dimensions = new Vector2(sizeToUse_ + 15 * adAdded, sizeToUse_);
                }
            }
        }

        /// <summary>
        /// Empty. Saves are committed on exit, deep link or completion instead.
        /// </summary>
        void OnApplicationQuit()
        {
        }

        /// <summary>
        /// A manual layout pass each frame after Update, so positions changed in Update are laid
        /// out before rendering.
        /// </summary>
        private void LateUpdate()
        {
            _popupManager.reTransform(false, GSPopupManager.ReTransformType.Manual);
        }

        private void OnDestroy()
        {
            // Cleared first, so static reward and ad callbacks that arrive during or after
            // teardown see null and do nothing.
            activeGameScreen = null;
            TALNOZOPlugin.talnozoSetDelegateShouldReward(null);
            if (AdsManagerSingleton.adsManager != null)
            {
                AdsManagerSingleton.adsManager.RewardedStateChanged -= AdsManagerOnRewardedStateChanged;
            }
            // The sprite collection was instantiated in CreateElements and is owned by this
            // screen.
            DestroyImmediate(_collectionData);
            // Destroys the manager created in Awake and drops the reference.
            GSPopupManager.destroyPopupManager();
            _popupManager = null;
        }

        /// <summary>
        /// Static entry point for the native plugin. It does nothing once the screen is destroyed.
        /// </summary>
        [MonoPInvokeCallback(typeof(TALNOZOPlugin.DelegateApplicationAction))]
        public static void __delegateShouldReward()
        {
            // The plugin can call this at any time. The static reference keeps it from reaching a
            // destroyed screen.
            if (activeGameScreen != null)
            {
                Debug.LogError("should reward from talnozo");
                activeGameScreen.OnShouldRewardDelegate();
            }
        }

        /// <summary>
        /// Adds the configured reward to the balance. Both the save and the global setting are
        /// updated, so the balance persists even if this puzzle is abandoned.
        /// </summary>
        void OnShouldRewardDelegate()
        {
            Debug.Log("[GameProcessor] On Should RewardDelegate");
            // The amount per reward comes from the /hints_per_rewarded setting, for example 2
            // hints turning a balance of 0 into 2.
            _hintsCount += (EBRJson.settings("/hints_per_rewarded")).asInt;
            TALNOZOPlugin.talnozoSaveSetHintsCount(_saveid, _hintsCount, _hintsUsed);
            TALNOZOPlugin.talnozoSettingsSetInt("hints_count", (uint)_hintsCount);
            UpdateHintsBadge();
        }
        
        
        /// <summary>
        /// A negative number hides the background. Otherwise the resource name is "texture_0"
        /// followed by the number, so 3 loads "texture_03" and 12 loads "texture_012".
        /// </summary>
        public void SetBackground(int number, bool shouldTrack)
        {
            // Only user-driven theme changes are logged. Start passes false.
            if (shouldTrack)
            {
                TALNOZOEvent.create("theme_preview").param("theme", number + 1).log();
            }

            if (number > -1)
            {
                // Concatenates without padding: 0 gives "texture_00" and 10 gives "texture_010".
                var newSprite = Resources.Load<Sprite>("texture_0" + number);

                _gameBackgroundSprite.sprite = newSprite;
                // Called after the sprite swap, so the old background can be unloaded.
                Resources.UnloadUnusedAssets();

                // Each loaded sprite is pushed here and kept.
                _backSprites.Push(newSprite);

                _gameBackgroundSprite.gameObject.SetActive(true);

                // Tap-to-continue text colour for any visible background.
                Color textColor = new Color(0.17f, 0.78f, 0.44f);

                foreach (CompletedLayout completedLayout in _gameCompletedLayouts)
                {
                    completedLayout.tapToContinueText.color = textColor;
                }
            }
            else
            {
                _gameBackgroundSprite.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Scene loader hook: returns the mesh it fades during scene changes.
        /// </summary>
        public virtual GSColorMesh sceneLoaderColorMesh()
        {
            return _colorMeshSceneLoader;
        }

        /// <summary>
        /// Button handler hooks with nothing to do on this screen. All actions happen in
        /// buttonClick.
        /// </summary>
        public virtual void buttonBegan(GSTouchPerformer.IHandler button)
        {
        }

        public virtual void buttonUpdateState(GSTouchPerformer.IHandler button)
        {
        }

        /// <summary>
        /// Result-screen sequence after solving. It waits 2.42 s, then offers the rate dialog. If
        /// the dialog is not shown, the end interstitial plays. Then the board slides to its result
        /// position and the buttons appear in 0.1–0.2 s steps.
        /// </summary>
        private IEnumerator CoTapAny()
        {
            // The first wait lets the completion slide (0.5 s) and the solved picture be seen
            // before anything else happens.
            yield return new WaitForSeconds(2.42f);
            TALNOZOEvent.create("gameResult_fullImage_Continue").log();
            
            // Asks the helper to show a rate dialog with argument 0. Its return value decides
            // below whether the end interstitial is also shown.
            bool canShowRate = _utils.ShowRateDialog(0);
            // Two frames pass between the rate dialog request and the interstitial decision.
            yield return null;
            yield return null;
            
            if (! canShowRate)
            {
                AdsManagerOld.shared.placementShow("game_end", AdsManagerOld.PlacementInterstitial);
            }
            
            // From here banners stay hidden (ShouldShowBanner) and the screen name becomes
            // "win_recommended".
            _isResultShown = true;
            GSActionHelper.RunAction(gameObject, new Delegate(0.5f, delegate(Delegate action, GameObject target)
            {
                if (_isPhone)
                {
                    // The start is re-read every frame, so each step lerps from the current
                    // position. The board eases out and lands exactly on the target when time01
                    // reaches 1.
                    Vector3 curpos_ = new Vector3(_rootElements.position.x, _rootElements.position.y, _rootElements.position.z);
                    Vector3 curscale_ = new Vector3(_rootElements.localScale.x, _rootElements.localScale.y, 1f); 
               
                    _rootElements.position = Vector3.Lerp(curpos_, new Vector3(0f, 3.58f, 0f), action.time01);
                    // Phone result placement: board centred at y 3.58 and shrunk to scale 0.505.
                    _rootElements.localScale = Vector3.Lerp(curscale_, new Vector3(0.505f, 0.505f, 1f), action.time01);
                }
                else
                {
                    Vector3 curpos_ = new Vector3(_rootElements.position.x, _rootElements.position.y, _rootElements.position.z);
                    // Tablets use the positions captured at the end of Start, landscape or
                    // portrait by the popup manager's orientation. Only position changes, not
                    // scale.
                    Vector3 e = _popupManager.layoutOrientation == GSPopupManager.Orientation.PadLanscape ? _androidHorizontalVector3 : _androidVerticalVector3;
                    Vector3 mid_ = new Vector3(e.x, e.y, 0); 
                
                    _rootElements.position = Vector3.Lerp(curpos_, mid_, action.time01);
                }

                if (action.completed)
                {
                    // From here PopupAfterReTransform keeps the tablet board at the result
                    // position.
                    _isBoardInResultPlace = true;
                }
            }));

            GSActionHelper.RunAction(gameObject, new Sequence(new Delay(0.5f), new Delegate(ANIMATION_DECK_CTRLS_TIME, delegate(Delegate action, GameObject target)
            {
                // Popup's first animation runs 0.5 s to 0.8 s after this point.
                _popupGameResult.animation1.setter(action.time01);
            })));
            // Buttons appear in pairs: 0 and 1 at 0.7 s, 2 and 3 at 0.8 s, and on tablets 4 and 5
            // at 0.9 s. animationsButtons needs six entries on tablets and four on phones, and
            // each pair plays its own sound.
            GSActionHelper.RunAction(gameObject, new Sequence(new Delay(0.7f), new Delegate(0.2f, delegate(Delegate action, GameObject target)
            {
                _popupGameResult.animationsButtons[0].setter(action.time01);
                _popupGameResult.animationsButtons[1].setter(action.time01);
                if (action.completed)
                {
                    GSUtils.PlaySound("preview_1");
                    AdsManagerOld.potentialNative("gameResultMore");
                }
            })));
            GSActionHelper.RunAction(gameObject, new Sequence(new Delay(0.8f), new Delegate(0.2f, delegate(Delegate action, GameObject target)
            {
                _popupGameResult.animationsButtons[2].setter(action.time01);
                _popupGameResult.animationsButtons[3].setter(action.time01);
                if (action.completed)
                {
                    GSUtils.PlaySound("preview_2");
                }
            })));
            if (!_isPhone)
            {
                GSActionHelper.RunAction(gameObject, new Sequence(new Delay(0.9f), new Delegate(0.2f, delegate(Delegate action, GameObject target)
                {
                    _popupGameResult.animationsButtons[4].setter(action.time01);
                    _popupGameResult.animationsButtons[5].setter(action.time01);
                    if (action.completed)
                    {
                        GSUtils.PlaySound("preview_3");
                    }
                })));
            }

            // At 1.1 s the popup is told its entry animation is done and the final result event is
            // logged.
            GSActionHelper.RunAction(gameObject, new Sequence(new Delay(1.1f), new Delegate(0.0f, delegate(Delegate a, GameObject b)
            {
                _popupGameResult.animationDone();
                TALNOZOEvent.create("gameResult_final").log();
            })));

            // Fills the popup with the next pictures, which may include server icons merged in
            // Update.
            _popupGameResult.setIcons(GameUtils.activeNextPictures);

            // The popup is opened right away, while the timed actions above are still pending.
            _popupManager.popupOpen(_popupGameResult, true);
        }

        /// <summary>
        /// Central button dispatch. On phones, toolbar buttons are ignored while a UGUI popup is
        /// open, but the "tap anywhere" button always works.
        /// </summary>
        public virtual void buttonClick(GSTouchPerformer.IHandler button)
        {
            // The tap-anywhere check comes before the popup gate, so the solved screen can always
            // be left.
            if (button == _btnCompletedTapAny.asHandler)
            {
                StartCoroutine(CoTapAny());
            }
            else if ((!_uguiManager.IsAnyPopupActive() || !_isPhone))
            {
                #region RootControl buttons
                // Only the current root control's buttons are matched, so equal buttons on hidden
                // toolbars never fire.
                if (ContainsButton(ref _currentRootControl.lockButton, button))
                {

                    // Locking disables both pinch modes together, so the board can be neither
                    // zoomed nor panned. "enabled" false means locked.
                    bool enabled = !_pincher.isPanEnabled;
                    // enabled is the new state: pressing an unlocked board gives false, which
                    // locks both pan and zoom.
                    _pincher.isPanEnabled = enabled;
                    _pincher.isZoomEnabled = enabled;

                    if (!enabled)
                    {

                        // Counted only on locking. Unlocking reports the same counter without
                        // incrementing it.
                        _evLockCounter += 1;
                        TALNOZOEvent.create("gameScreen_lockOn")
                            .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                            .param("counter_gs", _evLockCounter)
                            .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                            .param("rotation", GameUtils.activeRotation ? "on" : "off")
                            .log();
                    }
                    else
                    {
                        TALNOZOEvent.create("gameScreen_lockOff")
                            .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                            .param("counter_gs", _evLockCounter)
                            .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                            .param("rotation", GameUtils.activeRotation ? "on" : "off")
                            .log();
                    }

                    // Stops any blink or shake in progress and resets the icon angle before the
                    // new state is drawn.
                    _animationLockButton.cancel();
                    _animationLockButtonZoom.cancel();
                    _currentRootControl.lockButtonSpriteContainer.transform.localEulerAngles = new Vector3(0f, 0f, 0f);

                    // Draws the icon for the new state after the resets above.
                    SetLockButtonState(enabled);
                }
                else if (ContainsButton(ref _currentRootControl.previewButton, button))
                {
                    // true marks a user press, which is logged and counted. Code-triggered closes
                    // pass false.
                    OnClickBtnPreview(true);
                }
                else if (ContainsButton(ref _currentPlatformLayout.edgesButton, button))
                {
                    // Edge filtering is ignored while the preview is shown, because preview
                    // already hides every piece.
                    if (!_isPreview)
                    {
                        if (_isBorders)
                        {
                            TALNOZOEvent.create("gamescreen_edgeOff")
                                .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                                .param("counter_gs", _evEdgesCounter)
                                .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                                .param("rotation", GameUtils.activeRotation ? "on" : "off")
                                .param("type", "manual")
                                .log();
                            
                            GSUtils.PlaySound("edges_out");

                            // Current deck slot positions are recorded before items are re-added,
                            // so AnimateScrollElementsPush can slide them from where they were.
                            SaveScrollElementsPositions();
                            // Random order, so pieces restored to the deck from the filter are
                            // appended in a random order.
                            foreach (PuzzleElement puzzleElement in GameUtils.elementsRandom(_elements))
                            {
                                puzzleElement.fadeIn(0.1f);
                                // Deck pieces that were hidden by the filter (scrollItem null) are
                                // put back into the deck.
                                if (puzzleElement.group_id < 0 && puzzleElement.scrollItem == null)
                                {
                                    ElementMovedInDeck(puzzleElement);
                                }
                            }
                            // Starts the slide from the positions recorded by
                            // SaveScrollElementsPositions.
                            AnimateScrollElementsPush(0, null);
                        }
                        else
                        {
                            _evEdgesCounter += 1;
                            TALNOZOEvent.create("gameScreen_edgeOn")
                                .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                                .param("counter_gs", _evEdgesCounter)
                                .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                                .param("rotation", GameUtils.activeRotation ? "on" : "off")
                                .log();
                            
                            GSUtils.PlaySound("edges_in");
                            // The deck offset is saved here and restored after the items are
                            // removed, so the view does not jump.
                            float off = _scrollDeck.offset;
                           SaveScrollElementsPositions();
                            // Counts how often the filter was turned on. It is saved with every
                            // commit.
                            _borderCounter += 1;
                            var borderElements = new List<PuzzleElement>();
                            foreach (PuzzleElement puzzleElement in _elements)
                            {
                                // Edge pieces stay visible. Non-edge deck pieces are faded and
                                // pulled out of the deck as one batch. Loose board pieces are
                                // faded unless they belong to a group.
                                if (IsBorderContainsElement(puzzleElement))
                                {
                                    continue;
                                }

                                if (puzzleElement.group_id < 0)
                                {
                                    if (puzzleElement.scrollItem != null)
                                    {
                                        puzzleElement.fadeOut(0.1f);
                                        borderElements.Add(puzzleElement);
                                    }
                                }
                                else
                                {
                                    if (puzzleElement.inGroupedCount <= 1)
                                    {
                                        puzzleElement.fadeOut(0.1f);
                                    }
                                }
                            }

                            // false keeps the negative ids and the deck look. When the filter is
                            // switched off, these pieces re-enter the deck through
                            // ElementMovedInDeck, which takes item order from -group_id, so their
                            // old slot order comes back.
                            ElementsMovedFromDeck(borderElements, false);

                            // Cancels any running accent, whose overlays may belong to pieces that
                            // were just faded out.
                            _actionAccent.cancel();
                            AnimateScrollElementsPush(0, null);
                            _scrollDeck.scrollToOffset(off);
                        }
                        // The flag flips only after the branch, so both branches above see the old
                        // state.
                        _isBorders = !_isBorders;
                        _currentPlatformLayout.OnUpdateEdges(_isBorders);
                    }
                }
                else if (ContainsButton(ref _currentRootControl.clearButton, button))
                {
                    // Logs the press and opens the UGUI confirmation. The popup then calls
                    // ClearElements.
                    OnClearButtonPressed(button);
                }
                else if (ContainsButton(ref _currentRootControl.exitButton, button))
                {
                    // Commits the active save before leaving, with the current time and counters.
                    TALNOZOPlugin.talnozoSaveCommitActive(_saveid, _timer, _previewCounter, _borderCounter);
                    // A pending link from the next-pictures source is handed to the plugin before
                    // the main scene loads.
                    if (GameUtils.activeNextPictures.link_name != null)
                    {
                        TALNOZOPlugin.talnozoLinkSet(GameUtils.activeNextPictures.link_name, GameUtils.activeNextPictures.link_value);
                    }
                    TALNOZOEvent.create("gamescreen_exit")
                        .param("id", _spicture_id)
                        .param("rotation", GameUtils.activeRotation ? "on" : "off")
                        .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                        .param("from", GameUtils.activeNextPictures.event_from)
                        .param("continue", _isSave ? "true" : "false")
                        .param("type", _isMystery ? "mystery" : "normal")
                        .param("time_1s", (int) (_timer - _timerStartedAt))
                        .param("category", _event_category)
                        .log();

                    // Loads the main scene with the same arguments as the deep-link handling in
                    // Update.
                    GSSceneLoader.sceneLoad(GameUtils.sceneMain, "1_Load");
                }
                else if (ContainsButton(ref _currentPlatformLayout.moveOutButton, button))
                {
                    // Deck rectangle corners in _rootElements space. A piece whose deck position
                    // lies outside them on an axis gets a random coordinate inside the rectangle
                    // on that axis.
                    Vector3 deckMin = _rootElements.InverseTransformPoint(_scrollDeck.transform.TransformPoint(new Vector3(_scrollDeck.size.x * -0.5f, _scrollDeck.size.y * -0.5f, 0f)));
                    Vector3 deckMax = _rootElements.InverseTransformPoint(_scrollDeck.transform.TransformPoint(new Vector3(_scrollDeck.size.x * 0.5f, _scrollDeck.size.y * 0.5f, 0f)));
                    List<PuzzleElement> movedOut = new List<PuzzleElement>();

                    foreach (PuzzleElement puzzleElement in _elements)
                    {
                        // Only visible deck pieces move out. Pieces hidden by the edge filter keep
                        // their negative ids and are not in movedOut.
                        if (puzzleElement.group_id < 0 && puzzleElement.isVisible)
                        {
                            // Group id 0 marks a loose board piece. Negative ids mark deck order.
                            puzzleElement.group_id = 0;

                            puzzleElement.transform.SetParent(_rootElements, true);
                            puzzleElement.transform.localScale = Vector3.one;
                            puzzleElement.scale = Vector2.one;
                            puzzleElement.touchPerformer.boxSize = puzzleElement.size;
                            puzzleElement.scrollItem = null;
                            movedOut.Add(puzzleElement);
                            Vector3 newPosition = puzzleElement.transform.localPosition;
                            if (newPosition.x < deckMin.x || newPosition.x > deckMax.x)
                            {
                                newPosition.x = UnityEngine.Random.Range(deckMin.x, deckMax.x);
                            }
                            if (newPosition.y < deckMin.y || newPosition.y > deckMax.y)
                            {
                                newPosition.y = UnityEngine.Random.Range(deckMin.y, deckMax.y);
                            }
                            puzzleElement.transform.localPosition = newPosition;
                            // The visual start is near the deck, but the target is a random spot
                            // inside 70% of the board. startAnimation below moves the piece there.
                            puzzleElement.positioned = new Vector2(UnityEngine.Random.Range(-BOARD_HALF_SIZE.x * 0.7f + puzzleElement.size.x * 0.5f, BOARD_HALF_SIZE.x * 0.7f - puzzleElement.size.x * 0.5f), UnityEngine.Random.Range(-BOARD_HALF_SIZE.y * 0.7f + puzzleElement.size.y * 0.5f, BOARD_HALF_SIZE.y * 0.7f - puzzleElement.size.y * 0.5f));
                        }
                        // Cleared for every piece, including hidden deck pieces that already had
                        // no item.
                        puzzleElement.scrollItem = null;
                    }
                    // Depth is reassigned before the animations start, because the moved pieces
                    // now count as board pieces.
                    ReorderElements();

                    foreach (PuzzleElement puzzleElement in movedOut)
                    {
                        // Moves each piece from its deck-edge start to its random target over 0.25
                        // s.
                        puzzleElement.startAnimation(false, 0f, 0.25f);
                    }
                    // The deck is emptied completely. Pieces hidden by the edge filter no longer
                    // have items, but they keep their negative ids, so they can be put back later.
                    _scrollElements.Clear();
                    _scrollDeck.clear();
                    _scrollDeck.scrollToFloatFirstItem();
                    if (_isPhone)
                    {
                        // Phones keep a leading spacer item in the deck, so it is re-added after
                        // clear.
                        _scrollDeck.addInstantiateItem(25.0f * GameUtils.PT);
                    }

                    _evMoveOutCounter += 1;
                    TALNOZOEvent.create("gameScreen_moveOut")
                        .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                        .param("counter_gs", _evMoveOutCounter)
                        .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                        .param("rotation", GameUtils.activeRotation ? "on" : "off")
                        .param("count", movedOut.Count)
                        .log();

                    // Tells the plugin the deck is now empty.
                    TALNOZOPlugin.talnozoAdsSetIsSomeInDeck(false);
                }
                else if (ContainsButton(ref _currentPlatformLayout.btnHideCtrls, button))
                {
                    // Toggles by the last requested direction. 0 (never toggled) or 1 hides, -1
                    // shows, and the two directions are always set together.
                    if (_animationDeckCtrlsNextDirection >= 0)
                    {
                        _animationDeckCtrlsNextDirection = _animationDeckCtrlsDirection = -1;
                        TALNOZOEvent.create("gameScreen_panelOff")
                            .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                            .log();
                    }
                    else
                    {
                        _animationDeckCtrlsNextDirection = _animationDeckCtrlsDirection = 1;
                        TALNOZOEvent.create("gameScreen_panelOn")
                            .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                            .log();
                    }
                }
                else if (ContainsButton(ref _currentRootControl.backgroundButton, button))
                {

                    // Any device not reported as an iPhone takes the tablet background panel path.
                    var isAndroidPad = ! GameUtils.isIphone;

                    GSUtils.PlaySound("tap");

                    if (isAndroidPad)
                    {
                        if (!_uguiManager.IsAndroidBackPopupOpen())
                        {
                            TALNOZOEvent.create("gameScreen_theme_opened").log();
                            _uguiManager.SwitchAndroidPadBackground(true);

                        }
                        else
                        {
                            CloseBackgroundPopupWithAnalytics(false);
                        }
                    }
                    else
                    {
                        if (!_uguiManager.IsPopupActive("background_popup"))
                        {
                            TALNOZOEvent.create("gameScreen_theme_opened").log();
                            _uguiManager.ShowUguiPopup("background_popup");
                        }
                        else
                        {
                            CloseBackgroundPopupWithAnalytics(false);
                        }
                    }
                }
                else if (ContainsButton(ref _currentPlatformLayout.moveInButton, button))
                {
                    // Number of pieces moved in, reported as the event's count.
                    int moveInCount_ = 0;

                    // New deck ids continue after the last deck entry's id. Example: if the last
                    // is -4, added pieces get -5, -6, ... so they land at the end.
                    int deckId = _scrollElements.Count > 0 ? _scrollElements[_scrollElements.Count - 1].group_id : 0;
                    // Auto-activation is suspended while many items are added, then turned back
                    // on.
                    _scrollDeck.autoActivateItems = false;

                    foreach (PuzzleElement puzzleElement in GameUtils.elementsRandom(_elements))
                    {
                        // Only loose, visible, unplaced single pieces move in. Grouped pieces have
                        // positive ids, and border-placed pieces are excluded by isBordered.
                        if (puzzleElement.group_id == 0 && puzzleElement.isVisible && !puzzleElement.isBordered)
                        {
                            // Pre-decrement gives each piece the next slot id before
                            // ElementMovedInDeck reads it as item order.
                            puzzleElement.group_id = --deckId;

                            // Sets up a fresh 0.25 s push animation. The start and end points are
                            // filled in once the piece is in the deck.
                            puzzleElement.scrollTimeAnimated = 0f;
                            puzzleElement.scrollTimeAnimation = 0.25f;
                            puzzleElement.updateScrollItemForAnimation();
                            Vector3 currentPos_ = puzzleElement.transform.position;
                            ElementMovedInDeck(puzzleElement);
                            // After reparenting into the deck the world x and y are restored, so
                            // the push animation starts from the board spot.
                            puzzleElement.transform.position = new Vector3(currentPos_.x, currentPos_.y, puzzleElement.transform.position.z);
                            puzzleElement.scrollPushStartPosition = puzzleElement.transform.localPosition;
                            // Target is the piece's slot. LimitScrollElementPushPosition picks a
                            // random point along the deck when the slot is outside the visible
                            // part.
                            puzzleElement.scrollPushEndPosition = LimitScrollElementPushPosition(puzzleElement, _scrollElements.Count - 1);
                            // Scale animates from the board zoom to the deck scale. Setting scale
                            // to the board zoom first makes the piece look unchanged at the moment
                            // it is re-parented.
                            puzzleElement.scrollPushScale = new Vector2[] { _rootElements.localScale, puzzleElement.scale };
                            puzzleElement.scale = puzzleElement.scrollPushScale[0];
                            
                            moveInCount_ += 1;
                        }
                    }
                    // Auto-activation is restored after the loop, whatever happened in it.
                    _scrollDeck.autoActivateItems = true;

                    _evMoveInCounter += 1;
                    TALNOZOEvent.create("gameScreen_moveIn")
                        .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                        .param("counter_gs", _evMoveInCounter)
                        .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                        .param("rotation", GameUtils.activeRotation ? "on" : "off")
                        .param("count", moveInCount_)
                        .log();

                    // Reports whether any piece is now in the deck.
                    TALNOZOPlugin.talnozoAdsSetIsSomeInDeck(_scrollElements.Count > 0);
                }
                #endregion

                else if (ContainsButton(ref _currentRootControl.hintButton, button))
                {
                    // On phones an open UGUI popup blocks hints. The outer gate in buttonClick
                    // already checks this, so here it is a second guard.
                    if (_uguiManager.IsAnyPopupActive() && _isPhone)
                    {
                        return;
                    }
                    bool showsAd_ = false;

                    // Without hints, a rewarded ad is offered when one is ready; otherwise a
                    // negative sound plays. No hint is consumed in either case.
                    if (_hintsCount <= 0 &&
                        !showsAd_ &&
                        !AdsManagerOld.adsRemoved)
                    {
                        // A ready ad is shown and no hint is consumed now. Hints arrive later
                        // through OnShouldRewardDelegate.
                        var adReady = AdsManagerOld.shared.rewardedReady("game_hint");
                        if (adReady || showsAd_)
                        {
                            TALNOZOEvent.create("gameScreen_hint_add")
                                .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                                .param("counter_gs", _evHintCounter)
                                .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                                .param("rotation", GameUtils.activeRotation ? "on" : "off")
                                .param("counter_puzzle", _hintsUsed)
                                .param("hints", (EBRJson.settings("/hints_per_rewarded")).asInt)
                                .log();

                            // Shows the ad for the "game_hint" placement. The reward comes back
                            // through the callbacks registered for this screen.
                            AdsManagerOld.shared.rewardedShow("game_hint");
                        }
                        else
                        {
                            GSUtils.PlaySound("negative");
                            TALNOZOEvent.create("gameScreen_hint_zero")
                                .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                                .param("counter_gs", _evHintCounter)
                                .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                                .param("rotation", GameUtils.activeRotation ? "on" : "off")
                                .param("counter_puzzle", _hintsUsed)
                                .log();
                        }
                    }
                    else
                    {
                        // This branch also runs with ads removed and a zero balance, because the
                        // outer if requires ads not removed.
                        GSUtils.PlaySound("hint");
                        if (_isPreview)
                        {
                            // Preview is closed first, because it has faded out every piece.
                            OnClickBtnPreview(false);
                        }

                        // Hint candidates ranked by order1: loose board pieces (1), then visible
                        // groups by size, then deck pieces (10001) and hidden pieces (10002).
                        // Random order2 breaks ties. The first connectable pair in this order
                        // becomes the hint.
                        var hintElements = new List<HintElement>();
                        foreach (PuzzleElement puzzleElement in _elements)
                        {
                            // Order 1: loose visible board pieces come first.
                            if (puzzleElement.group_id == 0 && puzzleElement.isVisible)
                            {
                                HintElement he = new HintElement();
                                he.order1 = 1;
                                he.element = puzzleElement;
                                hintElements.Add(he);
                            }
                        }
                        // Groups are ranked by piece count, so small groups come before large
                        // ones. An empty group, or one whose first member is hidden, is skipped.
                        foreach (ElementsGroup elementsGroup in _joinedGroups)
                        {
                            if (elementsGroup.Count <= 0 || !elementsGroup[0].isVisible)
                                continue;

                            HintElement he = new HintElement();
                            he.order1 = elementsGroup.Count;
                            he.group = elementsGroup;
                            hintElements.Add(he);
                        }

                        // Pieces in the deck or hidden come last, each with its own 10001 or 10002
                        // rank.
                        foreach (PuzzleElement puzzleElement in _elements)
                        {
                            if (puzzleElement.group_id < 0 || !puzzleElement.isVisible)
                            {
                                HintElement he = new HintElement();
                                he.order1 = 10000 + (puzzleElement.isVisible ? 1 : 2);
                                he.element = puzzleElement;
                                hintElements.Add(he);
                            }
                        }

                        foreach (HintElement he in hintElements)
                        {
                            he.order2 = TALNOZOPlugin.talnozoRandom(0);
                        }
                        hintElements.Sort(delegate (HintElement a, HintElement b)
                        {
                            // Ascending order1, then order2.
                            return a.order1 != b.order1 ? a.order1 - b.order1 : a.order2 - b.order2;
                        });
                        ElementsGroup hintGroup = null;

                        // Tries every pair (i, j) with j after i in sorted order and stops at the
                        // first pair the type checks below accept, so earlier-ranked candidates
                        // are always preferred.
                        for (int i = 0; i < hintElements.Count; i++)
                        {
                            for (int j = i + 1; j < hintElements.Count; j++)
                            {
                                HintElement a = hintElements[i];
                                HintElement b = hintElements[j];
                                if (a.element != null && b.element != null)
                                {
                                    if (a.element.isConnectableTo(b.element))
                                    {
                                        // Two single pieces that fit form a new group.
                                        hintGroup = new ElementsGroup();
                                        hintGroup.Add(a.element);
                                        hintGroup.Add(b.element);
                                        hintGroup.groupId = _groupId++;
                                        _joinedGroups.Add(hintGroup);
                                    }
                                }
                                else if ((a.element != null && b.group != null) || (b.element != null && a.group != null))
                                {
                                    // Picks out which side of the pair is the piece and which is
                                    // the group.
                                    PuzzleElement e = a.element != null ? a.element : b.element;
                                    ElementsGroup g = a.group != null ? a.group : b.group;
                                    foreach (PuzzleElement element_ in g)
                                    {
                                        if (element_.isConnectableTo(e))
                                        {
                                            // Piece plus group: the new group holds only the loose
                                            // piece. Snapping it to its solved spot lets the join
                                            // pass attach it to the group.
                                            hintGroup = new ElementsGroup();
                                            hintGroup.Add(e);
                                            hintGroup.groupId = _groupId++;
                                            _joinedGroups.Add(hintGroup);
                                            break;
                                        }
                                    }
                                }
                                else if(a.group != null && b.group != null)
                                {
                                    // Lets the inner break also stop the outer loop once a pair of
                                    // connectable members is found.
                                    bool hasIntersection = false;
                                    foreach (PuzzleElement element_ in a.group)
                                    {
                                        foreach (PuzzleElement element_2 in b.group)
                                        {
                                            if (element_.isConnectableTo(element_2))
                                            {
                                                // Two groups that fit are merged into a.group, and
                                                // b.group is dropped from the list.
                                                hintGroup = a.group;
                                                hintGroup.AddRange(b.group);
                                                _joinedGroups.Remove(b.group);
                                                hasIntersection = true;
                                                break;
                                            }
                                        }
                                        if (hasIntersection)
                                            break;
                                    }
                                }

                                if (hintGroup != null)
                                {
                                    break;
                                }
                            }
                            if (hintGroup != null)
                            {
                                break;
                            }
                        }
                        if (hintGroup != null)
                        {
                            // The DraggingPuzzleGroupTransformed call below passes allowLimit
                            // false, which skips its own flagSkipDistance reset, so the reset is
                            // done here.
                            foreach (PuzzleElement element_ in _elements)
                            {
                                // Skip flags are reset on every piece before only the hinted
                                // pieces are marked.
                                element_.flagSkipDistance = 0;
                            }
                            // Every hinted piece is made visible, pulled out of the deck if
                            // needed, given the hint group's id and count, and animated to its
                            // solved spot.
                            foreach (PuzzleElement puzzleElement in hintGroup)
                            {
                                if (!puzzleElement.isVisible)
                                {
                                    puzzleElement.fadeIn(0.25f);
                                }
                                // Deck pieces need extra steps, because their transform is still
                                // under a deck item.
                                if (puzzleElement.group_id < 0)
                                {
                                    if (puzzleElement.scrollItem == null)
                                    {
                                        ElementMovedInDeck(puzzleElement);
                                    }
                                    // Deck pieces must go through the deck first, even when hidden
                                    // with no item, so ElementMovedFromDeck can find and remove
                                    // them. They are then clamped inside the deck rectangle to
                                    // animate from there.
                                    ElementMovedFromDeck(puzzleElement, true, true);
                                    Vector3 topLeft = _rootElements.InverseTransformPoint(_scrollDeck.transform.TransformPoint(new Vector3(_scrollDeck.size.x * -0.5f, _scrollDeck.size.y * -0.5f, 0f)));
                                    Vector3 bottomRight = _rootElements.InverseTransformPoint(_scrollDeck.transform.TransformPoint(new Vector3(_scrollDeck.size.x * 0.5f, _scrollDeck.size.y * 0.5f, 0f)));
                                    puzzleElement.transform.localPosition = new Vector3(Mathf.Clamp(puzzleElement.transform.localPosition.x, topLeft.x, bottomRight.x), Mathf.Clamp(puzzleElement.transform.localPosition.y, topLeft.y, bottomRight.y), puzzleElement.transform.localPosition.z);
                                }
                                puzzleElement.group_id = hintGroup.groupId;
                                puzzleElement.inGroupedCount = hintGroup.Count;
                                // Hinted pieces are forced upright at their solved location
                                // (maskOffset), which guarantees the join test connects them.
                                puzzleElement.rotation = PuzzleElement.Rotation.Up;
                                puzzleElement.positioned = puzzleElement.maskOffset;
                                puzzleElement.flagSkipDistance = 1;
                                puzzleElement.startAnimation(true, 0.15f, 0.15f);
                            }
                            // The hint group is then resolved like a drop. allowLimit false skips
                            // the board clamp, and isFromHint true suppresses the match, in-place
                            // and drag-out events.
                            _draggingGroup = hintGroup;
                            DraggingPuzzleGroupTransformed(true, false, 0.25f, true);
                            
                            if (!_wasCompleted)
                            {
                                // Re-centres the board and, after pieces left the deck, scrolls
                                // the deck back if its end is now inside the visible area.
                                CenterZoom(true);
                                switch (_scrollDeck.direction)
                                {
                                    case GSScrollCtrl.enDirection.FloatX:
                                        {
                                            // Scrolls the deck back when its content no longer
                                            // fills the visible size.
                                            if (_scrollDeck.moverPosition < _scrollDeck.size.x - _scrollDeck.activeSize)
                                            {
                                                _scrollDeck.scrollToPosition(_scrollDeck.moverPosition, true);
                                            }
                                            break;
                                        }
                                    case GSScrollCtrl.enDirection.FloatY:
                                        {
                                            if (_scrollDeck.moverPosition > _scrollDeck.activeSize - _scrollDeck.size.y)
                                            {
                                                _scrollDeck.scrollToPosition(_scrollDeck.moverPosition, true);
                                            }
                                            break;
                                        }
                                }
                            }

                            // The balance is written both globally and into the save, as in
                            // OnShouldRewardDelegate.
                            _hintsCount -= 1;
                            _hintsUsed += 1;
                            TALNOZOPlugin.talnozoSettingsSetInt("hints_count", (uint)_hintsCount);
                            TALNOZOPlugin.talnozoSaveSetHintsCount(_saveid, _hintsCount, _hintsUsed);
                            if (!_wasCompleted)
                            {
                                // Caches the next rewarded ad unless a subscription is bought. It
                                // is skipped once solved.
                                if (!PuzzlesAbSubscriptionManager.IsSubsBought)
                                    AdsManagerOld.shared.rewardedCache();
                            }

                            UpdateHintsBadge();

                            if (!_wasCompleted)
                            {
                                // A solve deletes the save inside DraggingPuzzleGroupTransformed,
                                // so saving is skipped then.
                                SaveElementsState();
                            }

                            _evHintCounter += 1;
                            TALNOZOEvent.create("gameScreen_hint")
                                .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                                .param("counter_gs", _evHintCounter)
                                .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                                .param("rotation", GameUtils.activeRotation ? "on" : "off")
                                .param("hints", _hintsCount + 1)
                                .param("counter_puzzle", _hintsUsed)
                                .log();
                        }
                        else if (!IsPuzzleCompleted())
                        {
                            // No connectable pair on an unsolved board is logged as an error.
                            // Nothing is consumed.
                            Debug.LogError("CODE ERROR: hints algo failed");
                        }
                    }
                }
                else if (_popupGameResult.buttonClick(button))
                {
                }
                else if (_popupPopover.buttonClick(button))
                {
                }
                else if (_popupGameSettings.buttonClick(button))
                {
                }
                else
                {
                    // Anything still unhandled must be a GSButton with an "ltype" value. "clear"
                    // runs the inline clear.
                    GSButton key_ = button as GSButton;
                    if (key_ != null)
                    {
                        string ltype = key_.valueof<string>("ltype", "");
                        if (ltype == "clear")
                        {
                            // Counts the pieces pushed, which picks the sound and is reported in
                            // the event.
                            int moveCount = 0;
                            foreach (PuzzleElement puzzleElement in _elements)
                            {
                                if (puzzleElement.isVisible && !puzzleElement.isBordered && puzzleElement.inGroupedCount <= 1 && puzzleElement.group_id >= 0)
                                {
                                    // Pushes loose, unplaced pieces that overlap the board
                                    // outward. Two GameUtils.intersectBox results are blended, one
                                    // from the board box grown by the piece's half size and one
                                    // from the ±25 area shrunk by it, with the second call's t
                                    // scaled by 0.4. Border-placed and grouped pieces are left
                                    // alone.
                                    Vector2 halfSize = puzzleElement.rotatedSize;
                                    halfSize *= 0.5f;
                                    // Overlap test of the piece's rotated box against the board
                                    // rectangle. A piece touching it on both axes counts.
                                    if (puzzleElement.positioned.x + halfSize.x >= _minBoardPosition.x && puzzleElement.positioned.x - halfSize.x <= _maxBoardPosition.x && puzzleElement.positioned.y + halfSize.y >= _minBoardPosition.y && puzzleElement.positioned.y - halfSize.y <= _maxBoardPosition.y)
                                    {
                                        float t;
                                        Vector2 pos1 = GameUtils.intersectBox(_minBoardPosition - halfSize, _maxBoardPosition + halfSize, puzzleElement.positioned, out t);
                                        Vector2 pos2 = GameUtils.intersectBox(-BOARD_HALF_SIZE + halfSize, BOARD_HALF_SIZE - halfSize, puzzleElement.positioned, out t);
                                        t *= 0.4f;
                                        puzzleElement.positioned = Vector2.Lerp(pos1, pos2, t);
                                        puzzleElement.startAnimation(false, 0f, 0.25f);
                                        moveCount += 1;
                                    }
                                }
                            }
                            // Five or more moved pieces play the long sound. Nothing plays when
                            // none moved.
                            if (moveCount >= 5)
                            {
                                GSUtils.PlaySound("clear_long");
                            }
                            else if (moveCount > 0)
                            {
                                GSUtils.PlaySound("clear_short");
                            }
                            // Saved even when nothing moved.
                            SaveElementsState();

                            _evClearConfirmCounter += 1;
                            TALNOZOEvent.create("gameScreen_clear_confirm")
                                .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                                .param("counter_gs", _evClearConfirmCounter)
                                .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                                .param("rotation", GameUtils.activeRotation ? "on" : "off")
                                .param("count", moveCount)
                                .log();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same clear as the "clear" ltype button, with a longer 0.35 s animation. The UGUI
        /// clear popup calls it.
        /// </summary>
        public void ClearElements()
        {
            // Number of pieces pushed off the board. It picks the sound and is reported in the
            // event.
            int moveCount = 0;
            foreach (PuzzleElement puzzleElement in _elements)
            {
                // Same filter as the inline clear: visible, not placed on the border, not in a
                // group, and not in the deck.
                if (puzzleElement.isVisible && !puzzleElement.isBordered && puzzleElement.inGroupedCount <= 1 && puzzleElement.group_id >= 0)
                {
                    Vector2 halfSize = puzzleElement.rotatedSize;
                    halfSize *= 0.5f;
                    // Same overlap test against the board rectangle as the inline clear.
                    if (puzzleElement.positioned.x + halfSize.x >= _minBoardPosition.x && puzzleElement.positioned.x - halfSize.x <= _maxBoardPosition.x && puzzleElement.positioned.y + halfSize.y >= _minBoardPosition.y && puzzleElement.positioned.y - halfSize.y <= _maxBoardPosition.y)
                    {
                        float t;
                        Vector2 pos1 = GameUtils.intersectBox(_minBoardPosition - halfSize, _maxBoardPosition + halfSize, puzzleElement.positioned, out t);
                        Vector2 pos2 = GameUtils.intersectBox(-BOARD_HALF_SIZE + halfSize, BOARD_HALF_SIZE - halfSize, puzzleElement.positioned, out t);
                        t *= 0.4f;
                        puzzleElement.positioned = Vector2.Lerp(pos1, pos2, t);
                        // 0.35 s animation, against 0.25 s in the inline clear.
                        puzzleElement.startAnimation(false, 0f, 0.35f);
                        moveCount += 1;
                    }
                }
            }
            if (moveCount >= 5)
            {
                GSUtils.PlaySound("clear_long");
            }
            else if (moveCount > 0)
            {
                GSUtils.PlaySound("clear_short");
            }
            SaveElementsState();
            
            _evClearConfirmCounter += 1;
            TALNOZOEvent.create("gameScreen_clear_confirm")
                .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                .param("counter_gs", _evClearConfirmCounter)
                .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                .param("rotation", GameUtils.activeRotation ? "on" : "off")
                .param("count", moveCount)
                .log();
        }

        /// <summary>
        /// Opens the confirmation only. The move happens when the popup calls ClearElements.
        /// </summary>
        public void OnClearButtonPressed(GSTouchPerformer.IHandler button)
        {
            _evClearCounter += 1;
            TALNOZOEvent.create("gameScreen_clear")
                .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                .param("counter_gs", _evClearCounter)
                .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                .param("rotation", GameUtils.activeRotation ? "on" : "off")
                .log();

            GSUtils.PlaySound("tap");
            _uguiManager.ShowUguiPopup("clear_popup");
        }

        /// <summary>
        /// Closes a UGUI popup by name for callers outside this class.
        /// </summary>
        public void ClosePopup(string name)
        {
            _uguiManager.HideUguiPopup(name);
        }

        /// <summary>
        /// false hides the UGUI background popup, true closes the tablet background panel. Both
        /// then log whether the theme changed.
        /// </summary>
        public void CloseBackgroundPopupWithAnalytics(bool isAndroidPad = false)
        {
            if (!isAndroidPad)
            {
                _uguiManager.HideUguiPopup("background_popup");
            }
            else
            {
                _uguiManager.SwitchAndroidPadBackground(false);
            }

            // The saved theme number is compared with the one active when the popup opened, so
            // "changed" reflects the whole visit.
            bool didChange = !(_currentThemeNumber == PlayerPrefs.GetInt("background_number"));
            TALNOZOEvent.create("gameScreen_theme_closed").param("changed", didChange ? "yes" : "no").log();
            if (didChange)
            {
                TALNOZOEvent.create("theme_changed").param("new_theme", PlayerPrefs.GetInt("background_number") + 1).param("old_theme", _currentThemeNumber + 1).log();
            }
            // Takes the stored theme as current, so the next visit compares against it.
            _currentThemeNumber = PlayerPrefs.GetInt("background_number");
        }

        /// <summary>
        /// Board touch routing. Returning true claims the touch for the pinch or the selection.
        /// </summary>
        public bool touchBegan(GSTouchPerformer touchPerformer, GSTouch touch, ReadOnlyCollection<GSTouchPerformer> casted)
        {
            // Board-level press. It cancels the idle accent when allowed, then takes the touch for
            // a selection move or for the pincher.
            if (touchPerformer == _mainTouchPerformer)
            {
                if (_accentCanCancel)
                {
                    _actionAccent.cancel();
                }

                if (_draggingGroup != null)
                {
                    // A drag still in progress hands its pieces' touches to the board performer.
                    foreach (PuzzleElement puzzleElement in _draggingGroup)
                    {
                        // Each dragged piece's touch is moved to the board performer, so the new
                        // touch is seen as board input instead of continuing the drag.
                        GSTouchManager.shared.reassign(null, puzzleElement, _mainTouchPerformer);
                    }
                }

                // After a region selection, the next board touch moves every selected piece. Start
                // positions are recorded so moves are computed as offsets.
                if (_selectionRegionTouchMode == SelectionRegionTouchModes.WaitForMove)
                {
                    // WaitForMove to Move: the next board touch now drags the selection instead of
                    // panning.
                    _selectionRegionTouchMode = SelectionRegionTouchModes.Move;
                    UpdateRegionSelectionTips();
                    foreach (PuzzleElement puzzleElement in _elements)
                    {
                        if (puzzleElement.inSelection)
                        {
                            puzzleElement.isActiveTouchMoving = true;
                            puzzleElement.dragStartPosition = puzzleElement.transform.localPosition;
                        }
                    }
                    // Claims the touch, so the pincher never sees it.
                    return true;
                }
                if (_selectionRegionTouchMode == SelectionRegionTouchModes.None)
                {
                    if (_routineRegionSelection != null)
                    {
                        StopCoroutine(_routineRegionSelection);
                        _routineRegionSelection = null;
                    }
                    // The pincher decides whether it accepts the touch. If it does not, and no tip
                    // mode is on, the method returns false below.
                    if (_isModeTipGroupSelection || _pincher.touchBegan(touch))
                    {
                        // Stops a running CenterZoom on _rootElements, so the finger takes over
                        // without a fight.
                        GSActionHelper.StopAllActions(_rootElements.gameObject);
                        _animateLockButton = false;
                        // Single touch on a locked board: if it lands within 1.2x of a loose
                        // piece's touch box, the lock icon blinks on release, hinting that the
                        // board is locked.
                        if (casted.Count <= 1)
                        {
                            // enabled is true when the board is locked. The check only runs when
                            // the lock blink may be wanted.
                            bool enabled = !_pincher.isPanEnabled;
                            if (!enabled)
                            {
                                // World position where the touch began. Each piece converts it to
                                // local space for its own touch box test.
                                Vector3 wp = touch.beganPositionWorld(null);
                                foreach (PuzzleElement puzzleElement in _elements)
                                {
                                    Vector3 localPos = puzzleElement.transform.InverseTransformPoint(wp);
                                    if (!puzzleElement.isBordered && puzzleElement.touchPerformer.isInTouchRegion(localPos, 1.2f))
                                    {
                                        _animateLockButton = true;
                                        break;
                                    }
                                }
                            }
                        }

                        if (GSTouchManager.shared.touchesCount == 0 && !IsPuzzleCompleted())
                        {
                            _routineRegionSelection = StartCoroutine(CoDelayTouchMode(touch));
                        }

                        // The pincher accepted the touch, so it is claimed.
                        return true;
                    }
                }
            }
            else
            {
                // A selection touch starts a new rectangle only when no other selection step is
                // active.
                if (touchPerformer == _touchPerformerSelection && _selectionRegionTouchMode == SelectionRegionTouchModes.None)
                {
                    _selectionRegionTouchMode = SelectionRegionTouchModes.Selection;
                    // The start point in board-local space. Both corners start here, so the first
                    // redraw has an empty rectangle.
                    _selectionFrom = _rootElements.InverseTransformPoint(touch.positionWorld(null));
                    _selectionTo = _selectionFrom;
                    OnSelectionRegionUpdated();
                    UpdateRegionSelectionTips();
                    return true;
                }
            }

            // Unclaimed touches fall through to other performers.
            return false;
        }

        /// <summary>
        /// Fits the whole board into _layoutInitPlace. The scale factor is the available size
        /// divided by the board's smaller side, then multiplied per orientation. The position comes
        /// from per-device offsets that differ by whether banners are shown.
        /// </summary>
        private void CenterZoom(bool animated)
        {
            // The init place's corners in world space are found from its size and anchor point, as
            // in GetBoardLocation.
            Vector2 dAnchorPointActual = _layoutInitPlace.dAnchorPoint.getActual();
            Vector3 pointA = _layoutInitPlace.transform.TransformPoint(-_layoutInitPlace.cwidth * dAnchorPointActual.x, -_layoutInitPlace.cheight * dAnchorPointActual.y, 0f);
            Vector3 pointB = _layoutInitPlace.transform.TransformPoint(_layoutInitPlace.cwidth * (1f - dAnchorPointActual.x), _layoutInitPlace.cheight * (1f - dAnchorPointActual.y), 0f);

            // Height is halved. Example: a 10 x 16 area gives min(10, 8) = 8, and on a portrait
            // tablet 8 x 1.35 = 10.8, so a 20-unit board gets scale 10.8 / 20 = 0.54.
            float scaleValue = Mathf.Min(pointB.x - pointA.x, (pointB.y - pointA.y)/2f);
            // The board's smaller side. Scale is scaleValue divided by it, as in the completion
            // placement.
            float boardSize = Mathf.Min(_maxBoardPosition.x - _minBoardPosition.x, _maxBoardPosition.y - _minBoardPosition.y);

            Vector2 position;

            if (GSPopupManager.shared.layoutOrientation == GSPopupManager.Orientation.PadPortrait)
            {
                scaleValue *= 1.35f;
                
                position = AdsManagerOld.adsRemoved ? _ipadPortNoBanner : _ipadPortBanner;
            }
            else if (GSPopupManager.shared.layoutOrientation == GSPopupManager.Orientation.PadLanscape)
            {
                scaleValue *= 1.6f;
                
                position = AdsManagerOld.adsRemoved ? _ipadLandscapeNoBanner : _ipadLandscapeBanner;
            }
            else if (GSPopupManager.shared.layoutOrientation == GSPopupManager.Orientation.PhonePortrait)
            {
                scaleValue *= 1.25f;
                
                position = _isPhoneX ? (AdsManagerOld.adsRemoved ? _iphonexVertNoBanner : _iphonexVertBanner) : (AdsManagerOld.adsRemoved ? _iphoneVertNoBanner : _iphoneVertBanner);
            }
            else if (!_isPhone)
            {
                position = AdsManagerOld.adsRemoved ? _ipadPortNoBanner : _ipadPortBanner;
            }
            else
            {
                scaleValue *= 1.25f;
                
                position = _isPhoneX ? (AdsManagerOld.adsRemoved ? _iphonexVertNoBanner : _iphonexVertBanner) : (AdsManagerOld.adsRemoved ? _iphoneVertNoBanner : _iphoneVertBanner);
            }

          
            if (animated)
            {
                // Spawn runs the move and the scale together, both 0.25 s. The pincher's stored
                // state is not refreshed on this path.
                GSActionHelper.RunAction(_rootElements.gameObject, new Spawn(new GSAction.Action[]{
                    new Position(0.25f, GSAction.DirectionMode.Absolute, GSUtils.vec3z(position, _rootElements.transform.localPosition.z), true),
                    new Scale(0.25f, GSAction.DirectionMode.Absolute, new Vector3(scaleValue / boardSize, scaleValue / boardSize, 1.0f))
                }));
            }
            else
            {
                // The non-animated path sets the pinch transform directly and refreshes the
                // pincher, so its own stored state matches.
                _pincher.transformPinch.localScale = new Vector3(scaleValue / boardSize, scaleValue / boardSize, 1f);
                _pincher.transformPinch.position = GSUtils.vec3z(position, 0);
                _pincher.refresh();
            }
        }

        private void OnClickBtnPreview(bool user)
        {
            // The deck's layout transform is faded and paused together with the pieces.
            Transform deckTransform = _currentPlatformLayout.layoutDeck.transform;
            if (_isPreview)
            {
                if (user)
                {
                    TALNOZOEvent.create("gameScreen_previewOff")
                        .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                        .param("counter_gs", _evPreviewCounter)
                        .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                        .param("rotation", GameUtils.activeRotation ? "on" : "off")
                        .log();
                }

                // Records deck slot positions before pieces are re-added, so the push animation
                // starts from them.
                SaveScrollElementsPositions();
                // Hiding the preview fades back only what the edge filter allows: everything when
                // the filter is off, otherwise edge pieces and grouped pieces.
                foreach (PuzzleElement puzzleElement in GameUtils.elementsDeckSorted(_elements))
                {
                    if (!_isBorders || IsBorderContainsElement(puzzleElement) || puzzleElement.inGroupedCount > 1)
                    {
                        puzzleElement.fadeIn(0.25f);
                        if (puzzleElement.group_id < 0 && puzzleElement.scrollItem == null)
                        {
                            ElementMovedInDeck(puzzleElement);
                        }
                    }
                }
                // The deck fades back in over 0.25 s and becomes interactive again.
                GSActionHelper.RunAction(deckTransform.gameObject, new FadeMeshWithChildren(0.25f, 0f, 1f, true));
                GSPauseObject.resume(deckTransform.transform);
                // Starts the hide fade and cancels a running show, so the two never run at once.
                _actionPreviewHide.reinit(null);
                _actionPreviewShow.cancel();
                AnimateScrollElementsPush(0, null);
            }
            else
            {
                if (user)
                {
                    _previewCounter += 1;
                    _evPreviewCounter += 1;

                    TALNOZOEvent.create("gameScreen_previewOn")
                        .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                        .param("counter_gs", _evPreviewCounter)
                        .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                        .param("rotation", GameUtils.activeRotation ? "on" : "off")
                        .log();
                }

                // Every piece fades out, deck pieces included. Hiding the preview fades them back,
                // respecting the edge filter.
                foreach (PuzzleElement puzzleElement in _elements)
                {
                    puzzleElement.fadeOut(0.25f);
                }
                GSActionHelper.RunAction(deckTransform.gameObject, new FadeMeshWithChildren(0.25f, 1f, 0f, true));
                // Pausing the deck stops its interaction while the preview is up.
                GSPauseObject.pause(deckTransform.transform);
                _actionPreviewShow.reinit(null);
                _actionPreviewHide.cancel();
                // After completion the board has its own placement, so no re-centring.
                if (!IsPuzzleCompleted())
                {
                    CenterZoom(true);
                }
            }
            // Flipped after both branches, so each branch sees the old state.
            _isPreview = !_isPreview;
            var btn_ = _currentRootControl.previewButton;
            // Green means preview on, grey means off. The pressed colour is the same at half
            // alpha.
            btn_.colorUnPressed = (_isPreview) ? new Color(44.0f / 255, 199.0f / 255, 113.0f / 255, 1.0f) : new Color(160.0f / 255, 160.0f / 255, 160.0f / 255, 1.0f);
            btn_.colorPressed = (_isPreview) ? new Color(44.0f / 255, 199.0f / 255, 113.0f / 255, 0.5f) : new Color(160.0f / 255, 160.0f / 255, 160.0f / 255, 0.5f);
            // Applies the new colours at once, even while the button is pressed.
            btn_.button.refreshPressed();
        }

        /// <summary>
        /// Drags the selection, drives the pincher, or stretches the selection rectangle, depending
        /// on the performer and the selection mode.
        /// </summary>
        public void touchMoved(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast)
        {
            if (touchPerformer == _mainTouchPerformer)
            {
                if (_selectionRegionTouchMode == SelectionRegionTouchModes.Move)
                {
                    // Offset of the finger from where this touch began, in world units. Each piece
                    // adds it to its dragStartPosition.
                    Vector2 offset = touch.positionWorld(null) - touch.beganPositionWorld(null);
                    foreach (PuzzleElement puzzleElement in _elements)
                    {
                        if (puzzleElement.inSelection)
                        {
                            // World finger offset is divided by the board scale to get local
                            // units. Example: at scale 0.5, a 1-unit finger move shifts the piece
                            // 2 units.
                            Vector3 l = puzzleElement.dragStartPosition + new Vector3(offset.x / _rootElements.localScale.x, offset.y / _rootElements.localScale.y, 0f);
                            l.z = puzzleElement.transform.localPosition.z;
                            puzzleElement.transform.localPosition = l;
                            puzzleElement.positioned = l;
                        }
                    }
                }
                else
                {
                    // All other board touch moves go to the pincher.
                    _pincher.touchMoved(touch);
                }
            }
            else
            {
                if (touchPerformer == _touchPerformerSelection)
                {
                    // The moving corner in board-local space. The redraw re-tests every piece
                    // against the new rectangle.
                    _selectionTo = _rootElements.InverseTransformPoint(touch.positionWorld(null));
                    OnSelectionRegionUpdated();
                }
            }
        }

        /// <summary>
        /// Resolves a selection move, finishes a rectangle, or passes the touch to the pincher,
        /// then may restart the idle accent.
        /// </summary>
        public void touchEnded(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast)
        {
            // Any pending delay coroutine is stopped when a touch ends.
            if (_routineRegionSelection != null)
            {
                StopCoroutine(_routineRegionSelection);
                _routineRegionSelection = null;
            }

            if (touchPerformer == _mainTouchPerformer)
            {
                if (_selectionRegionTouchMode == SelectionRegionTouchModes.Move)
                {
                    // LimitDraggingPuzzleGroupOnBoard(true) returns true when no correction was
                    // needed. Pieces are animated only when it pulled them back onto the board.
                    bool animateAction = !LimitDraggingPuzzleGroupOnBoard(true);
                    foreach (PuzzleElement puzzleElement in _elements)
                    {
                        if (puzzleElement.inSelection)
                        {
                            if (animateAction)
                            {
                                puzzleElement.startAnimation(false, 0f, 0.35f);
                            }
                            // Clears the drag flag and the selection on every selected piece,
                            // whether or not it was animated.
                            puzzleElement.isActiveTouchMoving = false;
                            puzzleElement.inSelection = false;
                        }
                    }
                    _selectionRegionTouchMode = SelectionRegionTouchModes.None;
                    _isModeTipGroupSelection = false;
                    // Selection moves never join pieces. They only re-order depth and save.
                    UpdateBannerGameEnd();
                    UpdateRegionSelectionTips();
                    _selectionRectangle.gameObject.SetActive(false);
                    ReorderElements();
                    SaveElementsState();
                }
                else
                {
                    // The pincher gets the end of every board touch outside a selection move.
                    _pincher.touchEnded(touch);
                    if (_animateLockButton)
                    {
                        // Blinks the lock icon only when the press began on a piece and the board
                        // is still locked at release.
                        bool enabled = !_pincher.isPanEnabled;
                        if (!enabled)
                        {
                            _animationLockButton.reinit(null);
                        }
                    }
                }
            }
            else
            {
                if (touchPerformer == _touchPerformerSelection)
                {
                    // Checks whether the rectangle caught any piece.
                    bool selected = false;
                    foreach (PuzzleElement puzzleElement in _elements)
                    {
                        if (puzzleElement.inSelection)
                        {
                            selected = true;
                            break;
                        }
                    }
                    // A non-empty selection waits for a move touch. The rectangle is redrawn
                    // without a cut-out. An empty selection ends the mode.
                    if (selected)
                    {
                        _selectionRectangle.updateMesh(new Vector2(-BOARD_HALF_SIZE.x, BOARD_HALF_SIZE.y), new Vector2(BOARD_HALF_SIZE.x, -BOARD_HALF_SIZE.y), Vector2.zero, Vector2.zero);
                        _selectionRegionTouchMode = SelectionRegionTouchModes.WaitForMove;
                        UpdateRegionSelectionTips();
                    }
                    else
                    {
                        _selectionRegionTouchMode = SelectionRegionTouchModes.None;
                        UpdateRegionSelectionTips();
                        _selectionRectangle.gameObject.SetActive(false);
                    }
                }
            }
            // Restarts the 3 s idle accent once at most one touch remains and no accent cycle is
            // running.
            if (GSTouchManager.shared.touchesCount <= 1 && (_actionAccent.completed || !_actionAccent.inited))
            {
                _actionAccent.reinit(null);
            }
        }

        /// <summary>
        /// Touches are never duplicated to the same performer. Duplication to another performer is
        /// refused only when neither end is a piece or this screen.
        /// </summary>
        public void touchDuplicate(GSTouchPerformer from, GSTouchPerformer to, GSTouchPerformer.enTouchDuplicate mode, ref bool canDuplicate)
        {
            // Decides whether a touch may be shared with a second performer.
            switch (mode)
            {
                case GSTouchPerformer.enTouchDuplicate.Same:
                    canDuplicate = false;
                    break;
                case GSTouchPerformer.enTouchDuplicate.Other:
                    // from and to must both be something other than a piece or this screen for
                    // duplication to be refused. Null counts as neither.
                    if (from == null || (!(from.handler is PuzzleElement) && from.handler != this))
                    {
                        if (to == null || (!(to.handler is PuzzleElement) && to.handler != this))
                        {
                            canDuplicate = false;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// The popup manager uses this screen's own GameObject as root.
        /// </summary>
        public virtual GameObject popupGetRoot()
        {
            return gameObject;
        }

        /// <summary>
        /// opened false: the popup has finished opening, so its name becomes the active screen.
        /// </summary>
        public virtual void popupOpening(GSPopupManager.IHandler popup, bool opened)
        {
            if (!opened)
            {
                // Records the new screen name when a popup finishes opening. Unlisted popups
                // report an empty name.
                string screenName = string.Empty;
                if (popup == _popupLoading)
                {
                    screenName = "game-preloading";
                }
                else if (popup == _popupGameResult)
                {
                    screenName = "gameresult";
                }
                else if (popup == _popupPopover)
                {
                    screenName = "game-popover";
                }
                else if (popup == _popupGameSettings)
                {
                    screenName = "game-pregamesettings";
                }
                TALNOZOPlugin.talnozoSetActiveScreen(screenName);
                UpdateScreenNameForTimeEvent(popup);
            }
        }

        /// <summary>
        /// closed true: the close has finished, so the top handler is known.
        /// </summary>
        public virtual void popupClosing(GSPopupManager.IHandler popup, bool closed)
        {
            if (closed)
            {
                // After a close, the name comes from whatever is now on top, which may be this
                // screen.
                GSPopupManager.IHandler commonHandler = GSPopupManager.shared.commonHandler;
                string screenName = string.Empty;
                if (commonHandler == this)
                {
                    screenName = "gamescreen";
                }
                else if (commonHandler == _popupLoading)
                {
                    screenName = "game-preloading";
                }
                else if (commonHandler == _popupGameResult)
                {
                    screenName = "gameresult";
                }
                else if (commonHandler == _popupPopover)
                {
                    screenName = "game-popover";
                }
                else if (commonHandler == _popupGameSettings)
                {
                    screenName = "game-pregamesettings";
                }
                TALNOZOPlugin.talnozoSetActiveScreen(screenName);
                UpdateScreenNameForTimeEvent(commonHandler);
            }
        }

        /// <summary>
        /// Depth the popup manager gives this screen.
        /// </summary>
        public virtual float popupDepth()
        {
            return 60f;
        }

        /// <summary>
        /// false: escape is not handled by this screen.
        /// </summary>
        public virtual bool popupPerformEscape()
        {
            return false;
        }

        /// <summary>
        /// true: the manager's default popup animation is used.
        /// </summary>
        public virtual bool popupDefaultAnimation()
        {
            return true;
        }

        public virtual void popupAnimationState(float state)
        {
        }

        /// <summary>
        /// Runs before each layout pass. It stores the deck offset and the board's offset from the
        /// init place so PopupAfterReTransform can restore both.
        /// </summary>
        public virtual void popupBeforeReTransform(GSPopupManager.ReTransformType type)
        {
            // ads-removed is sampled only on the Create pass. Later removal is handled by the
            // adsRemoved checks elsewhere.
            if (type == GSPopupManager.ReTransformType.Create)
            {
                _adsIsNone = AdsManagerOld.adsRemoved;
            }
            // Both values are read back in PopupAfterReTransform.
            _scrollDeckOffset = _scrollDeck.offset;
            _workplaceOffset = _layoutInitPlace.transform.position - _pincher.transformPinch.position;

            // The popover is closed on every layout pass.
            _popupManager.popupClose(_popupPopover, false);

            GSScrollCtrl.enDirection dirType;

            // Root controls 0 to 2 are always hidden, on every device.
            _rootControls[0].gameObject.SetActive(false);
            _rootControls[1].gameObject.SetActive(false);
            _rootControls[2].gameObject.SetActive(false);

            if (!_isPhone)
            {
                // Tablets never show control 5, which is the phone toolbar.
                _rootControls[5].gameObject.SetActive(false);

                // On tablets, index 4 is the left-hand landscape toolbar, chosen only in landscape
                // when the remote "toolbar_landscape" value is "left". Index 3 covers every other
                // case. Both stay hidden after completion.
                var isLandscape = (GSPopupManager.shared.layoutOrientation == GSPopupManager.Orientation.PadLanscape);
                // The remote value defaults to "left", so without a server value landscape tablets
                // use control 4.
                var toolbarLeft = (AdsManagerOld.shared.getParamString("toolbar_landscape", "left") == "left");
                
                _rootControls[3].gameObject.SetActive((!isLandscape || !toolbarLeft) && !_wasCompleted);
                _rootControls[4].gameObject.SetActive(isLandscape && toolbarLeft && !_wasCompleted);
            }
            else
            {
                // Phones show only control 5. This runs even after completion, when the completion
                // code had hidden every control.
                foreach (RootControl rootControl in _rootControls)
                {
                    rootControl.gameObject.SetActive(false);
                }
                _rootControls[5].gameObject.SetActive(true);
            }

            if (_isPhone)
            {
                // Both devices use FloatX scrolling. Only the layout entry differs.
                _currentPlatformLayout = _platformDeckLayouts[(int)PlatformType.AndroidPhone];
                dirType = GSScrollCtrl.enDirection.FloatX;
            }
            else
            {
                _currentPlatformLayout = _platformDeckLayouts[(int)PlatformType.AndroidPad];
                dirType = GSScrollCtrl.enDirection.FloatX;
            }


            // The last active root control wins. Toolbar button checks in buttonClick use it.
            foreach (RootControl rootControl in _rootControls)
            {
                if (rootControl.gameObject.activeSelf)
                {
                    _currentRootControl = rootControl;
                }
            }

            // Only the current layout stays active.
            foreach (GameScreenABDesign platformDeckLayout in _platformDeckLayouts)
            {
                platformDeckLayout.gameObject.SetActive(platformDeckLayout == _currentPlatformLayout);
            }
            
            // The work place, deck and every root control are re-parented under the current
            // layout, so they follow its layout.
            _workPlace.parent = _currentPlatformLayout.lWorkPlace.transform;
            _scrollDeck.transform.parent = _currentPlatformLayout.lScrollPlace.transform;
            _scrollDeck.direction = dirType;
            if (_isPhone)
            {
                _scrollDeck.addInstantiateItem(25.0f * GameUtils.PT);
            }

            // All root controls move under the work place, hidden ones included.
            foreach (RootControl rootControl in _rootControls)
            {
                rootControl.transform.parent = _currentPlatformLayout.lWorkPlace.transform;
            }
        }

        /// <summary>
        /// Runs after each layout pass. All full-screen layouts are resized to the
        /// _trTopLeft/_trBottomRight span and re-centred.
        /// </summary>
        public virtual void PopupAfterReTransform(GSPopupManager.ReTransformType type)
        {
            // Root and popover layouts get the full span and are centred at x and y 0, keeping
            // their z.
            foreach (GSLayoutV2 gslayoutv in new GSLayoutV2[]
            {
                _layoutRoot,
                _layoutPopover
            })
            {
                // Width is right minus left and height is top minus bottom, from the two corner
                // markers.
                gslayoutv.dWidth.defaultValue = _trBottomRight.localPosition.x - _trTopLeft.localPosition.x;
                gslayoutv.dHeight.defaultValue = _trTopLeft.localPosition.y - _trBottomRight.localPosition.y;
                gslayoutv.transform.localPosition = new Vector3(0, 0, gslayoutv.transform.localPosition.z);
                gslayoutv.layoutChilds();
            }

            foreach (GSLayoutV2 gsl in _gameResultLayouts)
            {
                gsl.dWidth.defaultValue = _trBottomRight.localPosition.x - _trTopLeft.localPosition.x;
                gsl.dHeight.defaultValue = _trTopLeft.localPosition.y - _trBottomRight.localPosition.y;
                gsl.transform.localPosition = new Vector3(0, 0, gsl.transform.localPosition.z);
                gsl.layoutChilds();
            }

            foreach (GSLayoutV2 gsl in _gameSettingsLayouts)
            {
                gsl.dWidth.defaultValue = _trBottomRight.localPosition.x - _trTopLeft.localPosition.x;
                gsl.dHeight.defaultValue = _trTopLeft.localPosition.y - _trBottomRight.localPosition.y;
                gsl.transform.localPosition = new Vector3(0, 0, gsl.transform.localPosition.z);
                gsl.layoutChilds();
            }

            // While playing, the board keeps its offset to the init place and the pincher is
            // refreshed to match.
            if (!_wasCompleted)
            {
                // Board position is restored from the stored offset while playing. After
                // completion the solved-state placement below applies instead.
                _pincher.transformPinch.position = GSUtils.vec3z(_layoutInitPlace.transform.position - _workplaceOffset, 0);
                _pincher.refresh();
            }

            // Banner touch areas follow the new layout.
            RecalculateBannersTouchSize();



            if (_wasCompleted && _isBoardInCompletedPlace)
            {
                // The board's smaller side, as in the completion animation.
                float sboard = Mathf.Min(_maxBoardPosition.x - _minBoardPosition.x, _maxBoardPosition.y - _minBoardPosition.y);
                int layoutType_ = _popupManager.layoutOrientation == GSPopupManager.Orientation.PadLanscape ? 1 : 0;

                // Orientation 0 or 1 plus 3 selects _gameCompletedLayouts entry 3 or 4.
                layoutType_ += 3;

                // Entries 3 and 4 of _gameCompletedLayouts are the tablet portrait and landscape
                // slots (LayoutType).
                GSLayoutV2 gsl = _gameCompletedLayouts[layoutType_].completedPlace;
                Vector2 anAct = gsl.dAnchorPoint.getActual();
                Vector3 pos1 = gsl.transform.TransformPoint(-gsl.cwidth * anAct.x, -gsl.cheight * anAct.y, 0f);
                Vector3 pos2 = gsl.transform.TransformPoint(gsl.cwidth * (1f - anAct.x), gsl.cheight * (1f - anAct.y), 0f);
                // The smaller side of the completed place sets the scale, as s / sboard.
                float s = Mathf.Min(pos2.x - pos1.x, pos2.y - pos1.y);

                if (_isPhone)
                {
                    _rootElements.localScale = new Vector3(s / sboard, s / sboard, 1.0f);
                    
                }
                else
                {
                    _rootElements.localScale = new Vector3(s / sboard, s / sboard, 1.0f);
                }
            }
            
            // Tablets pin the board to the captured result position after each layout pass, in the
            // current orientation.
            if (_isBoardInResultPlace)
            {
                if (!_isPhone)
                {
                    _rootElements.position = _popupManager.layoutOrientation == GSPopupManager.Orientation.PadLanscape
                        ? _androidHorizontalVector3 : _androidVerticalVector3;
                }
            }

            // Deck items are re-sized for the new deck box. In the square-banner layout only every
            // third item takes space, so pieces stack three per column.
            int itemIndex = 0;
            // Deck items are re-sized in list order, so the item index matches the slot.
            foreach (PuzzleElement puzzleElement in _scrollElements)
            {
                if (_isBannerSquare)
                {
                    bool horizontal_ = (_popupManager.layoutOrientation == GSPopupManager.Orientation.PadLanscape);
                    float slotSize = (horizontal_ ? _tpScrollDeck.boxSize.x : _tpScrollDeck.boxSize.y) / 3f;
                    puzzleElement.scrollItem.size = (itemIndex % 3 == 0 ? slotSize : 0f);
                    puzzleElement.transform.localPosition = GSUtils.vec3z(CalcElementEndPosition(null, itemIndex), -0.2f);
                    // Square layout: the piece fits 85% of a third of the deck, on its longer
                    // side.
                    float deckScale = 0.85f * slotSize / Mathf.Max(puzzleElement.rotatedSize.x, puzzleElement.rotatedSize.y);
                    puzzleElement.scale = new Vector2(deckScale, deckScale);
                    puzzleElement.touchPerformer.boxSize = puzzleElement.size * deckScale;
                }
                else
                {
                    bool horizontal_ = _currentPlatformLayout.layoutDeck.dAnchor.defaultValue == GSLayoutV2.enAnchor.right || _currentPlatformLayout.layoutDeck.dAnchor.defaultValue == GSLayoutV2.enAnchor.left;

                    // The scale fits 80% of the deck thickness, and the item length adds 20%
                    // spacing. Example: box height 2 and a 1x1 piece give a scale of 1.6 and an
                    // item size of 1 * 1.6 * 1.2 = 1.92.
                    float deckScale = 0.8f * (horizontal_ ?
                        _tpScrollDeck.boxSize.x / puzzleElement.rotatedSize.x :
                        _tpScrollDeck.boxSize.y / puzzleElement.rotatedSize.y);

                    puzzleElement.scrollItem.size = (horizontal_ ? puzzleElement.rotatedSize.y : puzzleElement.rotatedSize.x) * deckScale * 1.2f;
                    puzzleElement.transform.localPosition = new Vector3(0f, 0f, -0.2f);
                    puzzleElement.scale = new Vector2(deckScale, deckScale);
                    puzzleElement.touchPerformer.boxSize = puzzleElement.size * deckScale;
                }
                itemIndex += 1;
            }

            // Items are refreshed first, then the saved offset is re-applied against the new
            // sizes.
            _scrollDeck.refreshItems(false);
            _scrollDeck.scrollToOffset(_scrollDeckOffset);
        }

        /// <summary>
        /// Banner anchor per remote layout value and orientation. For the "ar" localisation, corner
        /// banners are mirrored. Returning false requests no banner (popup on top, tip mode, ads
        /// removed, or solved).
        /// </summary>
        public virtual bool AdsBannerPosition(ref AdsManagerOld.AnchoredPosition position, ref bool mrect, ref string eplacement, ref string eposition)
        {
            // Asks for no banner when this screen is not the visible top of the popup stack.
            if (_popupManager.visibilityOf(this) != GSPopupManager.VisibilityState.Visible)
            {
                return false;
            }
            if (_isModeTipGroupSelection || _adsIsNone || _wasCompleted)
            {
                return false;
            }
            // Only the square layouts set mrect true.
            mrect = false;
            if (GSPopupManager.shared.layoutOrientation == GSPopupManager.Orientation.PadLanscape)
            {
                if (_abBanner == "ban_down")
                {
                    position = AdsManagerOld.AnchoredPosition.bottom;
                    eposition = "bottom";
                }
                else if (_abBanner == "ban_down_left")
                {
                    position = AdsManagerOld.AnchoredPosition.bottom_leftX;
                    eposition = "bottom_left";
                }
                else if (_abBanner == "banDeck_down")
                {
                    position = AdsManagerOld.AnchoredPosition.bottom;
                    eposition = "bottom";
                }
                else if (_abBanner == "ban_square")
                {
                    if (GameUtils.app_localization != "ar")
                    {
                        position = AdsManagerOld.AnchoredPosition.bottom_right;
                        eposition = "square";
                        mrect = true;
                    }
                    else
                    {
                        position = AdsManagerOld.AnchoredPosition.bottom_left;
                        eposition = "square";
                        mrect = true;
                    }
                }
                else if (_abBanner == "ban_down_right")
                {
                    if (GameUtils.app_localization != "ar")
                    {
                        position = AdsManagerOld.AnchoredPosition.bottom_rightX;
                        eposition = "bottom_right";
                    }
                    else
                    {
                        position = AdsManagerOld.AnchoredPosition.bottom_leftX;
                        eposition = "bottom_left";
                    }

                }
                else
                {
                    position = AdsManagerOld.AnchoredPosition.bottom;
                    eposition = "bottom";
                }
            }
            else
            {
                if (_abBanner == "ban_down")
                {
                    position = AdsManagerOld.AnchoredPosition.bottom;
                    eposition = "bottom";
                }
                else if (_abBanner == "ban_down_left")
                {
                    position = AdsManagerOld.AnchoredPosition.bottom;
                    eposition = "bottom";
                }
                else if (_abBanner == "banDeck_down")
                {
                    position = AdsManagerOld.AnchoredPosition.bottom;
                    eposition = "bottom";
                }
                else if (_abBanner == "ban_square")
                {
                    if (GameUtils.app_localization != "ar")
                    {
                        position = AdsManagerOld.AnchoredPosition.bottom_left;
                        eposition = "square";
                        mrect = true;
                    }
                    else
                    {
                        position = AdsManagerOld.AnchoredPosition.bottom_right;
                        eposition = "square";
                        mrect = true;
                    }
                }
                else if (_abBanner == "ban_down_right")
                {
                    position = AdsManagerOld.AnchoredPosition.bottom;  
                    eposition = "bottom";
                }
                else
                {
                    position = AdsManagerOld.AnchoredPosition.bottom;
                    eposition = "bottom";
                }
            }
            // Every accepted banner uses the "gameScreen" placement name.
            eplacement = "gameScreen";
            return true;
        }

        /// <summary>
        /// Pulls a piece out of the deck once the scroll touch leaves the deck area (or moves 1.5
        /// units across it in the square layout). The piece jumps under the finger, and the same
        /// touch is reassigned to it so the drag continues.
        /// </summary>
        public virtual void scrollCtrlScrolling(GSScrollCtrl ctrl, GSScrollCtrl.Item item, bool user, bool ended)
        {
            // Only user drags on the deck are handled.
            if (ctrl == _scrollDeck && user)
            {
                // Only the first touch on the deck performer is checked.
                List<GSTouch> moved = GSTouchManager.shared.touchesForPerformer(_tpScrollDeck);
                if (moved.Count > 0)
                {
                    GSTouch touch = moved[0];
                    // Extraction happens only while the finger is moving.
                    if (touch.phase == TouchPhase.Moved)
                    {
                        bool outControl;
                        if (_isBannerSquare)
                        {
                            float x;
                            switch (_scrollDeck.direction)
                            {
                                case GSScrollCtrl.enDirection.FloatX:
                                    x = Mathf.Abs((touch.beganPositionWorld(null) - touch.positionWorld(null)).y);
                                    break;
                                default:
                                    x = Mathf.Abs((touch.beganPositionWorld(null) - touch.positionWorld(null)).x);
                                    break;
                            }
                            outControl = x >= 1.5f;
                        }
                        else
                        {
                            Vector3 p = _tpScrollDeck.transform.InverseTransformPoint(touch.positionWorld(null));
                            // Outside the deck's touch region counts as leaving the deck.
                            outControl = !_tpScrollDeck.isInTouchRegion(p);
                        }
                        if (outControl)
                        {
                            // Set by elementBegan when the press landed on a deck piece.
                            PuzzleElement se = _scrollElement;
                            if (se != null)
                            {
                                if (se.isVisible && se.group_id < 0)
                                {
                                    // World position is set before ElementMovedFromDeck, which
                                    // re-parents with world position kept, so the piece stays
                                    // under the finger.
                                    se.transform.position = touch.positionWorld(null);
                                    ElementMovedFromDeck(se, true, false);
                                    // Board target set to where the piece now sits in board space,
                                    // so the drag continues from there.
                                    se.positioned = se.transform.localPosition;
                                    GSTouchPerformer tp = se.touchPerformer;
                                    // Cleared before the reassign, so a later scroll event cannot
                                    // pull the same piece out again.
                                    _scrollElement = null;
                                    // Moves the live touch from the deck to the piece's own
                                    // performer, which continues it as a drag.
                                    GSTouchManager.shared.reassign(touch, _scrollDeck, tp);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The deck does not scroll while a board group is being dragged.
        /// </summary>
        public virtual bool scrollCtrlTouchBegan(GSScrollCtrl ctrl, GSTouch touch, ReadOnlyCollection<GSTouchPerformer> casted)
        {
            // Other scroll controls always accept their touch.
            if (ctrl != _scrollDeck)
            {
                return true;
            }
            return _draggingGroup == null;
        }

        /// <summary>
        /// false: no custom position limit, so the scroll control uses its own.
        /// </summary>
        public virtual bool scrollCtrlLimitPosition(GSScrollCtrl ctrl, ref float position, bool isend, GSScrollCtrl.enLimitFlags lflags)
        {
            return false;
        }

        /// <summary>
        /// Square layout only: after a reorder every third item takes a slot's size and the others
        /// take none.
        /// </summary>
        public virtual void scrollCtrlOnReordered(GSScrollCtrl ctrl)
        {
            if (ctrl == _scrollDeck && _isBannerSquare)
            {
                bool horizontal_ = (_popupManager.layoutOrientation == GSPopupManager.Orientation.PadLanscape);
                float slotSize = (horizontal_ ? _tpScrollDeck.boxSize.x : _tpScrollDeck.boxSize.y) / 3f;

                for (int i_ = 0; i_ < _scrollElements.Count; i_++)
                {
                    var scrollElement_ = _scrollElements[i_];
                    scrollElement_.scrollItem.size = i_ % 3 == 0 ? (slotSize) : 0f;
                }
            }
        }

        /// <summary>
        /// Called by the native plugin once per saved piece during talnozoSaveLoad. The entries
        /// are only buffered here.
        /// </summary>
        [MonoPInvokeCallback(typeof(TALNOZOPlugin.DelegateEnumerateSaveElements))]
        private static void __DelegateEnumerateSaveElements(int xgrid, int ygrid, int group, double xpos, double ypos, int rotation, int flags)
        {
            // Reads the target set by LoadSavedProgress. Coordinates arrive as doubles and are
            // stored as floats.
            __ProcessorEnumerateSaveElements._frameSaves.Add(new Save
            {
                xgrid = xgrid,
                ygrid = ygrid,
                group = group,
                xpos = (float) xpos,
                ypos = (float) ypos,
                rotation = rotation,
                flags = flags
            });
        }

        /// <summary>
        /// Builds the piece grid and materials. With load_texture true it first moves the picture
        /// from tagged loader objects into the preview, and on a fresh game it deals all pieces
        /// into the deck.
        /// </summary>
        private void CreateElements(bool load_texture)
        {
            if (load_texture)
            {

                // The mystery object is optional, while the normal texture object must exist,
                // since its component is used at once.
                GameObject game_load_texture_mystery_ = null;
                try
                {
                    // FindGameObjectWithTag throws UnityException when the tag is not defined in
                    // the project, so an undefined mystery tag is treated as absent.
                    game_load_texture_mystery_ = GameObject.FindGameObjectWithTag("game_load_texture_mystery");
                }
                catch (UnityException)
                {

                }

                var game_load_texture_ = GameObject.FindGameObjectWithTag("game_load_texture").GetComponent<TALNOZOCore.UPJThreadedSprite>();

                if (game_load_texture_mystery_ != null)
                {

                    _isMystery = true;

                    var sprite_mystery_ = game_load_texture_mystery_.GetComponent<TALNOZOCore.UPJThreadedSprite>();

                    _spriteBufferGame.gameObject.SetActive(true);
                    // The real picture goes to the buffer sprite and the loader object is
                    // destroyed after handing over its address.
                    TALNOZOCore.Processor.shared._loadSprite(_spriteBufferGame, game_load_texture_.address);
                    GSUtils.DestroyObject(game_load_texture_.gameObject);

                    _spritePreview.gameObject.SetActive(true);
                    TALNOZOCore.Processor.shared._loadSprite(_spritePreview, sprite_mystery_.address);
                    GSUtils.DestroyObject(game_load_texture_mystery_);
                }
                else
                {
                    _spritePreview.gameObject.SetActive(true);
                    TALNOZOCore.Processor.shared._loadSprite(_spritePreview, game_load_texture_.address);
                    GSUtils.DestroyObject(game_load_texture_.gameObject);
                }

            }
            // Moves the preview back from where Start parked it and hides it until preview is
            // requested.
            _spritePreview.transform.localPosition = new Vector3(0.0f, 0.0f, _spritePreview.transform.localPosition.z);
            _spritePreview.gameObject.SetActive(false);

            float distance = 0f;
            // A plugin-supplied join distance overrides the per-size table. Phones use larger
            // distances than tablets.
            if (TALNOZOPlugin.talnozoGameConnectionDistance(ref distance))
            {
                _connectSize = distance;
            }
            else
            {
                if (GameUtils.isIphone)
                {
                    switch (GameUtils.activeGameSize)
                    {
                        case GameUtils.GameSize._3x3:
                            _connectSize = 2.2f;
                            break;
                        case GameUtils.GameSize._4x4:
                            _connectSize = 2f;
                            break;
                        case GameUtils.GameSize._5x5:
                            _connectSize = 1.85f;
                            break;
                        case GameUtils.GameSize._6x6:
                            _connectSize = 1.7f;
                            break;
                        case GameUtils.GameSize._7x7:
                            _connectSize = 1.55f;
                            break;
                        case GameUtils.GameSize._8x8:
                            _connectSize = 1.45f;
                            break;
                        case GameUtils.GameSize._9x9:
                            _connectSize = 1.35f;
                            break;
                        case GameUtils.GameSize._10x10:
                            _connectSize = 1.25f;
                            break;
                        case GameUtils.GameSize._11x11:
                            _connectSize = 1.15f;
                            break;
                        case GameUtils.GameSize._12x12:
                            _connectSize = 1.1f;
                            break;
                        case GameUtils.GameSize._13x13:
                            _connectSize = 1.05f;
                            break;
                        case GameUtils.GameSize._14x14:
                            _connectSize = 1.0f;
                            break;
                        case GameUtils.GameSize._15x15:
                            _connectSize = 0.95f;
                            break;
                        case GameUtils.GameSize._16x16:
                            _connectSize = 0.92f;
                            break;
                        case GameUtils.GameSize._17x17:
                            _connectSize = 0.89f;
                            break;
                        case GameUtils.GameSize._18x18:
                            _connectSize = 0.87f;
                            break;
                        case GameUtils.GameSize._19x19:
                            _connectSize = 0.85f;
                            break;
                        case GameUtils.GameSize._20x20:
                            _connectSize = 0.83f;
                            break;
                    }
                }
                else
                {
                    switch (GameUtils.activeGameSize)
                    {
                        case GameUtils.GameSize._3x3:
                            _connectSize = 1.1f;
                            break;
                        case GameUtils.GameSize._4x4:
                            _connectSize = 0.9f;
                            break;
                        case GameUtils.GameSize._5x5:
                            _connectSize = 0.8f;
                            break;
                        case GameUtils.GameSize._6x6:
                            _connectSize = 0.75f;
                            break;
                        case GameUtils.GameSize._7x7:
                            _connectSize = 0.7f;
                            break;
                        case GameUtils.GameSize._8x8:
                            _connectSize = 0.65f;
                            break;
                        case GameUtils.GameSize._9x9:
                            _connectSize = 0.6f;
                            break;
                        case GameUtils.GameSize._10x10:
                            _connectSize = 0.55f;
                            break;
                        case GameUtils.GameSize._11x11:
                            _connectSize = 0.50f;
                            break;
                        case GameUtils.GameSize._12x12:
                            _connectSize = 0.48f;
                            break;
                        case GameUtils.GameSize._13x13:
                            _connectSize = 0.46f;
                            break;
                        case GameUtils.GameSize._14x14:
                            _connectSize = 0.42f;
                            break;
                        case GameUtils.GameSize._15x15:
                            _connectSize = 0.40f;
                            break;
                        case GameUtils.GameSize._16x16:
                            _connectSize = 0.38f;
                            break;
                        case GameUtils.GameSize._17x17:
                            _connectSize = 0.36f;
                            break;
                        case GameUtils.GameSize._18x18:
                            _connectSize = 0.34f;
                            break;
                        case GameUtils.GameSize._19x19:
                            _connectSize = 0.32f;
                            break;
                        case GameUtils.GameSize._20x20:
                            _connectSize = 0.30f;
                            break;
                    }
                }
            }
            // Squared once so it can be compared with sqrMagnitude. Example: 0.6 becomes 0.36.
            _connectSize *= _connectSize;
            string name = null;
            // Each game size has its own sprite collection resource.
            switch (GameUtils.activeGameSize)
            {
                case GameUtils.GameSize._3x3:
                    name = "classic_3x3";
                    break;
                case GameUtils.GameSize._4x4:
                    name = "classic_4x4";
                    break;
                case GameUtils.GameSize._5x5:
                    name = "classic_5x5";
                    break;
                case GameUtils.GameSize._6x6:
                    name = "classic_6x6";
                    break;
                case GameUtils.GameSize._7x7:
                    name = "classic_7x7";
                    break;
                case GameUtils.GameSize._8x8:
                    name = "classic_8x8";
                    break;
                case GameUtils.GameSize._9x9:
                    name = "classic_9x9";
                    break;
                case GameUtils.GameSize._10x10:
                    name = "classic_10x10";
                    break;
                case GameUtils.GameSize._11x11:
                    name = "classic_11x11";
                    break;
                case GameUtils.GameSize._12x12:
                    name = "classic_12x12";
                    break;
                case GameUtils.GameSize._13x13:
                    name = "classic_13x13";
                    break;
                case GameUtils.GameSize._14x14:
                    name = "classic_14x14";
                    break;
                case GameUtils.GameSize._15x15:
                    name = "classic_15x15";
                    break;
                case GameUtils.GameSize._16x16:
                    name = "classic_16x16";
                    break;
                case GameUtils.GameSize._17x17:
                    name = "classic_17x17";
                    break;
                case GameUtils.GameSize._18x18:
                    name = "classic_18x18";
                    break;
                case GameUtils.GameSize._19x19:
                    name = "classic_19x19";
                    break;
                case GameUtils.GameSize._20x20:
                    name = "classic_20x20";
                    break;
            }
            int length = 0;
            // Fills grid width, height and the number of digits used in sprite names.
            GameUtils.gameSizeValues(GameUtils.activeGameSize, ref _xGrid, ref _yGrid, ref length);
            string spriteNameFormat = null;
            // Sprite names are zero-padded to the digit count from gameSizeValues. Example: length
            // 2 and index 5 give "_06".
            switch (length)
            {
                case 1:
                    spriteNameFormat = "_{0:0}";
                    break;
                case 2:
                    spriteNameFormat = "_{0:00}";
                    break;
                case 3:
                    spriteNameFormat = "_{0:000}";
                    break;
            }
            // Loads a copy of the collection. This screen owns that copy, and OnDestroy destroys
            // it.
            _collectionData = Instantiate(Resources.Load<tk2dSpriteCollectionData>(name).gameObject).GetComponent<tk2dSpriteCollectionData>();
            // Local map, so materials are shared between pieces of this grid only.
            Dictionary<Texture2D, Material> bufferMasks = new Dictionary<Texture2D, Material>();
            // _elements is indexed [x, y]. _orderElements is filled row by row and later re-sorted
            // for depth.
            _elements = new PuzzleElement[_xGrid, _yGrid];
            _orderElements = new PuzzleElement[_xGrid * _yGrid];
            _minBoardPosition = Vector2.zero;
            _maxBoardPosition = Vector2.zero;
            // Linear index, row by row from 0. Example: on a 4 x 4 grid, row 1 column 2 is index
            // 6, which loads sprite "_07" with two digits.
            int index = -1;

            // Outer loop is rows (j), inner is columns (k), matching the piece order of
            // MaskCollectionCorrection.
            for (int j = 0; j < _yGrid; j++)
            {
                for (int k = 0; k < _xGrid; k++)
                {
                    index++;
                    // Each pool item is re-parented under _rootElements before being filled in.
                    GameObject go = _poolElements.instantiatePool();
                    PuzzleElement puzzleElement = go.GetComponent<PuzzleElement>();
                    puzzleElement.transform.parent = _rootElements.transform;
                    _elements[k, j] = puzzleElement;
                    _orderElements[index] = puzzleElement;
                    Texture2D maskTexture;
                    Bounds bounds;
                    int l, r, t, b, w, h;
                    // Pixel rectangle of this piece on the picture, including knobs, for a k x j
                    // piece.
                    MaskCollectionCorrection.getSpriteCorrectInfo(GameUtils.activeGameSize, k, j, out l, out r, out t, out b, out w, out h);
                    // Fills the piece from its sprite and rectangle. The mask texture and bounds
                    // come back for the material and board-size steps below.
                    puzzleElement.initializeElement(k, j, _collectionData.GetSpriteDefinition(string.Format(spriteNameFormat, index + 1)), this, out maskTexture, out bounds, l, r, t, b, w, h);
                    // Starts at a random point within 70% of the board. Depth rises with index, so
                    // pieces never share a z.
                    puzzleElement.transform.localPosition = new Vector3(UnityEngine.Random.Range(-BOARD_HALF_SIZE.x * 0.7f + puzzleElement.size.x * 0.5f, BOARD_HALF_SIZE.x * 0.7f - puzzleElement.size.x * 0.5f), UnityEngine.Random.Range(-BOARD_HALF_SIZE.y * 0.7f + puzzleElement.size.y * 0.5f, BOARD_HALF_SIZE.y * 0.7f - puzzleElement.size.y * 0.5f), ELEMENTS_Z_UP - (index + 1) * ELEMENTS_Z_STEP);
                    // positioned is the target position the piece animates to. It starts equal to
                    // the actual position.
                    puzzleElement.positioned = puzzleElement.transform.localPosition;
                    if (GameUtils.activeRotation)
                    {
                        switch (UnityEngine.Random.Range(0, 4))
                        {
                            case 0:
                                puzzleElement.rotation = PuzzleElement.Rotation.Up;
                                break;
                            case 1:
                                puzzleElement.rotation = PuzzleElement.Rotation.Down;
                                break;
                            case 2:
                                puzzleElement.rotation = PuzzleElement.Rotation.Left;
                                break;
                            case 3:
                                puzzleElement.rotation = PuzzleElement.Rotation.Right;
                                break;
                        }
                        // Rotates the transform to match the random rotation at once, without
                        // animating.
                        puzzleElement.transform.localEulerAngles = new Vector3(0f, 0f, puzzleElement.rotationAngle);
                    }
                    // The board rectangle is the union of all piece bounds. It sizes _cmBoard, the
                    // preview and the clear and zoom logic.
                    if (k == 0 && j == 0)
                    {
                        _minBoardPosition = bounds.min;
                        _maxBoardPosition = bounds.max;
                    }
                    else
                    {
                        if (_minBoardPosition.x > bounds.min.x) _minBoardPosition.x = bounds.min.x;
                        if (_minBoardPosition.y > bounds.min.y) _minBoardPosition.y = bounds.min.y;
                        if (_maxBoardPosition.x < bounds.max.x) _maxBoardPosition.x = bounds.max.x;
                        if (_maxBoardPosition.y < bounds.max.y) _maxBoardPosition.y = bounds.max.y;
                    }
                    // Pieces sharing a mask texture share one material, so the map key is the mask
                    // texture.
                    Material material = null;

                    // One material per distinct mask texture, shared by every piece using that
                    // mask. Accent materials are kept in a field so SetAccentWhiteBlackValue can
                    // reach them all.
                    if (bufferMasks.ContainsKey(maskTexture))
                    {
                        material = bufferMasks[maskTexture];
                    }
                    else
                    {
                        material = new Material(_shaderElements);
                        material.hideFlags = HideFlags.DontSave;
                        material.name = "PuzzlesMask";
                        // Picture texture is the buffer sprite's in a mystery game and the
                        // preview's otherwise.
                        material.SetTexture("_PictureTex", (_isMystery ? _spriteBufferGame.sprite.texture : _spritePreview.sprite.texture));
                        material.SetTexture("_MaskTex", maskTexture);
                        bufferMasks.Add(maskTexture, material);
                    }
                    GSUtils.renderer(puzzleElement).material = material;
                    Material accentMaterial = null;
                    if (_accentMaterials.ContainsKey(maskTexture))
                    {
                        accentMaterial = _accentMaterials[maskTexture];
                    }
                    else
                    {
                        accentMaterial = new Material(_shaderAccent);
                        accentMaterial.hideFlags = HideFlags.DontSave;
                        accentMaterial.name = "Accent";
                        accentMaterial.SetTexture("_MaskTex", maskTexture);
                        _accentMaterials.Add(maskTexture, accentMaterial);
                    }
                    puzzleElement.accentRenderer.material = accentMaterial;
                    // Pieces become active only after their material and position are set.
                    go.SetActive(true);
                }
            }
            // Frees pool items beyond the grid size.
            _poolElements.destroyUnused();
            // On a fresh game every piece goes into the deck in random order, with ids -1, -2, ...
            // giving the deck order.
            if (GameUtils.activeSaveId == -1 && load_texture)
            {
                int groupID = 0;
                foreach (PuzzleElement puzzleElement2 in GameUtils.elementsRandom(_elements))
                {
                    puzzleElement2.group_id = --groupID;
                    ElementMovedInDeck(puzzleElement2);
                }
            }
            // Board mesh and preview both take the full board size.
            _cmBoard.size = new Vector2(_maxBoardPosition.x - _minBoardPosition.x, _maxBoardPosition.y - _minBoardPosition.y);
            _cmBoard.gameObject.SetActive(true);
            _spritePreview.sprite.size = new Vector2(_maxBoardPosition.x - _minBoardPosition.x, _maxBoardPosition.y - _minBoardPosition.y);
            // Non-animated fit, which also refreshes the pincher.
            CenterZoom(false);
            // Scrolls the deck to its first item.
            _scrollDeck.scrollToFloatFirstItem();
        }

        /// <summary>
        /// Depth order: selected pieces first, then unplaced before border-placed, smaller groups
        /// before larger, higher group id first, and finally by current z so ties keep their
        /// relative order.
        /// </summary>
        private static int __CompareDisplayOrder(PuzzleElement x, PuzzleElement y)
        {
            // Comparer used by ReorderElements and by elementBegan's group sort. Example: two
            // loose pieces with group ids 5 and 7 give 7 first, because group ids are compared in
            // reverse.
            int val;
            if ((val = x.inSelection.CompareTo(y.inSelection)) != 0)
            {
                return -val;
            }
            if ((val = x.isBordered.CompareTo(y.isBordered)) != 0)
            {
                return val;
            }
            if ((val = x.inGroupedCount.CompareTo(y.inGroupedCount)) != 0)
            {
                return val;
            }
            if ((val = x.group_id.CompareTo(y.group_id)) != 0)
            {
                return -val;
            }
            // Final tie-break by current z, so pieces equal in every other key keep their current
            // depth order.
            Vector3 locposX = x.transform.localPosition;
            Vector3 locposY = y.transform.localPosition;
            return locposX.z.CompareTo(locposY.z);
        }

		/// <summary>
		/// Decides whether a piece may start dragging. Returning false leaves the touch to the deck
		/// or the board.
		/// </summary>
		public bool elementBegan(PuzzleElement element, GSTouch touch)
        {
            // Any press on a piece stops a pending delay coroutine.
            if (_routineRegionSelection != null)
            {
                StopCoroutine(_routineRegionSelection);
                _routineRegionSelection = null;
            }
            if (_isModeTipGroupSelection)
            {
                return false;
            }
            if (_selectionRegionTouchMode != SelectionRegionTouchModes.None)
            {
                return false;
            }
            // Any press on a piece hides the rectangle.
            _selectionRectangle.gameObject.SetActive(false);
            if (_accentCanCancel)
            {
                _actionAccent.cancel();
            }
            // A second drag while one is active, or a press on a piece already placed on the
            // border, is refused.
            if (_draggingGroup != null || element.isBordered)
            {
                return false;
            }
            bool isPreviousGroup = false;
            // Touching any piece of a group drags the whole group. The drag is refused if any
            // member is still moving or animating.
            if (element.inGroupedCount > 1)
            {
                // Searches the joined groups for the one holding this piece.
                foreach (ElementsGroup elementsGroup in _joinedGroups)
                {
                    if (elementsGroup.Contains(element))
                    {
                        foreach (PuzzleElement e in elementsGroup)
                        {
                            if (e.isActiveTouchMoving || e.isAnimating)
                            {
                                return false;
                            }
                        }
                        _draggingGroup = elementsGroup;
                        // Sorted by display order, so the z values written below keep the group's
                        // stacking.
                        _draggingGroup.Sort(new Comparison<PuzzleElement>(__CompareDisplayOrder));
                        isPreviousGroup = true;
                        break;
                    }
                }
            }
            else
            {
                if (element.isActiveTouchMoving || element.isAnimating)
                {
                    return false;
                }
                // Deck pieces are not dragged from here. The piece is remembered so
                // scrollCtrlScrolling can pull it out when the finger leaves the deck.
                if (element.group_id < 0)
                {
                    _scrollElement = element;
                    return false;
                }
                // Single loose pieces use the shared one-slot buffer, whose id is the piece's own
                // (0).
                _draggingGroup = _bufferDragingGroupOne;
                _bufferDragingGroupOne.groupId = element.group_id;
                _bufferDragingGroupOne[0] = element;
                isPreviousGroup = false;
            }
            // Dragged pieces get z values from -25 - 0.01*count up to -25.01, so the dragged group
            // stays on one side of all resting pieces.
            float z = ELEMENTS_Z_UP + _draggingGroup.Count * ELEMENTS_Z_STEP;
            if (isPreviousGroup)
            {
                // Picking up a group gives it a fresh id, which raises it in depth order (higher
                // ids sort first).
                _draggingGroup.groupId = _groupId++;
            }
            // Every dragged piece gets the drag's id, the moving flag, its start position and its
            // z.
            foreach (PuzzleElement puzzleElement in _draggingGroup)
            {
                puzzleElement.group_id = _draggingGroup.groupId;
                puzzleElement.isActiveTouchMoving = true;
                puzzleElement.dragStartPosition = puzzleElement.transform.localPosition;
                Vector3 p = puzzleElement.transform.localPosition;
                p.z = z;
                z -= ELEMENTS_Z_STEP;
                puzzleElement.transform.localPosition = p;
            }
            // The delay coroutine starts only when no other touch is active and the puzzle is not
            // solved.
            if (GSTouchManager.shared.touchesCount == 0 && !IsPuzzleCompleted())
            {
                _routineRegionSelection = StartCoroutine(CoDelayTouchMode(touch));
            }

            return true;
        }

        /// <summary>
        /// Per-frame drag handler. A single piece may enter or leave the deck. Otherwise every
        /// dragged piece follows the finger.
        /// </summary>
        public void PuzzleElementMoved(PuzzleElement element, Vector2 touchOffset)
        {
            bool wasMoved = false;
            // Only a single dragged piece can enter the deck. Dropping it over the deck, or over a
            // banner anchored on the same side, inserts it at the nearest slot.
            if (_draggingGroup.Count == 1)
            {
                PuzzleElement puzzleElement = _draggingGroup[0];
                // Finger offset turned into board units, as in touchMoved, then into world space
                // for the region tests.
                Vector3 v = puzzleElement.dragStartPosition + new Vector3(touchOffset.x / _rootElements.localScale.x, touchOffset.y / _rootElements.localScale.y, 0f);
                v = _rootElements.TransformPoint(v);
                // A banner anchored on the same side as the deck counts as part of the deck drop
                // area.
                if (_currentPlatformLayout.layoutDeck.dAnchor.getActual() == _currentPlatformLayout.layoutBanner.dAnchor.getActual() && _currentPlatformLayout.layoutBanner != null && _currentPlatformLayout.layoutBanner.isInRegion(_currentPlatformLayout.layoutBanner.transform.InverseTransformPoint(v)))
                {
                    wasMoved = true;
                }
                if (!wasMoved)
                {
                    // Otherwise only the deck's own touch region counts.
                    if (_tpScrollDeck.isInTouchRegion(_tpScrollDeck.transform.InverseTransformPoint(v)))
                    {
                        wasMoved = true;
                    }
                    
                }
                if (wasMoved)
                {
                    bool justAdded = false;
                    bool changed = false;
                    bool notEnd = false;
                    // A non-negative id means the piece is not in the deck yet, so it is appended
                    // and the slot positions are recorded first.
                    if (puzzleElement.group_id >= 0)
                    {
                        SaveScrollElementsPositions();
                        ElementMovedInDeck(puzzleElement);
                        changed = true;
                        justAdded = true;
                    }
                    if (_isBannerSquare)
                    {
                        bool horizontal_ = (_popupManager.layoutOrientation == GSPopupManager.Orientation.PadLanscape);
                        notEnd = false;

                        // Square layout: slots run three across and then down (landscape), or
                        // three down and then across. The nearest slot to the finger wins,
                        // including one past the end when the piece is new to the deck.
                        Vector2 dropPoint = _scrollDeck.mover.InverseTransformPoint(v);

                        // Nearest slot index so far. -1 means none yet, so the first slot always
                        // becomes the candidate.
                        int nearId_ = -1;
                        float nearDist_ = 0.0f;
                        int k = -1;
                        foreach (PuzzleElement deckElement in _scrollElements)
                        {
                            if (deckElement == puzzleElement)
                            {
                                notEnd = true;
                            }
                            k++;
                            Vector2 slotPosition;
                            if (horizontal_)
                            {
                                float slotSize = _scrollDeck.size.x / 3f;
                                slotPosition = new Vector2((k % 3 - 1) * slotSize, -(k / 3 + 0.5f) * slotSize);
                            }
                            else
                            {
                                float slotSize = _scrollDeck.size.y / 3f;
                                slotPosition = new Vector2((k / 3 + 0.5f) * slotSize, (1 - k % 3) * slotSize);
                            }

                            float tempDist_ = (slotPosition - dropPoint).sqrMagnitude;
                            if (tempDist_ < nearDist_ || nearId_ == -1)
                            {
                                nearDist_ = tempDist_;
                                nearId_ = k;
                            }
                        }
                        if (!notEnd)
                        {
                            k++;
                            Vector2 slotPosition;
                            if (horizontal_)
                            {
                                float slotSize = _scrollDeck.size.x / 3f;
                                slotPosition = new Vector2((k % 3 - 1) * slotSize, -(k / 3 + 0.5f) * slotSize);
                            }
                            else
                            {
                                float slotSize = _scrollDeck.size.y / 3f;
                                slotPosition = new Vector2((k / 3 + 0.5f) * slotSize, (k % 3 - 1) * slotSize);
                            }


                            float tempDist_ = (slotPosition - dropPoint).sqrMagnitude;
                            if (tempDist_ < nearDist_ || nearId_ == -1)
                            {
                                nearDist_ = tempDist_;
                                nearId_ = k;
                            }
                        }
                        int m = -1;
                        foreach (PuzzleElement deckElement in _scrollElements)
                        {
                            m++;
                            if (deckElement == puzzleElement)
                            {
                                continue;
                            }
                            // Other deck pieces are renumbered 1..n, skipping the chosen slot. Ids
                            // are the negated slot numbers.
                            int ind = m < nearId_ ? m + 1 : m - 1 + 2;
                            deckElement.group_id = -ind;
                            if (deckElement.scrollItem.order != ind)
                            {
                                deckElement.scrollItem.order = ind;
                                changed = true;
                            }
                        }
                        // Slot numbers are 1-based, so index nearId_ becomes order nearId_ + 1.
                        int nearInd = nearId_ + 1;
                        puzzleElement.group_id = -nearInd;
                        if (puzzleElement.scrollItem.order != nearInd)
                        {
                            puzzleElement.scrollItem.order = nearInd;
                            changed = true;
                        }
                    }
                    else
                    {
                        // Linear deck: the piece is inserted before the first item the finger is
                        // past along the scroll axis, otherwise at the end.
                        Vector2 dropPoint = _scrollDeck.transform.InverseTransformPoint(v);
                        // Running slot number for the deck pieces. The dragged piece takes the
                        // slot just before the first piece the finger is past.
                        int order = 0;
                        foreach (PuzzleElement deckElement in _scrollElements)
                        {
                            if (deckElement == puzzleElement)
                            {
                                continue;
                            }

                            // Deck piece position in deck space, compared with the drop point on
                            // the scroll axis.
                            Vector3 p = _scrollDeck.transform.InverseTransformPoint(deckElement.transform.position);
                            bool result = false;
                            switch (_scrollDeck.direction)
                            {
                                case GSScrollCtrl.enDirection.FloatX:
                                case GSScrollCtrl.enDirection.StrongX:
                                    {
                                        // Horizontal deck: the drop is before a piece when it lies
                                        // to the left of it.
                                        result = (dropPoint.x < p.x);
                                        break;
                                    }
                                case GSScrollCtrl.enDirection.FloatY:
                                case GSScrollCtrl.enDirection.StrongY:
                                    {
                                        // Vertical deck: the drop is before a piece when it lies
                                        // above it.
                                        result = (dropPoint.y > p.y);
                                        break;
                                    }
                            }
                            if (result && !notEnd)
                            {
                                notEnd = true;
                                order++;
                                puzzleElement.group_id = -order;
                                if (puzzleElement.scrollItem.order != order)
                                {
                                    puzzleElement.scrollItem.order = order;
                                    changed = true;
                                }
                            }
                            // Other deck pieces get consecutive orders after any slot taken by the
                            // dragged piece.
                            order += 1;
                            deckElement.group_id = -order;
                            deckElement.scrollItem.order = order;
                        }
                        // Drop past every piece: it goes last.
                        if (!notEnd)
                        {
                            order += 1;
                            puzzleElement.group_id = -order;
                            if (puzzleElement.scrollItem.order != order)
                            {
                                puzzleElement.scrollItem.order = order;
                                changed = true;
                            }
                        }
                    }
                    // Only a changed order re-sorts the list, refreshes the items and animates the
                    // push.
                    if (changed)
                    {
                        // A newly added piece already had the positions recorded before
                        // ElementMovedInDeck.
                        if (!justAdded)
                        {
                            SaveScrollElementsPositions();
                        }
                        // Deck list sorted by descending group id, i.e. -1, -2, ... which matches
                        // slot order.
                        _scrollElements.Sort(delegate (PuzzleElement a, PuzzleElement b)
                        {
                            return b.group_id.CompareTo(a.group_id);
                        });
                        // Items are refreshed in the new order before the push animation computes
                        // its targets.
                        _scrollDeck.refreshItems(true);
                        // The dragged piece snaps to its slot while the other deck pieces slide.
                        AnimateScrollElementsPush(_scrollElements.IndexOf(puzzleElement), puzzleElement);
                    }
                }
                else if (puzzleElement.group_id < 0)
                {
                    // Dragging a deck piece outside the deck returns it to the board at the
                    // finger.
                    ElementMovedFromDeck(puzzleElement, true, false);
                    ReorderElements();
                }
            }

            // Normal drag: every dragged piece follows the finger, keeping its z.
            if (!wasMoved)
            {
                foreach (PuzzleElement puzzleElement in _draggingGroup)
                {
                    // Each piece adds the board-unit offset to its own start position, so the
                    // group keeps its shape.
                    Vector3 v = puzzleElement.dragStartPosition + new Vector3(touchOffset.x / _rootElements.localScale.x, touchOffset.y / _rootElements.localScale.y, 0f);
                    v.z = puzzleElement.transform.localPosition.z;
                    puzzleElement.transform.localPosition = v;
                    puzzleElement.positioned = v;
                }
            }
        }

        /// <summary>
        /// End of a piece drag. It handles a tap as a rotation, then resolves the drop with the
        /// joining rules, plays sounds and saves.
        /// </summary>
        public void PuzzleElementEnded(PuzzleElement element, Vector2 touchOffset, float deltaTime)
        {
            if (_routineRegionSelection != null)
            {
                StopCoroutine(_routineRegionSelection);
                _routineRegionSelection = null;
            }
            // Any piece release closes the preview.
            if (_isPreview)
            {
                OnClickBtnPreview(false);
            }
            // A tap is a touch of at most 0.3 s that moved at most 0.06 units (0.0036 squared). It
            // rotates the piece, or plays the "rotation off" notice when rotation is disabled.
            if (deltaTime > 0f && deltaTime <= ANIMATION_DECK_CTRLS_TIME && touchOffset.sqrMagnitude <= 0.0036f)
            {
                // With rotation off, a tap only plays the negative sound and the "rotation off"
                // notice.
                if (!GameUtils.activeRotation)
                {
                    GSUtils.PlaySound("negative");
                    _actionRotationOff.reinit(null);
                    
                    TALNOZOEvent.create("gameScreen_rotationError").log();
                }
                else if (!element.isAnimating && element.group_id >= 0)
                {
                    // Rotates a quarter turn clockwise: Up → Right → Down → Left → Up.
                    switch (element.rotation)
                    {
                        case PuzzleElement.Rotation.Up:
                            element.rotation = PuzzleElement.Rotation.Right;
                            break;
                        case PuzzleElement.Rotation.Down:
                            element.rotation = PuzzleElement.Rotation.Left;
                            break;
                        case PuzzleElement.Rotation.Left:
                            element.rotation = PuzzleElement.Rotation.Up;
                            break;
                        case PuzzleElement.Rotation.Right:
                            element.rotation = PuzzleElement.Rotation.Down;
                            break;
                    }
                    // The rest of the group takes the tapped piece's rotation and is placed around
                    // it.
                    foreach (PuzzleElement member in _draggingGroup)
                    {
                        member.group_id = _draggingGroup.groupId;
                        if (element != member)
                        {
                            member.rotation = element.rotation;
                            // Other group members are re-positioned around the tapped piece and
                            // follow its rotation, so the group turns as one.
                            member.positioned = element.positioned + PuzzleElement.rotateOffset(member.maskOffset - element.maskOffset, element.rotation);
                            member.relativeRotationElement = element;
                        }
                    }
                    // Resolves the rotated group like a drop. A rotation can create a join.
                    DraggingPuzzleGroupTransformed(true, true, 0f, false);
                    // Saved straight after a rotation.
                    SaveElementsState();
                    if (!_wasCompleted)
                    {
                        // Sound by group size: 6 or more pieces, 2 to 5 pieces, or a single piece.
                        if (element.inGroupedCount >= 6)
                        {
                            GSUtils.PlaySound("Rotate_big_part");
                        }
                        else if (element.inGroupedCount >= 2)
                        {
                            GSUtils.PlaySound("Rotate_small_part");
                        }
                        else
                        {
                            GSUtils.PlaySound("rotate");
                        }
                    }
                }
            }
            if (_draggingGroup != null)
            {
                // A single piece that ended in the deck is not joined.
                if (_draggingGroup.Count == 1 && _draggingGroup[0].group_id < 0)
                {
                    _draggingGroup = null;
                }
                // The tip is triggered when this drag ends and at least five unplaced board pieces
                // exist. The settings flag makes it a one-time tip.
                if (_draggingGroup != null && _needSelectionTip)
                {
                    uint looseCount = 0u;
                    foreach (PuzzleElement puzzleElement in _elements)
                    {
                        if (puzzleElement.group_id >= 0 && !puzzleElement.isBordered)
                        {
                            looseCount += 1u;
                        }
                    }
                    if (looseCount >= 5u)
                    {
                        _needSelectionTip = false;
                        TALNOZOPlugin.talnozoSettingsSetBool("tips_group_selection", true);
                        _isModeTipGroupSelection = true;
                        UpdateBannerGameEnd();
                        foreach (RootControl rootControl in _rootControls)
                        {
                            rootControl.gameObject.SetActive(false);
                        }
                        UpdateRegionSelectionTips();
                    }
                }
                // Plays a glue sound only when the drop actually joined pieces.
                if (_draggingGroup != null && DraggingPuzzleGroupTransformed(false, true, 0f, false) && !_wasCompleted)
                {
                    // talnozoRandom(3) picks one of three glue sounds. Any other value falls back
                    // to glue_1.
                    switch (TALNOZOPlugin.talnozoRandom(3))
                    {
                        case 0:
                            GSUtils.PlaySound("glue_1");
                            break;
                        case 1:
                            GSUtils.PlaySound("glue_2");
                            break;
                        case 2:
                            GSUtils.PlaySound("glue_3");
                            break;
                        default:
                            GSUtils.PlaySound("glue_1");
                            break;
                    }
                }
            }
            // Saved after every drop unless solved. On solve, DraggingPuzzleGroupTransformed has
            // already deleted the save.
            if (!IsPuzzleCompleted())
            {
                SaveElementsState();
            }
        }

        /// <summary>
        /// World-space rectangle of the workboard layout, taking its anchor point into account.
        /// </summary>
        private Rect GetBoardLocation()
        {
            // Corners come from the layout's size and anchor point, converted to world space.
            Vector2 dAnchorPointActual = _layoutWorkbord.dAnchorPoint.getActual();
            Vector3 pointA = _layoutWorkbord.transform.TransformPoint(-_layoutWorkbord.cwidth * dAnchorPointActual.x, -_layoutWorkbord.cheight * dAnchorPointActual.y, 0f);
            Vector3 pointB = _layoutWorkbord.transform.TransformPoint(_layoutWorkbord.cwidth * (1f - dAnchorPointActual.x), _layoutWorkbord.cheight * (1f - dAnchorPointActual.y), 0f);
            return new Rect(pointA.x, pointA.y, pointB.x - pointA.x, pointB.y - pointA.y);
        }

        /// <summary>
        /// The minimum zoom makes the 50-unit board cover the workboard, and the maximum is 1.4.
        /// Example: a 10x8 workboard gives a minimum of max(10/50, 8/50) = 0.2. Position is clamped
        /// so the board edges never come inside the workboard; the min and max are swapped when the
        /// board is smaller.
        /// </summary>
        public virtual void pincherLimit(TouchPincher pincher, ref float scale, ref Vector2 position)
        {
            // Pinch limit callback: clamps the zoom scale and the board position the pincher
            // proposes.
            Rect boardLocation = GetBoardLocation();

            float minScale = Mathf.Max(boardLocation.width / (2f * BOARD_HALF_SIZE.x), boardLocation.height / (2f * BOARD_HALF_SIZE.y));

            // Zoom stops at 1.4, and the lower limit comes from the workboard.
            float maxScale = 1.4f;
            scale = Mathf.Clamp(scale, minScale, maxScale);
            // Limits for the board centre. Example: a 10-wide workboard at x -5 and scale 0.4
            // gives right -5 and left 5, so x is clamped to -5..5. At the minimum scale 0.2 both
            // limits are 0.
            float xRightLimit = boardLocation.x + boardLocation.width - BOARD_HALF_SIZE.x * scale;
            float xLeftLimit = boardLocation.x + BOARD_HALF_SIZE.x * scale;
            float yTopLimit = boardLocation.y + boardLocation.height - BOARD_HALF_SIZE.y * scale;
            float yBottomLimit = boardLocation.y + BOARD_HALF_SIZE.y * scale;
            position.x = Mathf.Clamp(position.x, xRightLimit < xLeftLimit ? xRightLimit : xLeftLimit, xRightLimit < xLeftLimit ? xLeftLimit : xRightLimit);
            position.y = Mathf.Clamp(position.y, yTopLimit < yBottomLimit ? yTopLimit : yBottomLimit, yTopLimit < yBottomLimit ? yBottomLimit : yTopLimit);
        }

        /// <summary>
        /// Each pan or zoom step moves the accent overlays too, so they stay clamped inside the
        /// visible board.
        /// </summary>
        public virtual void pincherPositioned(TouchPincher pincher, float scale, Vector2 position)
        {
            AccentPositionElements(false, position, scale);
        }

        /// <summary>
        /// Zoom refused (board locked): the lock icon wobbles and the negative sound plays.
        /// </summary>
        public virtual void pincherFailedStartZoom(TouchPincher pincher)
        {
            _animationLockButtonZoom.reinit(null);
            GSUtils.PlaySound("negative");
        }

        /// <summary>
        /// Re-assigns depth after sorting. The selection rectangle is placed right after the
        /// selected pieces, i.e. between them and the rest.
        /// </summary>
        private void ReorderElements()
        {
            // False until the first unselected board piece is reached.
            bool hasSelection = false;
            Array.Sort(_orderElements, delegate (PuzzleElement a, PuzzleElement b)
            {
                return __CompareDisplayOrder(a, b);
            });
            // Depth values start at ELEMENTS_Z_UP and step by 0.01.
            float z = ELEMENTS_Z_UP;
            foreach (PuzzleElement puzzleElement in _orderElements)
            {
                // Deck pieces get no board depth. Their z is set in the deck.
                if (puzzleElement.group_id >= 0)
                {
                    z -= ELEMENTS_Z_STEP;
                    if (!hasSelection && !puzzleElement.inSelection)
                    {
                        hasSelection = true;
                        _selectionRectangle.transform.localPosition = new Vector3(0f, 0f, z);
                        z -= ELEMENTS_Z_STEP;
                    }
                    Vector3 localPosition = puzzleElement.transform.localPosition;
                    localPosition.z = z;
                    puzzleElement.transform.localPosition = localPosition;
                }
            }
            // No unselected piece: the rectangle is placed after all pieces.
            if (!hasSelection)
            {
                z -= ELEMENTS_Z_STEP;
                _selectionRectangle.transform.localPosition = new Vector3(0f, 0f, z);
            }
        }

        /// <summary>
        /// Only ever shows the banner, and only while ShouldShowBanner allows it.
        /// </summary>
        private void UpdateBannerGameEnd()
        {
            if (ShouldShowBanner())
            {
                AdsManagerOld.updateBannerVisible(true, false, false);
            }
        }

        /// <summary>
        /// Banners not yet initialised are initialised. Initialised ones get their touch area
        /// recalculated.
        /// </summary>
        private void RecalculateBannersTouchSize()
        {
            if (_banners != null)
            {
                foreach (GSBanner gsBanner in _banners)
                {
                    if (gsBanner.gameObject.activeInHierarchy)
                    {
                        if (!gsBanner.IsInited())
                        {
                            gsBanner.Initialize();
                        }
                        else
                        {
                            gsBanner.RecalculateTouchAreaSize();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a drop. Neighbours with matching rotation within _connectSize are joined into
        /// one group. The group is then kept on the board (re-running if it had to be shifted),
        /// auto-disabling the edge filter when only grouped pieces remain, and completion is
        /// checked. Returns true if any join happened.
        /// </summary>
        private bool DraggingPuzzleGroupTransformed(bool strongAnimate, bool allowLimit, float delayJoinAnimation, bool isFromHint)
        {
            bool result = false;
            List<PuzzleElement> targetGroup = null;
            foreach (PuzzleElement puzzleElement in _elements)
            {
                // flagSkipDistance marks pieces for the animation: 1 for dragged pieces, 2 for
                // pieces joined to them, 3 for untouched neighbours of joined pieces.
                if (allowLimit)
                {
                    puzzleElement.flagSkipDistance = 0;
                }
                // Hidden and deck pieces never take part in a join.
                if (!puzzleElement.isVisible || puzzleElement.group_id < 0)
                {
                    puzzleElement.flagSkip = true;
                }
                else
                {
                    puzzleElement.flagSkip = _draggingGroup.Contains(puzzleElement);
                    if (allowLimit && puzzleElement.flagSkip)
                    {
                        puzzleElement.flagSkipDistance = 1;
                    }
                }
            }
            // Checks the four grid neighbours of each dragged piece.
            foreach (PuzzleElement puzzleElement in _draggingGroup)
            {
                for (int k = 0; k < 4; k++)
                {
                    int xGrid = puzzleElement.xGrid + _dxlist[k];
                    int yGrid = puzzleElement.yGrid + _dylist[k];
                    // Neighbours outside the grid are skipped.
                    if (xGrid >= 0 && xGrid < _xGrid && yGrid >= 0 && yGrid < _yGrid)
                    {
                        PuzzleElement neighbour = _elements[xGrid, yGrid];
                        if (!neighbour.flagSkip)
                        {
                            // Grid neighbours join only at the same rotation and within the
                            // squared connect distance.
                            if (puzzleElement.rotation != neighbour.rotation)
                            {
                                continue;
                            }
                            // Squared distance between the two pieces' join positions.
                            float mag = Vector2.SqrMagnitude(PuzzleElement.elementJoinDistance(puzzleElement, neighbour, true));
                            if (mag <= _connectSize)
                            {
                                if (!neighbour.flagSkip)
                                {
                                    neighbour.flagSkipDistance = 2;
                                }
                                neighbour.flagSkip = true;
                                // Joined neighbours are collected. Each one is flagged, so a
                                // neighbour shared by two dragged pieces is added once.
                                if (targetGroup == null)
                                {
                                    targetGroup = new List<PuzzleElement>();
                                }
                                targetGroup.Add(neighbour);
                            }
                        }
                    }
                }
            }
            if (targetGroup != null)
            {
                // The drag is over for all its pieces once a join is found.
                foreach (PuzzleElement puzzleElement in _draggingGroup)
                {
                    puzzleElement.isActiveTouchMoving = false;
                }
                // The first joined neighbour is the anchor that every member is aligned to below.
                PuzzleElement element = targetGroup[0];
                // The dragged group leaves the list first, because it is rebuilt into newGroup.
                for (int j = 0; j < _joinedGroups.Count; j++)
                {
                    if (_joinedGroups[j] == _draggingGroup)
                    {
                        _joinedGroups.RemoveAt(j);
                        break;
                    }
                }
                // The merged group counts as placed when any dragged piece is at its solved edge
                // spot, or when any joined piece was already placed.
                bool isBordered = false;
                foreach (PuzzleElement e in _draggingGroup)
                {
                    if (IsElementConnectsToBorder(e))
                    {
                        isBordered = true;
                        break;
                    }
                }
                // A new group starts with id 0 and keeps the dragged group's id when that is
                // non-zero, otherwise the first merged group's id, otherwise a fresh one.
                ElementsGroup newGroup = new ElementsGroup();
                if (newGroup.groupId == 0)
                {
                    newGroup.groupId = _draggingGroup.groupId;
                }
                // A joined piece that belonged to a group brings that whole group, which leaves
                // the list. A single piece is added alone.
                foreach (PuzzleElement puzzleElement in targetGroup)
                {
                    if (puzzleElement.inGroupedCount > 1)
                    {
                        for (int j = 0; j < _joinedGroups.Count; j++)
                        {
                            if (_joinedGroups[j].Contains(puzzleElement))
                            {
                                newGroup.AddRange(_joinedGroups[j]);
                                if (newGroup.groupId == 0)
                                {
                                    newGroup.groupId = _joinedGroups[j].groupId;
                                }
                                _joinedGroups.RemoveAt(j);
                                break;
                            }
                        }
                    }
                    else
                    {
                        newGroup.Add(puzzleElement);
                    }
                    if (puzzleElement.isBordered)
                    {
                        isBordered = true;
                    }
                }
                // The dragged pieces are added last.
                foreach (PuzzleElement e in _draggingGroup)
                {
                    newGroup.Add(e);
                }
                if (newGroup.groupId == 0)
                {
                    newGroup.groupId = _groupId++;
                }
                // The merged group is the only list entry for these pieces.
                _joinedGroups.Add(newGroup);
                
                // Match event for a player join. Joins made by hints are not reported.
                if (_joinedGroups.Count >= 1 && !isFromHint)
                    GPuzzleEventHelper.TryToSendEventIfItsAvailable(_saveid, GPuzzleEvent.g_puzzle_match);
                
                foreach (PuzzleElement puzzleElement in newGroup)
                {
                    puzzleElement.group_id = newGroup.groupId;
                    puzzleElement.isBordered = isBordered;
                    puzzleElement.inGroupedCount = newGroup.Count;
                    // Members are shifted by their offset to the first target, so the joined group
                    // lines up exactly. If any member is placed on the border, the whole group
                    // snaps to its solved position instead.
                    Vector2 elementJoinDistance = PuzzleElement.elementJoinDistance(puzzleElement, element, true);
                    if (puzzleElement.isBordered)
                    {
                        if (!isFromHint)
                            GPuzzleEventHelper.TryToSendEventIfItsAvailable(_saveid, GPuzzleEvent.g_puzzle_inPlace);
                        puzzleElement.positioned = puzzleElement.maskOffset;
                    }
                    else
                    {
                        puzzleElement.positioned = puzzleElement.positioned + elementJoinDistance;
                    }
                }
                // The merged group becomes the drag for the board limit below.
                _draggingGroup = newGroup;
                // When the merged group had to be shifted back onto the board, the routine re-runs
                // with limiting disabled to retry joins at the shifted spot.
                if (LimitDraggingPuzzleGroupOnBoard(false))
                {
                    // Each neighbour of a newly joined piece that is still untouched gets mark 3
                    // for the animation.
                    foreach (PuzzleElement puzzleElement in _draggingGroup)
                    {
                        if (puzzleElement.flagSkipDistance == 2)
                        {
                                
                            for (int k = 0; k < 4; k++)
                            {
                                int xGrid = puzzleElement.xGrid + _dxlist[k];
                                int yGrid = puzzleElement.yGrid + _dylist[k];
                                if (xGrid >= 0 && xGrid < _xGrid && yGrid >= 0 && yGrid < _yGrid)
                                {
                                    PuzzleElement neighbour = _elements[xGrid, yGrid];
                                    if (!neighbour.flagSkip && neighbour.flagSkipDistance == 0)
                                    {
                                        neighbour.flagSkipDistance = 3;
                                    }
                                }
                            }
                        }
                    }
                    // Every member animates to its new position after delayJoinAnimation, over 0.1
                    // s.
                    foreach (PuzzleElement puzzleElement in _draggingGroup)
                    {
                        puzzleElement.startAnimation(true, delayJoinAnimation, 0.1f);
                    }
                    // With the edge filter on and no loose visible non-edge piece left, the filter
                    // is switched off automatically and all deck pieces are shown again.
                    if (_isBorders)
                    {
                        bool hasRedundants = false;
                        foreach (PuzzleElement puzzleElement in _elements)
                        {
                            if (puzzleElement.inGroupedCount <= 1 && !puzzleElement.isBordered && puzzleElement.isVisible)
                            {
                                hasRedundants = true;
                                break;
                            }
                        }
                        if (!hasRedundants)
                        {
                            _isBorders = false;
                            
                            TALNOZOEvent.create("gamescreen_edgeOff")
                                .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                                .param("counter_gs", _evEdgesCounter)
                                .param("time_5s", ((int)(_timer - _timerStartedAt) / 5) * 5)
                                .param("rotation", GameUtils.activeRotation ? "on" : "off")
                                .param("type", "auto")
                                .log();

                            SaveScrollElementsPositions();
                            foreach (PuzzleElement puzzleElement in GameUtils.elementsRandom(_elements))
                            {
                                puzzleElement.fadeIn(0.25f);
                                if (puzzleElement.group_id < 0 && puzzleElement.scrollItem == null)
                                {
                                    ElementMovedInDeck(puzzleElement);
                                }
                            }
                            AnimateScrollElementsPush(0, null);
                            _currentPlatformLayout.OnUpdateEdges(_isBorders);
                        }
                    }
                }
                else
                {
                    // Re-runs the join check at the shifted spot, without limiting again.
                    DraggingPuzzleGroupTransformed(true, false, delayJoinAnimation, isFromHint);
                }
                // The drag ends here. result stays true even if the re-run found nothing more.
                _draggingGroup = null;
                result = true;
            }
            else
            {
                // No join: the group is limited to the board first. If it had to shift, the join
                // check re-runs at the new spot.
                if (!allowLimit || LimitDraggingPuzzleGroupOnBoard(false))
                {
                    // A drop with no join still snaps to the solved spot when any dragged piece is
                    // an upright edge piece near its place.
                    bool isBordered = false;
                    foreach (PuzzleElement puzzleElement in _draggingGroup)
                    {
                        if (IsElementConnectsToBorder(puzzleElement))
                        {
                            isBordered = true;
                            break;
                        }
                    }
                    foreach (PuzzleElement puzzleElement in _draggingGroup)
                    {
                        puzzleElement.isActiveTouchMoving = false;
                        if (isBordered)
                        {
                            if (!isFromHint)
                                GPuzzleEventHelper.TryToSendEventIfItsAvailable(_saveid, GPuzzleEvent.g_puzzle_inPlace);
                            puzzleElement.isBordered = true;
                            puzzleElement.positioned = puzzleElement.maskOffset;
                            puzzleElement.startAnimation(false, delayJoinAnimation, 0.1f);
                        }
                        else
                        {
                            if (strongAnimate)
                            {
                                puzzleElement.startAnimation(false, delayJoinAnimation, 0.1f);
                            }
                        }
                    }
                    // result is always false here; the sound plays on border placement.
                    if (!result && isBordered)
                    {
                        GSUtils.PlaySound("place");
                    }
                }
                else if (DraggingPuzzleGroupTransformed(true, false, delayJoinAnimation, isFromHint))
                {
                    result = true;
                }
            }
            // Clears the drag and the buffer slot on every path, then re-orders depth.
            _draggingGroup = null;
            _bufferDragingGroupOne[0] = null;
            ReorderElements();
            // Completion runs once. It logs, deletes the save, stops input and accent, hides the
            // controls, and animates the board into its result position.
            if (!_wasCompleted && IsPuzzleCompleted())
            {
                // Nested calls from re-runs also reach this point, but _wasCompleted stops the
                // block after the first.
                TALNOZOEvent puzzleSolved = TALNOZOEvent.create("puzzle_solved");
                puzzleSolved
                    .param("id", _spicture_id)
                    .param("rotation", GameUtils.activeRotation ? "on" : "off")
                    .param("size", ((int)GameUtils.activeGameSize + 1) * ((int)GameUtils.activeGameSize + 1))
                    .param("from", GameUtils.activeNextPictures.event_from)
                    .param("continue", _isSave ? "true" : "false")
                    .param("counterDay", TALNOZOEvent.talnozoEventGet_counterDay("puzzle_solved"))
                    .param("counterSession", TALNOZOEvent.talnozoEventGet_counterSession("puzzle_solved"))
                    .param("time_30s", ((int)_timer / 30) * 30)
                    .param("type", _isMystery ? "mystery" : "normal")
                    .param("category", _event_category)
                    .log();
                
                // Daily pictures send the same event a second time under the daily name.
                if (_dday != 0)
                {
                    puzzleSolved.name = "puzzle_solved_daily";
                    puzzleSolved.log();
                }
                // Set before the rest, so banners, saves and layout passes from here on see the
                // solved state.
                _wasCompleted = true;
                GSUtils.PlaySound("final");
                UpdateScreenNameForTimeEvent(_popupManager.commonHandler);
                if (_routineRegionSelection != null)
                {
                    StopCoroutine(_routineRegionSelection);
                    _routineRegionSelection = null;
                }
                _selectionRectangle.gameObject.SetActive(false);

                // Records completion, tells the plugin the picture is solved, and then deletes the
                // save. The order keeps the completion record before the delete.
                TALNOZOPlugin.talnozoSaveCompleted(_saveid, _timer, _previewCounter, _borderCounter);
                TALNOZOPlugin.talnozoOnPictureSolved(_popupGameResult.solvedPictureId);
                // The save is deleted on completion. Its returned name is kept for sharing.
                _popupGameResult.shareName = TALNOZOPlugin.talnozoSaveDelete(_saveid, false);
                // Cancels every touch and turns off board input, so no drag continues on the
                // solved board.
                GSTouchManager.shared.cancelTouches();
                _mainTouchPerformer.isActive = false;
                _actionAccent.cancel();
                UpdateBannerGameEnd();
                // Mystery puzzles swap the preview for the real picture once solved.
                if (_isMystery)
                {
                    TALNOZOCore.Processor.shared._loadSprite(_spritePreview, _spriteBufferGame.address);
                }

                // Each layout hides its play-only parts.
                foreach (GameScreenABDesign platformDeckLayout in _platformDeckLayouts)
                {
                    platformDeckLayout.HideCompleted();
                }

                foreach (RootControl rootControl in _rootControls)
                {
                    rootControl.gameObject.SetActive(false);
                }

                if (_bottomSpace != null)
                {
                    _bottomSpace.gameObject.SetActive(false);
                }

                // Board start scale and position are captured once, so this lerp is linear, unlike
                // the re-read start in CoTapAny.
                float sboard = Mathf.Min(_maxBoardPosition.x - _minBoardPosition.x, _maxBoardPosition.y - _minBoardPosition.y);
                Vector3 startScale = _rootElements.localScale;
                Vector3 startPosition = _rootElements.position;
                GSActionHelper.RunAction(gameObject, new Delegate(0.5f, delegate(Delegate action, GameObject target)
                {
                    // Tablets use entry 3 or 4 by orientation, phones entry 5.
                    int layoutType_ = _popupManager.layoutOrientation == GSPopupManager.Orientation.PadLanscape ? 1 : 0;

                    if (_isPhone)
                    {
                        layoutType_ = 5;
                    }
                    else
                    {
                        layoutType_ += 3;
                    }

                    GSLayoutV2 gsl = _gameCompletedLayouts[layoutType_].completedPlace;
                    Vector2 anAct = gsl.dAnchorPoint.getActual();
                    Vector3 pos1 = gsl.transform.TransformPoint(-gsl.cwidth * anAct.x, -gsl.cheight * anAct.y, 0f);
                    Vector3 pos2 = gsl.transform.TransformPoint(gsl.cwidth * (1f - anAct.x), gsl.cheight * (1f - anAct.y), 0f);
                    float s = Mathf.Min(pos2.x - pos1.x, pos2.y - pos1.y);
                    Vector3 newScale = new Vector3(s / sboard, s / sboard, 1f);
                    Vector3 newPos = GSUtils.vec3z(gsl.transform.position, _rootElements.transform.position.z);

                    // The computed fit is overridden by fixed scale and position values per device
                    // type.
                    if (_isPhone)
                    {
                        newScale = new Vector3(0.56f, 0.56f, 1.0f);
                        newPos = new Vector3(0.0f, 0.65f, 0.0f);
                    }
                    else
                    {
                        newScale = new Vector3(0.72f, 0.72f, 1.0f);
                        newPos = new Vector3(0.0f, 0.1f, 0.0f);
                    }

                    _rootElements.localScale = Vector3.Lerp(startScale, newScale, action.time01);
                    _rootElements.position = Vector3.Lerp(startPosition, newPos, action.time01);

                    // Controls slide up 1.5 units over the 0.5 s and are then hidden.
                    _trAnchorControls.localPosition = GSUtils.vec3y(_trAnchorControls.localPosition, action.time01 * 1.5f);
                    if (action.completed)
                    {
                        _trAnchorControls.gameObject.SetActive(false);
                        _isBoardInCompletedPlace = true;
                    }
                }));
                // Set at once as well, so a layout pass during the 0.5 s animation already uses
                // the solved placement.
                _trAnchorControls.gameObject.SetActive(false);
                _isBoardInCompletedPlace = true;

                // The full image event is logged after the 0.5 s placement, with the theme number
                // plus one.
                GSActionHelper.RunAction(_rootElements.gameObject, new Sequence(new Delay(0.5f), new Delegate(0.0f, delegate (Delegate a, GameObject b)
                {
                    TALNOZOEvent.create("gameResult_fullImage").param("color", PlayerPrefs.GetInt("background_number") + 1).log();
                })));
                // Starts the result sequence right away. Its 2.42 s wait lets the player see the
                // solved picture.
                StartCoroutine(CoTapAny());
            }
            return result;
        }

        /// <summary>
        /// Computes one shift that pulls every affected piece inside ±25 minus its half size, and
        /// applies it to all of them so their relative layout is kept. Example: a piece 2 wide at x
        /// = -25 gets +1. Returns true when the shift is under 0.001 on both axes.
        /// </summary>
        private bool LimitDraggingPuzzleGroupOnBoard(bool limitSelections = false)
        {
            Vector2 v = Vector2.zero;
            // All pieces filtered to the selection, or the current drag.
            IEnumerable collection;
            if (limitSelections)
            {
                collection = _elements;
            }
            else
            {
                collection = _draggingGroup;
            }
            foreach (PuzzleElement puzzleElement in collection)
            {
                if (!limitSelections || puzzleElement.inSelection)
                {
                    Vector2 size = puzzleElement.rotatedSize;
                    // The first piece outside an edge fixes the shift direction on that axis. A
                    // piece outside the other edge is ignored once the shift points the other way.
                    if (v.x >= 0f && puzzleElement.positioned.x < -BOARD_HALF_SIZE.x + 0.5f * size.x)
                    {
                        v.x = Mathf.Max(v.x, -BOARD_HALF_SIZE.x + 0.5f * size.x - puzzleElement.positioned.x);
                    }
                    else if (v.x <= 0f && puzzleElement.positioned.x > BOARD_HALF_SIZE.x - 0.5f * size.x)
                    {
                        v.x = Mathf.Min(v.x, BOARD_HALF_SIZE.x - 0.5f * size.x - puzzleElement.positioned.x);
                    }

                    if (v.y >= 0f && puzzleElement.positioned.y < -BOARD_HALF_SIZE.y + 0.5f * size.y)
                    {
                        v.y = Mathf.Max(v.y, -BOARD_HALF_SIZE.y + 0.5f * size.y - puzzleElement.positioned.y);
                    }
                    else if (v.y <= 0f && puzzleElement.positioned.y > BOARD_HALF_SIZE.y - 0.5f * size.y)
                    {
                        v.y = Mathf.Min(v.y, BOARD_HALF_SIZE.y - 0.5f * size.y - puzzleElement.positioned.y);
                    }
                }
            }
            foreach (PuzzleElement puzzleElement in collection)
            {
                if (!limitSelections || puzzleElement.inSelection)
                {
                    puzzleElement.positioned += v;
                }
            }
            // A tolerance of 0.001 on each axis counts as no shift.
            return v.x <= 0.001f && v.x >= -0.001f && v.y <= 0.001f && v.y >= -0.001f;
        }

        private bool IsBorderContainsElement(PuzzleElement element)
        {
            // Edge pieces are those in the first or last row or column.
            return element.xGrid == 0 || element.yGrid == 0 || element.xGrid == _xGrid - 1 || element.yGrid == _yGrid - 1;
        }

        /// <summary>
        /// One begin, one add per piece in grid order, then one commit. Flag bit 1 marks a piece
        /// placed on the border, which LoadSavedProgress reads back.
        /// </summary>
        private void SaveElementsState()
        {
            TALNOZOPlugin.talnozoSaveBegin();
            foreach (PuzzleElement puzzleElement in _elements)
            {
                TALNOZOPlugin.talnozoSaveAdd(puzzleElement.group_id, puzzleElement.xGrid, puzzleElement.yGrid, puzzleElement.positioned.x, puzzleElement.positioned.y, (int)puzzleElement.rotation, puzzleElement.isBordered ? 1 : 0);
            }
            // The commit carries the play time and the preview and edge counters.
            TALNOZOPlugin.talnozoSaveCommit(_saveid, _timer, _previewCounter, _borderCounter);
        }

        /// <summary>
        /// Only an upright edge piece within the connect distance of its solved position counts as
        /// placed.
        /// </summary>
        private bool IsElementConnectsToBorder(PuzzleElement element)
        {
            // Rotation must be Up, the piece must be on the grid's edge, and it must be within the
            // squared connect distance of its solved spot.
            if (element.rotation == PuzzleElement.Rotation.Up)
            {
                if (IsBorderContainsElement(element))
                {
                    float mag = (element.positioned - element.maskOffset).sqrMagnitude;
                    if (mag <= _connectSize)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Solved means one group holding every piece and placed on the border.
        /// </summary>
        private bool IsPuzzleCompleted()
        {
            return _joinedGroups.Count == 1 && _joinedGroups[0].Count >= _xGrid * _yGrid && _joinedGroups[0][0].isBordered;
        }

        /// <summary>
        /// val blends white and black and opacity fades the overlays, set on every accent material
        /// at once.
        /// </summary>
        private void SetAccentWhiteBlackValue(float val, float opacity)
        {
            // The pulse opacity is scaled by 0.3, so the overlay peaks at 30%.
            opacity *= ANIMATION_DECK_CTRLS_TIME;
            foreach (KeyValuePair<Texture2D, Material> keyValuePair in _accentMaterials)
            {
                keyValuePair.Value.SetFloat("_whiteBlack", val);
                keyValuePair.Value.SetFloat("_opacity", opacity);
            }
        }

        /// <summary>
        /// Picks the pieces to highlight when recreateList is true, then clamps each overlay to the
        /// visible board. The pan callback calls it with false to move only.
        /// </summary>
        private void AccentPositionElements(bool recreateList, Vector2 position, float scale)
        {
            if (recreateList)
            {
                _accentElements.Clear();
                int scrollChildrenAmount = 0;
                foreach (PuzzleElement puzzleElement in _elements)
                {
                    puzzleElement.accentRenderer.gameObject.SetActive(false);
                    if (puzzleElement.group_id < 0)
                    {
                        scrollChildrenAmount += 1;
                    }
                    // Candidates are loose or small-group (5 pieces or fewer) board pieces that
                    // are visible and not placed.
                    if (!puzzleElement.isBordered && puzzleElement.inGroupedCount <= 5 && puzzleElement.isVisible && puzzleElement.group_id >= 0)
                    {
                        _accentElements.Add(puzzleElement);
                    }
                }
                // Accents only when few pieces are left: if loose board pieces plus deck pieces
                // exceed 15% of all pieces, nothing is highlighted. Example: 100 pieces with 16
                // remaining shows no accent.
                if (_accentElements.Count + scrollChildrenAmount > 0.15f * _elements.Length)
                {
                    _accentElements.Clear();
                }
                foreach (PuzzleElement puzzleElement in _accentElements)
                {
                    puzzleElement.accentRenderer.gameObject.SetActive(true);
                }
            }
            // Overlays are kept inside the visible board area.
            Rect boardLocation = GetBoardLocation();
            foreach (PuzzleElement puzzleElement in _accentElements)
            {
                Vector2 size = puzzleElement.rotatedSize;
                // Overlays are clamped inside the visible board and drawn at z -47.
                puzzleElement.accentRenderer.transform.position = new Vector3(Mathf.Clamp(puzzleElement.transform.position.x, boardLocation.x + size.x * 0.5f * scale, boardLocation.x + boardLocation.width - size.x * 0.5f * scale), Mathf.Clamp(puzzleElement.transform.position.y, boardLocation.y + size.y * 0.5f * scale, boardLocation.y + boardLocation.height - size.y * 0.5f * scale), -47f);
            }
        }

        private IEnumerator CoDelayTouchMode(GSTouch touch)
        {
             yield return new WaitForSeconds(.5f);
        }

        /// <summary>
        /// Example: dragging from (2, 3) to (-1, 0) gives corners (-1, 0) and (2, 3).
        /// </summary>
        private bool IsElementInSelection(PuzzleElement element)
        {
            Vector2 pos1 = new Vector2(element.positioned.x - element.rotatedSize.x * 0.5f, element.positioned.y - element.rotatedSize.y * 0.5f);
            Vector2 pos2 = new Vector2(element.positioned.x + element.rotatedSize.x * 0.5f, element.positioned.y + element.rotatedSize.y * 0.5f);
            Vector2 selectionPos1 = new Vector2(_selectionFrom.x < _selectionTo.x ? _selectionFrom.x : _selectionTo.x, _selectionFrom.y < _selectionTo.y ? _selectionFrom.y : _selectionTo.y);
            Vector2 selectionPos2 = new Vector2(_selectionFrom.x < _selectionTo.x ? _selectionTo.x : _selectionFrom.x, _selectionFrom.y < _selectionTo.y ? _selectionTo.y : _selectionFrom.y);

            // Strict overlap test. Touching edges do not select.
            return pos1.x < selectionPos2.x && pos2.x > selectionPos1.x && pos1.y < selectionPos2.y && pos2.y > selectionPos1.y;
        }

        private void UpdateRegionSelectionTips()
        {
            if (_isModeTipGroupSelection)
            {
                return;
            }
        }
        
        /// <summary>
        /// Redraws the rectangle and updates each piece's inSelection. Depth is re-ordered only
        /// when something changed.
        /// </summary>
        private void OnSelectionRegionUpdated()
        {
            // Board corners at ±25 plus the two selection corners.
            _selectionRectangle.updateMesh(new Vector2(-BOARD_HALF_SIZE.x, BOARD_HALF_SIZE.y), new Vector2(BOARD_HALF_SIZE.x, -BOARD_HALF_SIZE.y), _selectionFrom, _selectionTo);
            bool selectionUpdated = false;
            foreach (PuzzleElement element in _elements)
            {
                // Only loose, unplaced, visible board pieces are selected individually. A group is
                // selected whole when any of its unplaced members overlaps the region.
                if (element.isBordered || element.inGroupedCount > 1 || element.group_id < 0 || !element.isVisible)
                {
                    continue;
                }
                bool inSelection = IsElementInSelection(element);
                if (inSelection != element.inSelection)
                {
                    element.inSelection = inSelection;
                    selectionUpdated = true;
                }
            }
            // A group counts as selected when any of its unplaced members overlaps the region, and
            // all its unplaced members then follow.
            foreach (ElementsGroup elementsGroup in _joinedGroups)
            {
                bool selected = false;
                foreach (PuzzleElement puzzleElement in elementsGroup)
                {
                    if (puzzleElement.isBordered)
                    {
                        continue;
                    }
                    bool inSelection = IsElementInSelection(puzzleElement);
                    if (inSelection)
                    {
                        selected = true;
                        break;
                    }
                }
                foreach (PuzzleElement puzzleElement2 in elementsGroup)
                {
                    if (puzzleElement2.isBordered)
                    {
                        continue;
                    }
                    if (puzzleElement2.inSelection != selected)
                    {
                        puzzleElement2.inSelection = selected;
                        selectionUpdated = true;
                    }
                }
            }
            // Selected pieces move above the rectangle in depth.
            if (selectionUpdated)
            {
                ReorderElements();
            }
        }

        /// <summary>
        /// Adds a piece to the end of the deck. group_id must already hold its negative slot id,
        /// because it becomes the item order.
        /// </summary>
        private void ElementMovedInDeck(PuzzleElement element)
        {
            // Adds the piece as a new deck item, re-parents it, sizes it for the deck and appends
            // it to _scrollElements.
            if (_isBannerSquare)
            {
                bool horizontal_ = (_popupManager.layoutOrientation == GSPopupManager.Orientation.PadLanscape);
                float slotSize = (horizontal_ ? _tpScrollDeck.boxSize.x : _tpScrollDeck.boxSize.y) / 3f;
                
                
                // Square layout: only every third item takes space, so three pieces share a
                // column.
                element.scrollItem = _scrollDeck.addInstantiateItem(_scrollElements.Count % 3 == 0 ? slotSize : 0f);
                
                // Slot position from the piece's index in the deck, counted before it is appended.
                Vector3 pos_ = GSUtils.vec3z(CalcElementEndPosition(null, _scrollElements.Count), -0.2f);

                var deckScale = 0.85f * slotSize / Mathf.Max(element.rotatedSize.x, element.rotatedSize.y);

                // Example: group id -3 becomes item order 3.
                element.scrollItem.order = -element.group_id;
                // Re-parents with the world position kept, then scale and local position are reset
                // for the deck.
                element.transform.SetParent(element.scrollItem.gobj.transform, true);
                element.transform.localScale = Vector3.one;
                element.transform.localPosition = pos_;

                SaveScrollElementPosition(element, _scrollElements.Count);
                element.scale = new Vector2(deckScale, deckScale);
                element.touchPerformer.boxSize = element.size * deckScale;
            }
            else
            {
                bool horizontal_ = _currentPlatformLayout.layoutDeck.dAnchor.defaultValue == GSLayoutV2.enAnchor.right || _currentPlatformLayout.layoutDeck.dAnchor.defaultValue == GSLayoutV2.enAnchor.left;

                var deckScale = 0.8f * (horizontal_ ?
                    _tpScrollDeck.boxSize.x / element.rotatedSize.x :
                    _tpScrollDeck.boxSize.y / element.rotatedSize.y);
                
                // Item length along the deck: the rotated size across the scroll axis times the
                // deck scale, plus 20% spacing.
                element.scrollItem = _scrollDeck.addInstantiateItem((horizontal_ ? element.rotatedSize.y : element.rotatedSize.x) * deckScale * 1.2f);
                
                element.scrollItem.order = -element.group_id;
                element.transform.SetParent(element.scrollItem.gobj.transform, true);
                element.transform.localScale = Vector3.one;
                // Deck pieces sit at z -0.2 inside their item.
                element.transform.localPosition = new Vector3(0f, 0f, -0.2f);

                // Records the start position for a later push animation.
                SaveScrollElementPosition(element, _scrollElements.Count);

                element.scale = new Vector2(deckScale, deckScale);
                element.touchPerformer.boxSize = element.size * deckScale;
            }

            
            // Any drag flag is cleared once the piece is in the deck.
            element.isActiveTouchMoving = false;
            
            _scrollElements.Add(element);

            // Tells the plugin the deck has pieces.
            TALNOZOPlugin.talnozoAdsSetIsSomeInDeck(true);
        }

        /// <summary>
        /// Removes a piece from the deck. With reset it becomes a loose board piece at scale 1, and
        /// the remaining items slide into place. The index is read before removal so the push
        /// animation starts there.
        /// </summary>
        private void ElementMovedFromDeck(PuzzleElement element, bool reset, bool isFromHint)
        {
            // With reset true, the piece becomes loose on the board (group 0) under _rootElements
            // at scale 1.
            if (reset)
            {
                element.group_id = 0;

                if (!isFromHint)
                    GPuzzleEventHelper.TryToSendEventIfItsAvailable(_saveid, GPuzzleEvent.g_puzzle_dragOut);
                
                element.transform.SetParent(_rootElements, true);
                element.transform.localScale = Vector3.one;
                element.scale = Vector2.one;
                element.touchPerformer.boxSize = element.size;
            }
            // The index is read before the removal, so the push starts from the old slot.
            int ind = _scrollElements.IndexOf(element);
            if (reset)
            {
                SaveScrollElementsPositions();
            }
            // Removed from both the list and the scroll control.
            _scrollElements.RemoveAt(ind);
            _scrollDeck.removeItem(element.scrollItem);
            if (reset)
            {
                AnimateScrollElementsPush(ind, null);
            }
            // Cleared last, after the item has been removed.
            element.scrollItem = null;
            TALNOZOPlugin.talnozoAdsSetIsSomeInDeck(_scrollElements.Count > 0);
        }

        /// <summary>
        /// Batch form of ElementMovedFromDeck. Without reset the pieces keep their deck ids and
        /// look, and are only detached from the deck.
        /// </summary>
        private void ElementsMovedFromDeck(IEnumerable<PuzzleElement> elements, bool reset)
        {
            // Same steps as ElementMovedFromDeck, for many pieces at once.
            if (reset)
            {
                foreach (PuzzleElement element in elements)
                {
                    element.group_id = 0;
                    element.transform.SetParent(_rootElements, true);
                    element.transform.localScale = Vector3.one;
                    element.scale = Vector2.one;
                    element.touchPerformer.boxSize = element.size;
                }
            }
            if (reset)
            {
                SaveScrollElementsPositions();
            }
            // Removes every given piece from the deck list.
            GSUtils.removeItems(ref _scrollElements, elements);
            TALNOZOPlugin.talnozoAdsSetIsSomeInDeck(_scrollElements.Count > 0);
            // Items are collected first and removed from the scroll control in one call.
            var itemsToRemove = new List<GSScrollCtrl.Item>();
            foreach (var elem in elements)
            {
                itemsToRemove.Add(elem.scrollItem);
            }
            _scrollDeck.removeItems(itemsToRemove);
            if (reset)
            {
                AnimateScrollElementsPush(0, null);
            }
            // Every removed piece's item link is cleared.
            foreach (PuzzleElement element in elements)
            {
                element.scrollItem = null;
            }
        }

        /// <summary>
        /// Records the slot's world position as the start point of the next push animation.
        /// </summary>
        private void SaveScrollElementPosition(PuzzleElement element, int ind)
        {
            // Pieces without an item are skipped.
            if (element.scrollItem == null)
            {
                return;
            }
            switch (_scrollDeck.direction)
            {
                case GSScrollCtrl.enDirection.FloatX:
                case GSScrollCtrl.enDirection.StrongX:
                    if (_isBannerSquare)
                    {
                        float slotSize = _scrollDeck.size.y / 3f;
                        element.scrollPushStartPosition = _scrollDeck.mover.TransformPoint(new Vector3((ind % 3 == 0 ? 0f : -slotSize * 0.5f) + element.scrollItem.offsetFromMover, (1 - ind % 3) * slotSize, 0f));
                    }
                    else
                    {
                        // Right-to-left layouts mirror the offset along x.
                        element.scrollPushStartPosition = _scrollDeck.mover.TransformPoint(new Vector3(GSUtils.rightToLeft ? -element.scrollItem.offsetFromMover : element.scrollItem.offsetFromMover, 0f, 0f));
                    }
                    break;
                case GSScrollCtrl.enDirection.FloatY:
                case GSScrollCtrl.enDirection.StrongY:
                    if (_isBannerSquare)
                    {
                        float slotSize = _scrollDeck.size.x / 3f;
                        element.scrollPushStartPosition = _scrollDeck.mover.TransformPoint(new Vector3((ind % 3 - 1) * slotSize, (ind % 3 == 0 ? 0f : slotSize * 0.5f) + element.scrollItem.offsetFromMover, 0f));
                    }
                    else
                    {
                        // Vertical deck: the slot's position along y from the mover, converted to
                        // world space.
                        element.scrollPushStartPosition = _scrollDeck.mover.TransformPoint(new Vector3(0f, element.scrollItem.offsetFromMover, 0f));
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns where a piece entering the deck should animate to. If its item lies outside the
        /// visible deck, a random point along the deck is used so it still flies toward the tray.
        /// </summary>
        private Vector2 LimitScrollElementPushPosition(PuzzleElement element, int index)
        {
            // Pieces without an item get the zero vector.
            if (element.scrollItem == null)
            {
                return Vector2.zero;
            }
            switch (_scrollDeck.direction)
            {
                case GSScrollCtrl.enDirection.FloatX:
                case GSScrollCtrl.enDirection.StrongX:
                    {
                        var itemX = element.scrollItem.gobj.transform.localPosition.x;
                        var toleft_ = GSUtils.rightToLeft;
                        if (toleft_)
                        {
                            itemX = -itemX;
                        }
                        // Horizontal deck: the piece's extent is tested against 0 and the deck's
                        // visible width.
                        if (
                            itemX + element.rotatedSize.x * element.scale.y * 0.5f < 0 ||
                            itemX + element.rotatedSize.x * element.scale.x * 0.5f > _scrollDeck.size.x)
                        {
                            // Called for its side effect: it fills scrollPushEndPosition, whose y
                            // is used next.
                            CalcElementEndPosition(element, index);
                            return new Vector2(
                                toleft_ ? -UnityEngine.Random.Range(0f, _scrollDeck.size.x) : (UnityEngine.Random.Range(0f, _scrollDeck.size.x)),
                                element.scrollPushEndPosition.y);
                        }
                        break;
                    }
                case GSScrollCtrl.enDirection.FloatY:
                case GSScrollCtrl.enDirection.StrongY:
                    if (element.scrollItem.gobj.transform.localPosition.y - element.rotatedSize.y * element.scale.y * 0.5f > 0 ||
                        element.scrollItem.gobj.transform.localPosition.y - element.rotatedSize.y * element.scale.y * 0.5f < -_scrollDeck.size.y)
                    {
                        CalcElementEndPosition(element, index);
                        return new Vector2(element.scrollPushEndPosition.x, -element.scrollItem.gobj.transform.localPosition.y - UnityEngine.Random.Range(0f, _scrollDeck.size.y));
                    }
                    break;
            }
            // Visible slot: the computed end position is used as it is.
            CalcElementEndPosition(element, index);
            return element.scrollPushEndPosition;
        }

        private void SaveScrollElementsPositions()
        {
            // Records every deck piece's current slot, in list order.
            int k = 0;
            foreach (PuzzleElement element in _scrollElements)
            {
                SaveScrollElementPosition(element, k++);
            }
        }

        /// <summary>
        /// Slides every deck piece from its recorded start to its slot. exceptElement, the piece
        /// being dragged in, is snapped to its slot instead.
        /// </summary>
        private void AnimateScrollElementsPush(int baseIndex, PuzzleElement exceptElement)
        {
            int ind = -1;
            foreach (PuzzleElement element in _scrollElements)
            {
                ind += 1;
                if (element == exceptElement)
                {
                    element.scrollTimeAnimation = 0f;
                    CalcElementEndPosition(element, ind);
                    element.transform.localPosition = GSUtils.vec3z(element.scrollPushEndPosition, -0.2f);
                    continue;
                }
                // The recorded start is in world space and is converted into the item's own space.
                Vector3 startPosition = element.transform.parent.InverseTransformPoint(element.scrollPushStartPosition);
                startPosition.z = -0.2f;
                element.transform.localPosition = startPosition;
                element.scrollPushStartPosition = startPosition;

                CalcElementEndPosition(element, ind);
                element.scrollTimeAnimated = 0f;
                // No scale animation, unlike a move-in, which sets a scale pair.
                element.scrollPushScale = null;
                // Push duration: 0.15 s in the square layout, 0.25 s otherwise.
                element.scrollTimeAnimation = _isBannerSquare ? 0.15f : 0.25f;
                element.updateScrollItemForAnimation();

            }
        }

        /// <summary>
        /// List of joined pieces plus the shared group id written to each member.
        /// </summary>
        private class ElementsGroup : List<PuzzleElement>
        {
            /// <summary>
            /// Id written to every member as group_id.
            /// </summary>
            public int groupId;
        }

        private class HintElement
        {
            /// <summary>
            /// Exactly one of element and group is set.
            /// </summary>
            public PuzzleElement element;
            public ElementsGroup group;
            /// <summary>
            /// order1 ranks the kind of candidate, order2 is a random tie-break.
            /// </summary>
            public int order1;
            public int order2;
        }

        /// <summary>
        /// Indices into _gameCompletedLayouts.
        /// </summary>
        private enum LayoutType
        {
            /// <summary>
            /// Only entries 3 to 5 are used in this file.
            /// </summary>
            IpadHorizontal = 0,
            IpadVertical = 1,
            Iphone = 2,
            AndroidPadHorizontal = 3,
            AndroidPadVertical = 4,
            AndroidPhone = 5,
        }

        /// <summary>
        /// Indices into _platformDeckLayouts.
        /// </summary>
        private enum PlatformType
        {
            /// <summary>
            /// Only AndroidPad and AndroidPhone are chosen, and entry 1 is also read on iPhone X.
            /// </summary>
            Ipad = 0,
            Iphone = 1,
            AndroidPad = 2,
            AndroidPhone = 3,
        }

        /// <summary>
        /// One saved piece, mirroring the fields of the plugin callback.
        /// </summary>
        private struct Save
        {
            public int xgrid;
            public int ygrid;
            public int group;
            public float xpos;
            public float ypos;
            public int rotation;
            public int flags;
        }

        private enum SelectionRegionTouchModes
        {
            /// <summary>
            /// Region-selection state: None, then Selection while the rectangle is drawn, then
            /// WaitForMove after release with pieces selected, then Move while the next touch drags
            /// them.
            /// </summary>
            None = 1,
            Selection = 2,
            WaitForMove = 3,
            Move = 4,
        }

        /// <summary>
        /// Restores a save. Pieces with a negative group go to the deck, pieces with group 0 stay
        /// loose, and positive groups are rebuilt one id per pass. _groupId is kept above every
        /// loaded id so new groups never collide.
        /// </summary>
        private void LoadSavedProgress()
        {
            // The static target is set only for the duration of the load, and the buffer is
            // cleared just before it.
            __ProcessorEnumerateSaveElements = this;
            _frameSaves.Clear();
            TALNOZOPlugin.talnozoSaveLoad(_saveid, __DelegateEnumerateSaveElements, ref _timer, ref _previewCounter, ref _borderCounter);
            __ProcessorEnumerateSaveElements = null;
            // The time at load, so event times measure this visit.
            _timerStartedAt = _timer;
            for (int j = 0; j < _frameSaves.Count; j++)
            {
                Save save = _frameSaves[j];
                // Grid cell from the save. Rotation is applied at once, without animation.
                PuzzleElement element = _elements[save.xgrid, save.ygrid];
                element.rotation = (PuzzleElement.Rotation)save.rotation;
                element.transform.localEulerAngles = new Vector3(0f, 0f, element.rotationAngle);
                if (save.group < 0)
                {
                    element.group_id = save.group;
                    // group_id must be set first, because ElementMovedInDeck takes it as the item
                    // order.
                    ElementMovedInDeck(element);
                }
                else
                {
                    element.positioned = new Vector2(save.xpos, save.ypos);
                    element.transform.localPosition = element.positioned;
                    // Bit 1 of the saved flags marks a piece placed on the border.
                    element.isBordered = ((save.flags & 1) != 0);
                }
                // Deck and loose entries are removed so only grouped entries remain for the passes
                // below.
                if (save.group <= 0)
                {
                    _frameSaves.RemoveAt(j);
                    j--;
                }
            }
            ElementsGroup joinedGroup;
            // Each pass takes the first remaining entry's group and collects all entries with that
            // id. Example: groups 4, 7, 4 give group 4 with two pieces, then group 7, then an
            // empty pass that ends the loop.
            for (;;)
            {
                joinedGroup = null;
                for (int j = 0; j < _frameSaves.Count; j++)
                {
                    Save save = _frameSaves[j];
                    if (joinedGroup == null)
                    {
                        joinedGroup = new ElementsGroup();
                        _joinedGroups.Add(joinedGroup);
                        joinedGroup.groupId = save.group;
                        // Keeps the next fresh id above every loaded id.
                        if (_groupId <= joinedGroup.groupId)
                        {
                            _groupId = joinedGroup.groupId + 1;
                        }
                    }
                    if (joinedGroup.groupId == save.group)
                    {
                        PuzzleElement element = _elements[save.xgrid, save.ygrid];
                        joinedGroup.Add(element);
                        _frameSaves.RemoveAt(j);
                        j--;
                    }
                }
                if (joinedGroup != null)
                {
                    foreach (PuzzleElement puzzleElement in joinedGroup)
                    {
                        puzzleElement.group_id = joinedGroup.groupId;
                        puzzleElement.inGroupedCount = joinedGroup.Count;
                    }
                    continue;
                }
                break;
            }
            // Deck order is restored from the saved ids, and pieces are placed at their slots
            // without animation.
            _scrollElements.Sort(delegate (PuzzleElement a, PuzzleElement b)
            {
                return b.group_id.CompareTo(a.group_id);
            });
            // Items are refreshed in slot order before placement.
            _scrollDeck.refreshItems(true);
            int k = -1;
            foreach (PuzzleElement element in _scrollElements)
            {
                k++;
                element.scrollTimeAnimation = 0f;
                CalcElementEndPosition(element, k);
                element.transform.localPosition = GSUtils.vec3z(element.scrollPushEndPosition, -0.2f);
            }
            _frameSaves.Clear();
        }

        /// <summary>
        /// Draws the lock icon and the button colours for the given state on every root control,
        /// phones included.
        /// </summary>
        private void SetLockButtonState(bool isBoardMoveLocked)
        {
            // Sprites 35 and 32 swap between the normal and pressed states depending on lock
            // state; phones use the same pair.
            int spriteIdUnclock = !isBoardMoveLocked ? 35 : 32;
            int pressedSpriteIdUnclock = !isBoardMoveLocked ? 32 : 35;
            int spriteIdUnclockPhone = !isBoardMoveLocked ? 35 : 32;
            int pressedSpriteIdUnclockPhone = !isBoardMoveLocked ? 32 : 35;


            foreach (RootControl rootControl in _rootControls)
            {
                GSButton lockIcon = rootControl.lockButtonSpriteContainer;
                lockIcon.spriteIdUnpressed = _isPhone ? spriteIdUnclockPhone : spriteIdUnclock;
                lockIcon.pressedSpriteId = _isPhone ? pressedSpriteIdUnclockPhone : pressedSpriteIdUnclock;
                // Green when unlocked, grey when locked, at half alpha when pressed.
                lockIcon.spriteColorUnpressed = !isBoardMoveLocked ? new Color(0.17254902f, 0.78039217f, 0.44313726f, 1f) : new Color(0.627451f, 0.627451f, 0.627451f, 1f);
                lockIcon.pressedColor = !isBoardMoveLocked ? new Color(0.17254902f, 0.78039217f, 0.44313726f, 0.5f) : new Color(0.627451f, 0.627451f, 0.627451f, 0.5f);
                lockIcon.sprite.color = lockIcon.spriteColorUnpressed;
                lockIcon.refreshPressed();
            }
            
            // The button takes the icon's colours, so its text matches.
            foreach (RootControl rootControl in _rootControls)
            {
                rootControl.lockButton.colorPressed = rootControl.lockButtonSpriteContainer.pressedColor;
                rootControl.lockButton.colorUnPressed = rootControl.lockButtonSpriteContainer.spriteColorUnpressed;
                if (rootControl.lockButton.uiText != null)
                {
                    rootControl.lockButton.uiText.color = rootControl.lockButton.colorUnPressed;
                }
            }
        }

        /// <summary>
        /// Match by the button's handler.
        /// </summary>
        private static bool ContainsButton(ref TextButton item, GSTouchPerformer.IHandler button)
        {
            if (button == item.button.asHandler)
                return true;

            return false;
        }

        private static bool ContainsButton(ref GSButton item, GSTouchPerformer.IHandler button)
        {
            if (button == item.asHandler)
                return true;

            return false;
        }

        /// <summary>
        /// Slot position of deck entry `index` inside its item. It is non-zero only in the square
        /// layout, where the three entries of a column are offset within it.
        /// </summary>
        private Vector2 CalcElementEndPosition(PuzzleElement element, int index)
        {
            // Returns the slot's position within its item and also stores it on the piece when one
            // is given.
            if (_isBannerSquare)
            {
                bool horizontal_ = (_popupManager.layoutOrientation == GSPopupManager.Orientation.PadLanscape);

                if (horizontal_)
                {
                    float slotSize = _scrollDeck.size.x / 3f;
                    Vector2 slotPosition = new Vector2((index % 3 - 1) * slotSize, (index % 3 == 0 ? 0f : slotSize * 0.5f));
                    if (element != null)
                    {
                        element.scrollPushEndPosition = slotPosition;
                        element.scrollPosition = element.scrollPushEndPosition;
                    }
                    return slotPosition;
                }
                else
                {
                    float slotSize = _scrollDeck.size.y / 3f;
                    Vector2 slotPosition = new Vector2((index % 3 == 0 ? 0f : -slotSize * 0.5f), (1 - index % 3) * slotSize);
                    if (element != null)
                    {
                        element.scrollPushEndPosition = slotPosition;
                        element.scrollPosition = element.scrollPushEndPosition;
                    }
                    return slotPosition;
                }
            }
            else
            {
                // In the plain deck every slot is at the item's origin.
                Vector2 result = Vector2.zero;
                if (element != null)
                {
                    element.scrollPushEndPosition = result;
                    element.scrollPosition = element.scrollPushEndPosition;
                }
                return result;
            }
        }

        /// <summary>
        /// The screen name is also sent to the Android side. It is null for popups other than the
        /// result screen.
        /// </summary>
        private void UpdateScreenNameForTimeEvent(GSPopupManager.IHandler popup)
        {
            // Names: "win_recommended" once the result screen shows, "win_solved" or "game_screen"
            // for this screen, and null otherwise.
            string screenName = null;
            if (popup == _popupGameResult)
            {
                if (_isResultShown)
                {
                    screenName = "win_recommended";
                }
            }
            else if (popup == this)
            {
                screenName = _wasCompleted ? "win_solved" : "game_screen";
            }
            
            // The Java class handle is released after the call.
            using (AndroidJavaClass helper = new AndroidJavaClass("com.calrorex.puzzles.Helper"))
            {
                helper.CallStatic("SetAppScreen", new object[]{screenName});
            }
            
            // The same name is also sent to the plugin's timed screen tracking.
            TALNOZOPlugin.talnozoSetActiveScreenTimed(screenName, true);
        }

        /// <summary>
        /// Adds extra spacers on iPhone X.
        /// </summary>
        private void CheckIphonePlacements()
        {
            // Phone-only layout fix-ups, run once from Start.
            if (_isPhone)
            {
                if (_isPhoneX)
                {
                    // Spacer placed first under root control 3's "anchor" child.
                    Instantiate(_iphoneXAbSpace, _rootControls[3].transform.Find("anchor")).SetAsFirstSibling();
                    _bottomSpace = Instantiate(_iphoneXAbSpaceFooter, _platformDeckLayouts[1].transform);
                    _bottomSpace.SetAsFirstSibling();
                }
                
                if (GameUtils.isIphoneSE)
                {
                    // iPhone SE: the divider lines of the phone layout are set to 0.03 thick.
                    foreach (var line in _platformDeckLayouts[(int)PlatformType.AndroidPhone].iphoneSEVertlines)
                    {
                        line.dWidth.defaultValue = 0.03f;
                    }

                    foreach (var line in _platformDeckLayouts[(int)PlatformType.AndroidPhone].iphoneSEHorislines)
                    {
                        line.dHeight.defaultValue = 0.03f;
                    }
                }
            }
        }
    }
}
