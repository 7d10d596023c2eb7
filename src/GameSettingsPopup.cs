/*
 * Runs the pre-game popup in which the player picks a picture, a puzzle size and a rotation
 * setting, and then starts a game. A picture can come from a pack by id (waitSPicture), from a
 * pack record (loadIPicture), or, after loadOwn, from the photo library, the camera or Facebook.
 * Each entry point and button sets up the visible roots and sets _wait, and Update then polls
 * plugin state for that step on every frame until it finishes or fails. Native enumeration
 * callbacks reach the instance through the static __activeReceiver, which is set only around each
 * plugin call. The chosen picture, size and rotation are passed on through GameUtils statics when
 * Start loads the game scene.
 */
using TALNOZOCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// One instance is the handler for its sizer, switcher, sprites, touch performer, layout, pincher
/// and scroll controls, so each callback tells its source apart by comparing references against the
/// serialized fields.
/// </summary>
public class GameSettingsPopup : MonoBehaviour, GSPopupManager.IHandler, SwitcherCtrl.IHandler, UPJThreadedSprite.IHandler, GSTouchPerformer.IHandler, GSLayoutV2.IHandler, TouchPincher.IHandler, GSScrollCtrl.IHandler, Sizer.IHandler
{
    [SerializeField]
    private GSButton _btnCancel;
    [SerializeField]
    private GSButton _btnStart;
    /// <summary>
    /// Shows either a placeholder thumbnail while the full picture loads or, for mystery pictures,
    /// the icon that must also be loaded before Start is allowed.
    /// </summary>
    [SerializeField]
    private UPJThreadedSprite thSpriteIcon;
    /// <summary>
    /// The main picture in the frame; the pincher moves and scales its transform, and without a
    /// crop this object itself is carried into the game scene.
    /// </summary>
    [SerializeField]
    private UPJThreadedSprite thSpritePicture;
    /// <summary>
    /// Receives the cropped picture file after Start when panning and zooming were enabled; its
    /// load callback triggers the scene change.
    /// </summary>
    [SerializeField]
    private UPJThreadedSprite _thSpriteCropped;
    [SerializeField]
    private Sizer _sizerSizeCtrl;
    [SerializeField]
    private SwitcherCtrl _switcherRotationCtrl;
    [SerializeField]
    private ShapeGridCtrl _gridCtrl;
    [SerializeField]
    private GameObject _loadingSprite;
    [SerializeField]
    private GameObject _tPlayButton;
    [SerializeField]
    private GSUIText _tSize;

    [SerializeField]
    private TabsCtrl _tabsCtrl;
    [SerializeField]
    private TextButton _tbtnOwnPhotos;
    [SerializeField]
    private TextButton _tbtnCamera;
    [SerializeField]
    private TextButton _tbtnFacebook;
    [SerializeField]
    private GSInstantiatePool _poolQuadPictures;
    [SerializeField]
    private GameObject _rootOwnPhotos;
    [SerializeField]
    private GameObject _loadingOwnPhotos;
    [SerializeField]
    private GSScrollCtrl _scrollOwnPhotos;

    [SerializeField]
    private GameObject _rootCamera;
    [SerializeField]
    private GSButton _btnTakeCamera;
    [SerializeField]
    private GameObject _gobjNoAccessPhotos;
    [SerializeField]
    private TextButton _tbtnOpenSettingsPhotos;
    [SerializeField]
    private GameObject _gobjNoAccessCamera;
    [SerializeField]
    private TextButton _tbtnOpenSettingsCamera;

    [SerializeField]
    private GameObject _rootFacebook;
    [SerializeField]
    private GSScrollCtrl _scrollFacebook;
    [SerializeField]
    private GSButton _fbBtnLogin;
    [SerializeField]
    private GameObject _fbLoading;
    [SerializeField]
    private GSInstantiatePool _poolLoadings;
    [SerializeField]
    private GSLayoutV2 _iphoneXButtonSpace;
    [SerializeField]
    private GSLayoutV2 _iphoneXtopSpace;
    /// <summary>
    /// Scroll item holding the loading spinner at the end of the Facebook list; once it becomes
    /// active in the hierarchy, the next page is requested. It is null while no page request is
    /// pending.
    /// </summary>
    private GSScrollCtrl.Item _fbsItemLoadPage;
    /// <summary>
    /// Zero-based Facebook page index, reset on every login and advanced only after a page is built
    /// and more pages remain.
    /// </summary>
    private int _fbPicturesPage;
    [NonSerialized]
    public NextPictures nextPictures;

    /// <summary>
    /// Current polling step for Update; none means nothing is polled.
    /// </summary>
    private enWait _wait;
    /// <summary>
    /// Pack picture id that waitSPicture waits for, matched against enumeration callbacks and
    /// passed to talnozoSPictureActivate on Start.
    /// </summary>
    private int _spicture_id;
    private bool _isMystery;
    private bool _isDaily;
    private bool _handle_time;
    /// <summary>
    /// Time.time taken when waitSPicture starts, used for the loading-time event.
    /// </summary>
    private float _handle_time_value;
    private bool _pincherEnabled;
    [SerializeField]
    private GSTouchPerformer _rootPicture;
    /// <summary>
    /// Set when Start is pressed before the picture is ready; Update then presses Start again once
    /// loading allows it.
    /// </summary>
    private bool _waitWhileSPictureLoaded;
    [NonSerialized]
    public string inapp;
    private bool _isIphone;
    public Transform arrow;
    /// <summary>
    /// Last Facebook login state seen by the fbLogin poll; the UI is changed only when the plugin
    /// reports a different state. Both login paths set it to None before polling starts.
    /// </summary>
    private TALNOZOPlugin.FacebookLoginState _fbLoginState = TALNOZOPlugin.FacebookLoginState.Except;
    private List<FacebookPhotoInfo> _fbPhotos = new List<FacebookPhotoInfo>();
    private List<PhotoInfo> _photos = new List<PhotoInfo>();
    /// <summary>
    /// Size of the picture frame in sprite units, read from the sprite before any resizing.
    /// _enablePincher and pincherLimit use it as the visible area.
    /// </summary>
    private Vector2 _pictureSize = Vector2.one;
    private TouchPincher _pincher = new TouchPincher();
    /// <summary>
    /// Smallest size the sizer offers; the sizer division counts up from it.
    /// </summary>
    private GameUtils.GameSize _minSize = GameUtils.GameSize._3x3;
    

    /// <summary>
    /// Links the pincher to the picture transform, and on an iPhone X enlarges the default heights
    /// of the top and bottom spacer layouts before Start lays them out.
    /// </summary>
    private void Awake()
    {
        _pincher.transformPinch = thSpritePicture.transform;
        _pincher.handler = this;

        if (GameUtils.isIphoneX && _iphoneXButtonSpace != null && _iphoneXtopSpace != null)
        {
            _iphoneXButtonSpace.dHeight.defaultValue = 1.35f;
            _iphoneXtopSpace.dHeight.defaultValue = 1.8f;
        }
    }

    

    /// <summary>
    /// Registers this object as handler for the controls and reads _pictureSize while the sprite
    /// still has its frame size. On an iPhone X it re-runs the root layout so that the taller
    /// spacers from Awake take effect.
    /// </summary>
    private void Start()
    {
        _sizerSizeCtrl.handler = this;
        _switcherRotationCtrl.handler = this;
        _pincher.transformPinch = thSpritePicture.transform;
        _pincher.handler = this;
        _rootPicture.handler = this;

        if (_scrollFacebook != null)
            _scrollFacebook.handler = this;

        if (_tabsCtrl != null)
            _tabsCtrl.build();
        _pictureSize = this.thSpritePicture.sprite.size;
        thSpritePicture.GetComponent<GSLayoutV2>().handler = this;
        if (GameUtils.isIphoneX && _iphoneXButtonSpace != null && _iphoneXtopSpace != null)
            this.GetComponent<GSLayoutV2>().layoutChilds();
    }

    /// <summary>
    /// Polls one step per frame according to _wait. Each branch either leaves _wait unchanged, so
    /// the same check runs again next frame, or moves it to the next step or to none.
    /// </summary>
    private void Update()
    {
        // Enumerates pack pictures; the callback switches _wait to ipicture once the wanted
        // picture is downloaded or active.
        if (_wait == enWait.spicture)
        {
            __activeReceiver = this;
            TALNOZOPlugin.talnozoEnumeratePictures(__DelegateEnumeratePictures);
            __activeReceiver = null;
            // When Start was pressed early, Start is pressed again only if a subscription, the
            // unlimited group or the in-app product gives access. Otherwise the purchase offered
            // by buttonClick is left to finish.
            if (_waitWhileSPictureLoaded)
            {
                if (PuzzlesAbSubscriptionManager.IsSubsBought)
                    buttonClick(_btnStart);
                else if (PuzzlesAbSubscriptionManager.SubsGroup == AbSubscribtionKey.ab_subs_unlim)
                    buttonClick(_btnStart);
                else if (SingletonMonoBehaviour<PuzzlesStore>.Instance.IsIapPurchased(inapp))
                    buttonClick(_btnStart);
            }
        }
        else if (_wait == enWait.ipicture)
        {
            // A picture counts as ready only when the main sprite has loaded and, for mystery
            // pictures, the icon has too.
            if (thSpritePicture.isLoaded)
            {
                if (_isMystery == false || thSpriteIcon.isLoaded)
                {
                    // Adding 0.5 before the int cast rounds to the nearest second, so 2.6 s is
                    // logged as 3.
                    if (_handle_time)
                        TALNOZOEvent.create("image_loadingTime_puzzle").param("id", _spicture_id).param("time_1s", (int)(Time.time - _handle_time_value + 0.5f)).param("connection", TALNOZOPlugin.talnozoGetActiveConnection()).log();

                    _wait = enWait.none;
                    // For non-mystery pictures the placeholder thumbnail from setTempTexture is
                    // dropped now that the full picture is visible.
                    if (_isMystery == false)
                    {
                        thSpriteIcon.gameObject.SetActive(false);
                        thSpriteIcon.clear();
                    }

                    // Library photos take the id the sprite loaded with. Facebook photos first
                    // have to be added through talnozoSyspackAddPicture to get an id, which the
                    // crop on Start then uses.
                    if (GameUtils.activePictureType == TALNOZOPlugin.PictureType.OwnLibrary)
                    {
                        GameUtils.activePictureId = thSpritePicture.picture_id;
                    }
                    else if (GameUtils.activePictureType == TALNOZOPlugin.PictureType.Facebook)
                    {
                        GameUtils.activePictureId = TALNOZOPlugin.talnozoSyspackAddPicture(thSpritePicture.address.fbphoto, GameUtils.activePictureType);
                    }
                    // Calling _enablePincher again now that the texture size is known lets it
                    // widen the sprite to the texture's aspect ratio. Pack pictures keep their
                    // current setting.
                    if (GameUtils.activePictureType == TALNOZOPlugin.PictureType.Facebook || GameUtils.activePictureType == TALNOZOPlugin.PictureType.OwnCamera)
                    {
                        _enablePincher(true, true);
                    }
                    else
                    {
                        _enablePincher(_pincherEnabled, true);
                    }
                    if (_waitWhileSPictureLoaded)
                    {
                        buttonClick(_btnStart);
                    }
                }
            }
            // Runs in the same frame after the ready check. A sprite that is neither loaded nor
            // loading has failed, so the popup closes and a connection error is shown.
            if (!thSpritePicture.isLoaded && !thSpritePicture.isLoading)
            {
                _wait = enWait.none;
                if (GameUtils.isIphone)
                    GSPopupManager.shared.popupCloseTransformAnimation(this, GameUtils.isIphoneX ? -23 : -19.5f, true, true);
                else
                    GSPopupManager.shared.popupClose(this);

                PuzzlesNativeUtils.ShowConnectionErrorAlert();
            }
        }
        else if (_wait == enWait.photosInitialize)
        {
            __activeReceiver = this;
            // The list is emptied on every poll, so repeated enumerations do not add the same
            // photos again.
            _photos.Clear();
            // waitAuth keeps the state unchanged, so the check runs again on every frame
            // until the user answers.
            switch (TALNOZOPlugin.talnozoPhotosEnumerate(__DelegateEnumeratePhotos))
            {
                case TALNOZOPlugin.enPhotosState.waitAuth: break;
                case TALNOZOPlugin.enPhotosState.noAuth:
                    _gobjNoAccessPhotos.SetActive(true);
                    _loadingOwnPhotos.SetActive(false);
                    _wait = enWait.none;
                    break;
                case TALNOZOPlugin.enPhotosState.loaded:
                    _loadingOwnPhotos.SetActive(false);
                    _wait = enWait.none;
                    _buildOwnPhotos(false);
                    break;
            }
            __activeReceiver = null;
        }
        else if (_wait == enWait.fbLogin)
        {
            string error = null;
            TALNOZOPlugin.FacebookLoginState fbState = TALNOZOPlugin.talnozoFacebookLoginState(out error, true);
            // Only a change in login state touches the UI; any state not listed below leaves the
            // views as they are while polling continues.
            if (fbState != _fbLoginState)
            {
                _fbLoginState = fbState;
                switch (_fbLoginState)
                {
                    case TALNOZOPlugin.FacebookLoginState.None:
                        _fbBtnLogin.gameObject.SetActive(true);
                        _fbLoading.SetActive(false);
                        _scrollFacebook.gameObject.SetActive(false);
                        break;
                    case TALNOZOPlugin.FacebookLoginState.SDKLogining:
                        _fbBtnLogin.gameObject.SetActive(false);
                        _fbLoading.SetActive(true);
                        _scrollFacebook.gameObject.SetActive(false);
                        break;
                    // Polling stops here. The spinner item added to the empty list is normally
                    // visible at once, so scrollCtrlScrolling then switches to fbLoadPage.
                    case TALNOZOPlugin.FacebookLoginState.SDKLogged:
                        _wait = enWait.none;
                        _fbBtnLogin.gameObject.SetActive(false);
                        _fbLoading.SetActive(false);
                        _scrollFacebook.gameObject.SetActive(true);
                        GSScrollCtrl.Item iLoading = _scrollFacebook.addInstantiateItem(1.5f);
                        iLoading.addPooledItem(_poolLoadings.instantiatePool(iLoading.gobj.transform, Vector3.zero).GetComponent<GSInstantiatePoolItem>());
                        _fbsItemLoadPage = iLoading;
                        _scrollFacebook.scrollToFloatFirstItem();
                        break;
                }
            }
        }
        else if (_wait == enWait.fbLoadPage)
        {
            bool fbHasNext = false;
            __activeReceiver = this;
            // Cleared before each call, as with the photo list, so only the photos from this call
            // are built.
            _fbPhotos.Clear();
            switch (TALNOZOPlugin.talnozoFacebookLoadPictures(_fbPicturesPage, ref fbHasNext, __DelegateFacebookEnumerateAlbumPictures))
            {
                // Return value 1 leaves everything as it is, so the same page is requested again
                // on the next frame.
                case 1: break;
                // Return value 2 points the pending item at the list's last item; _wait stays
                // fbLoadPage, so the request repeats.
                case 2: _fbsItemLoadPage = _scrollFacebook.lastItem; break;
                case 3:
                    // The last item is the loading spinner; it is removed before the photo rows
                    // are added.
                    _scrollFacebook.removeItem(_scrollFacebook.lastItem);
                    int size = 4;
                    int index = 0;
                    GSScrollCtrl.Item iLine = null;
                    Vector2 iSize = new Vector2(1.8975f, 1.8975f);
                    // Builds rows of four square cells 1.8975 wide. For index 0 to 3, xPos is
                    // -2.84625, -0.94875, 0.94875 and 2.84625, which centres the row, and a new
                    // row item starts whenever index wraps to 0.
                    for (int k = 0; k < _fbPhotos.Count; k++)
                    {
                        FacebookPhotoInfo pInfo = _fbPhotos[k];
                        if (index == 0)
                            iLine = _scrollFacebook.addInstantiateItem(iSize.y);
                        float xPos = iSize.x * (size - 1) * -0.5f + iSize.x * index;
                        GameObject gItem = _poolQuadPictures.instantiatePool(iLine.gobj.transform, new Vector3(xPos, 0f, 0f));
                        IconPicture iPicture = gItem.GetComponent<IconPicture>();
                        iLine.addPooledItem(iPicture.GetComponent<GSInstantiatePoolItem>());
                        // Each thumbnail is laid out at 95% of its cell, which leaves a gap
                        // between cells.
                        iPicture.layout.layoutChilds(iSize.x * 0.95f, iSize.y * 0.95f);
                        Processor.shared.loadSpriteFbPhoto(iPicture.thSprite, pInfo.url_icon, true);
                        iPicture.button.values = new Dictionary<string, object> { { "ltype", "fb-photo" }, { "photo", pInfo } };
                        if (++index >= size)
                            index = 0;
                    }
                    _wait = enWait.none;
                    // When more pages exist, a new spinner is appended. If it is already on screen
                    // because the list is short, the next page is requested at once instead of
                    // waiting for a scroll.
                    if (fbHasNext)
                    {
                        _fbPicturesPage++;
                        GSScrollCtrl.Item iLoading = _scrollFacebook.addInstantiateItem(1.5f);
                        iLoading.addPooledItem(_poolLoadings.instantiatePool(iLoading.gobj.transform, Vector3.zero).GetComponent<GSInstantiatePoolItem>());
                        _fbsItemLoadPage = iLoading;
                        if (_fbsItemLoadPage.gobj.activeInHierarchy)
                        {
                            _fbsItemLoadPage = null;
                            _wait = enWait.fbLoadPage;
                        }
                    }
                    break;
            }
            __activeReceiver = null;
        }
        else if (_wait == enWait.cameraInitialize)
        {
            switch (TALNOZOPlugin.talnozoCameraState())
            {
                // While waiting for permission nothing changes. Authorized shows the take button
                // but keeps polling, because the camera result also arrives through this state.
                case TALNOZOPlugin.enPhotosState.waitAuth: break;
                case TALNOZOPlugin.enPhotosState.noAuth:
                    _gobjNoAccessCamera.SetActive(true);
                    _btnTakeCamera.gameObject.SetActive(false);
                    _wait = enWait.none;
                    break;
                case TALNOZOPlugin.enPhotosState.authorized:
                    _gobjNoAccessCamera.SetActive(false);
                    _btnTakeCamera.gameObject.SetActive(true);
                    break;
                // loaded means the camera has returned, so the state moves on to polling for the
                // taken picture's id.
                case TALNOZOPlugin.enPhotosState.loaded: _wait = enWait.cameraPicture; break;
            }
        }
        else if (_wait == enWait.cameraPicture)
        {
            // The id is negative when no picture is coming, which ends polling, and zero while the
            // camera result is still pending.
            int camId = 0;
            string camPath = TALNOZOPlugin.talnozoCameraPictureId(ref camId);
            if (camId < 0)
                _wait = enWait.none;
            else if (camId > 0)
            {
                // Sets up the same view as a library photo, but loads the picture from the
                // returned file path.
                GameUtils.activePictureType = TALNOZOPlugin.PictureType.OwnCamera;
                GameUtils.activePictureId = camId;
                _isMystery = false;
                _isDaily = false;
                _handle_time = false;
                this.thSpritePicture.allowDraw = !_isMystery;
                _tabsCtrl.gameObject.SetActive(false);
                _setPlayButtonEnabled(false);
                _rootPicture.gameObject.SetActive(true);
                _rootOwnPhotos.SetActive(false);
                _rootCamera.SetActive(false);
                _rootFacebook.SetActive(false);
                _enablePincher(true, true);
                Processor.shared.loadSpriteFile(thSpritePicture, camPath);
                thSpritePicture.gameObject.SetActive(true);
                _wait = enWait.ipicture;


            }
        }
    }

    /// <summary>
    /// Clears the static receiver so that a later native callback cannot reach this destroyed
    /// object.
    /// </summary>
    private void OnDestroy()
    {
        __activeReceiver = null;
    }

    public virtual GameObject popupGetRoot()
    {
        return gameObject;
    }

    /// <summary>
    /// Setup runs only for this popup and only when opened is false. It resets the session, loads
    /// size and rotation, and fits the sizer to the allowed range.
    /// </summary>
    public virtual void popupOpening(GSPopupManager.IHandler popup, bool opened)
    {
        if (!opened && popup == this)
        {
            TALNOZOEvent.create("pregame_popup").log();

            // -1 is written to GameUtils.activeSaveId here; Start does not set it again.
            GameUtils.activeSaveId = -1;
            _setPlayButtonEnabled(true);
            _waitWhileSPictureLoaded = false;

            thSpritePicture.allowDraw = true;

            // The JSON settings give the defaults. The size setting is stored one higher than the
            // enum value, so a setting of 4 becomes enum value 3.
            GameUtils.activeRotation = EBRJson.settings("/game_rotation").asBool;
            GameUtils.activeGameSize = (GameUtils.GameSize)EBRJson.settings("/game_size").asInt - 1;

            // Values the user saved override the defaults only when the settings allow user
            // changes.
            if (EBRJson.settings("/allow_user_settings").asBool)
            {
                GameUtils.activeRotation = TALNOZOPlugin.talnozoSettingsGetBool("game_rotation", GameUtils.activeRotation);
                GameUtils.activeGameSize = (GameUtils.GameSize)(int)TALNOZOPlugin.talnozoSettingsGetInt("game_size", (uint)(int)GameUtils.activeGameSize);
            }

            // The minimum comes from the daily or default setting, stored one higher like
            // game_size, and is clamped to the _3x3.._20x20 range. A saved size below it is raised
            // to it.
            _minSize = (GameUtils.GameSize)((_isDaily ? EBRJson.settings("/min_game_size_daily").asInt : EBRJson.settings("/min_game_size_default").asInt) - 1);
            _minSize = (GameUtils.GameSize)Mathf.Clamp((int)_minSize, (int)GameUtils.GameSize._3x3, (int)GameUtils.GameSize._20x20);
            if ((int)GameUtils.activeGameSize < (int)_minSize)
                GameUtils.activeGameSize = _minSize;
            // Sizer positions run from the minimum upward. With _minSize at 3, divisions is 18 -
            // (3 - 2) = 17, and a size of 5 sits at division 5 - 3 = 2.
            _sizerSizeCtrl.divisions = (18 - ((int)_minSize - 2));
            _sizerSizeCtrl.division = (int)GameUtils.activeGameSize - (int)_minSize;
            _switcherRotationCtrl.ison = GameUtils.activeRotation;
            _gridCtrl.build(GameUtils.activeGameSize);

            // The label shows the number of pieces, (size + 1) squared, so size 5 shows 36.
            _tSize.text = L.text("pregame_size", (int)(GameUtils.activeGameSize + 1) * (int)(GameUtils.activeGameSize + 1));
            if (_gobjNoAccessPhotos != null)
                _gobjNoAccessPhotos.SetActive(false);
            if (_gobjNoAccessCamera != null)
                _gobjNoAccessCamera.SetActive(false);
        }
    }

    /// <summary>
    /// On the closing call where closed is false, only polling stops. After the close has finished,
    /// both photo lists are emptied and the pending page item is dropped.
    /// </summary>
    public virtual void popupClosing(GSPopupManager.IHandler popup, bool closed)
    {
        if (popup == this && closed)
        {
            if (_scrollOwnPhotos != null)
                _scrollOwnPhotos.clear();
            if (_scrollFacebook != null)
                _scrollFacebook.clear();
            _fbsItemLoadPage = null;
        }
        else if (popup == this && !closed)
        {
            _wait = enWait.none;
        }
    }

    public virtual float popupDepth()
    {
        return 10f;
    }

    public virtual bool popupPerformEscape()
    {
        return false;
    }

    public virtual bool popupDefaultAnimation()
    {
        return true;
    }

    public virtual void popupAnimationState(float state)
    {
    }

    public virtual void popupBeforeReTransform(GSPopupManager.ReTransformType type)
    {
    }

    public void PopupAfterReTransform(GSPopupManager.ReTransformType type)
    {
    }

    /// <summary>
    /// Maps the sizer position back to a size: division + 2 + _minSize - 2 is division + _minSize,
    /// so division 2 with minimum 3 gives size 5. The grid and label are rebuilt only when the size
    /// changes.
    /// </summary>
    public virtual void sizerMoved(Sizer sizer)
    {
        if (sizer == _sizerSizeCtrl)
        {
            GameUtils.GameSize size = (GameUtils.GameSize)(sizer.division + 2 + (int)_minSize - 2);
            if (size != GameUtils.activeGameSize)
            {
                GameUtils.activeGameSize = size;
                _gridCtrl.build(GameUtils.activeGameSize);
                _tSize.text = L.text("pregame_size", (int)(size + 1) * (int)(size + 1));
            }
        }
    }

    /// <summary>
    /// The size is saved and logged only when dragging ends, not on every move.
    /// </summary>
    public virtual void sizerEnded(Sizer sizer)
    {
        if (sizer == _sizerSizeCtrl)
        {
            TALNOZOPlugin.talnozoSettingsSetInt("game_size", (uint)(int)GameUtils.activeGameSize);
            TALNOZOEvent.create("pregame_size").param("size", (int)(GameUtils.activeGameSize + 1) * (int)(GameUtils.activeGameSize + 1)).log();
        }
    }

    /// <summary>
    /// Rotation is saved and logged on every toggle.
    /// </summary>
    public virtual void switcherChanged(SwitcherCtrl ctrl)
    {
        if (ctrl == _switcherRotationCtrl)
        {
            GameUtils.activeRotation = ctrl.ison;
            Debug.LogError("CHANGED ROTATION");
            TALNOZOPlugin.talnozoSettingsSetBool("game_rotation", GameUtils.activeRotation);
            TALNOZOEvent.create("pregame_rotate").param("rotation", GameUtils.activeRotation ? "on" : "off").log();
        }
    }

    /// <summary>
    /// The pincher takes the touch only when panning is enabled, the touch is not joined to others
    /// and the picture has loaded. Returning false otherwise lets the touch reach other performers.
    /// </summary>
    public virtual bool touchBegan(GSTouchPerformer touchPerformer, GSTouch touch, ReadOnlyCollection<GSTouchPerformer> casted)
    {
        if (_pincherEnabled && touch.joins.Count == 0 && thSpritePicture.isLoaded && _pincher.touchBegan(touch))
            return true;
        return false;
    }

    /// <summary>
    /// Moves and ends are always forwarded; the pincher works only on touches it accepted in
    /// touchBegan.
    /// </summary>
    public virtual void touchMoved(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast)
    {
        _pincher.touchMoved(touch);
    }

    public virtual void touchEnded(GSTouchPerformer touchPerformer, GSTouch touch, bool isRayCast)
    {
        _pincher.touchEnded(touch);
    }

    public virtual void touchDuplicate(GSTouchPerformer from, GSTouchPerformer to, GSTouchPerformer.enTouchDuplicate mode, ref bool canDuplicate)
    {
    }

    public virtual void pincherLimit(TouchPincher pincher, ref float scale, ref Vector2 position) // only position in root coords
    {
        // Zoom is kept between 1x and 3x. With a frame of 8x8, a sprite of 12x8 and scale 1, x is
        // limited to -2..2 and y is fixed at 0, so the picture always covers the frame.
        scale = Mathf.Clamp(scale, 1f, 3f);
        float root_width = _pictureSize.x;
        float root_height = _pictureSize.y;
        Vector2 p_size = thSpritePicture.sprite.size;
        // If the scaled sprite is narrower than the frame, minX ends up greater than maxX.
        // Mathf.Clamp then returns minX, which moves the picture off centre.
        float minX = root_width * 0.5f - p_size.x * 0.5f * scale;
        float maxX = p_size.x * 0.5f * scale - root_width * 0.5f;
        float minY = root_height * 0.5f - p_size.y * 0.5f * scale;
        float maxY = p_size.y * 0.5f * scale - root_height * 0.5f;

        position.x = Mathf.Clamp(position.x, minX, maxX);
        position.y = Mathf.Clamp(position.y, minY, maxY);
    }

    public virtual void pincherPositioned(TouchPincher pincher, float scale, Vector2 position)
    {
    }

    public virtual void pincherFailedStartZoom(TouchPincher pincher)
    {
    }

    /// <summary>
    /// The first scroll event that finds the spinner item active in the hierarchy starts a page
    /// load. Clearing the field makes that happen only once per spinner.
    /// </summary>
    public virtual void scrollCtrlScrolling(GSScrollCtrl ctrl, GSScrollCtrl.Item item, bool user, bool ended)
    {
        if (ctrl == _scrollFacebook)
        {
            if (_fbsItemLoadPage != null && _fbsItemLoadPage.gobj.activeInHierarchy)
            {
                _fbsItemLoadPage = null;
                _wait = enWait.fbLoadPage;
            }
        }
    }

    public virtual bool scrollCtrlTouchBegan(GSScrollCtrl ctrl, GSTouch touch, ReadOnlyCollection<GSTouchPerformer> casted)
    {
        return true;
    }

    public virtual bool scrollCtrlLimitPosition(GSScrollCtrl ctrl, ref float position, bool isend, GSScrollCtrl.enLimitFlags lflags)
    {
        return false;
    }

    public virtual void scrollCtrlOnReordered(GSScrollCtrl ctrl)
    {
    }

    /// <summary>
    /// Keeps the frame size in step with layout changes; _enablePincher may change the sprite size
    /// afterwards.
    /// </summary>
    public virtual void layoutUpdated(GSLayoutV2 layout)
    {
        _pictureSize = this.thSpritePicture.sprite.size;
    }

    /// <summary>
    /// Returns true only for Cancel and Start. Tab, login, settings, camera and thumbnail buttons
    /// are acted on, but false is returned.
    /// </summary>
    public bool buttonClick(GSTouchPerformer.IHandler button)
    {
        if (button == _btnCancel.asHandler)
        {
            TALNOZOEvent.create("pregame_cancel").param("loaded", thSpritePicture.isLoaded ? "true" : "false").log();
            _wait = enWait.none;
            if (GameUtils.isIphone)
                GSPopupManager.shared.popupCloseTransformAnimation(this, GameUtils.isIphoneX ? -23 : -19.5f, true, true);
            else
                GSPopupManager.shared.popupClose(this);
            return true;
        }
        if (button == _btnStart.asHandler)
        {
            // Start goes ahead only when the picture, and for mystery pictures the icon, has
            // loaded; otherwise the else branch waits and may offer a purchase.
            if (thSpritePicture.isLoaded && (_isMystery == false || thSpriteIcon.isLoaded))
            {
                TALNOZOEvent.create("pregame_start").param("rotation", GameUtils.activeRotation ? "on" : "off").param("size", (int)(GameUtils.activeGameSize + 1) * (int)(GameUtils.activeGameSize + 1)).log();
                _wait = enWait.none;

                TALNOZOPlugin.talnozoSPictureActivate(_spicture_id);

                if (_pincherEnabled)
                {
                    // The crop frame is the square from (-3.945, 3.945) to (3.945, -3.945) in the
                    // parent's space, 7.89 units across. Its corners are turned into the sprite's
                    // local space so that panning and zoom are taken into account.
                    Vector2 handlerTL = thSpritePicture.transform.InverseTransformPoint(thSpritePicture.transform.parent.TransformPoint(new Vector2(-3.945f, 3.945f))); // in local coords
                    Vector2 handlerBR = thSpritePicture.transform.InverseTransformPoint(thSpritePicture.transform.parent.TransformPoint(new Vector2(3.945f, -3.945f))); // in local coords

                    int picture_top = 0;
                    int picture_left = 0;
                    int picture_size = 0;

                    // Maps local units to texels. With a 1200x800 texture on a 12x8 sprite at
                    // scale 1 and no offset: left = 1200 * (-3.945 / 12 + 0.5) = 205, top = 800 *
                    // (0.5 - 3.945 / 8) = 5, and size = 1200 * 7.89 / 12 - 1 = 788.
                    picture_left = (int)(thSpritePicture.textureWidth * (handlerTL.x / thSpritePicture.sprite.size.x + 0.5f));
                    picture_top = (int)(thSpritePicture.textureHeight * (0.5f - handlerTL.y / thSpritePicture.sprite.size.y));
                    picture_size = (int)(thSpritePicture.textureWidth * (handlerBR.x - handlerTL.x) / thSpritePicture.sprite.size.x - 1);
                    
                    // Width and height both use picture_size, so the crop is square; the returned
                    // id replaces the active picture id.
                    GameUtils.activePictureId = TALNOZOPlugin.talnozoCropPicture(GameUtils.activePictureId, picture_left, picture_top, picture_size, picture_size, 0);
                }
                TALNOZOPlugin.talnozoPictureUnTemporary(GameUtils.activePictureId);
                TALNOZOPlugin.talnozoPictureRemoveAllTemporary();

                // With a crop, the scene change waits for the cropped file to load in
                // _thSpriteCropped, handled in threadedSpriteLoaded, and the popup is paused
                // meanwhile.
                if (_pincherEnabled)
                {
                    _thSpriteCropped.handler = this;
                    Processor.shared.loadSpriteFile(_thSpriteCropped, TALNOZOPlugin.talnozoPictureKey(GameUtils.activePictureId));
                    GSPauseObject.pause(base.transform);
                }
                else
                {
                    Processor.shared.clearPictures();

                    // Without a crop, the loaded sprites are detached, tagged and kept alive with
                    // DontDestroyOnLoad so they survive into the game scene. The mystery icon gets
                    // its own tag.
                    if (_isMystery)
                    {
                        thSpriteIcon.handler = null;
                        thSpriteIcon.gameObject.tag = "game_load_texture_mystery";
                        thSpriteIcon.transform.parent = null;
                        thSpriteIcon.allowUnloadWhenInactive = false;
                        DontDestroyOnLoad(thSpriteIcon.gameObject);
                    }
                    thSpritePicture.handler = null;
                    thSpritePicture.gameObject.tag = "game_load_texture";
                    thSpritePicture.transform.parent = null;
                    thSpritePicture.allowUnloadWhenInactive = false;
                    DontDestroyOnLoad(thSpritePicture.gameObject);
                    GameUtils.activeNextPictures = nextPictures;
                    GSSceneLoader.sceneLoad(GameUtils.sceneGame, "1_Load");
                }
            }
            else
            {
                // Disabling the play button also shows the loading sprite and locks the size and
                // rotation controls until the picture is ready.
                _setPlayButtonEnabled(false);
                _waitWhileSPictureLoaded = true;
                    

                if (inapp!=null)
                    if (PuzzlesAbSubscriptionManager.IsSubsBought)
                    { }
                    else if (PuzzlesAbSubscriptionManager.SubsGroup == AbSubscribtionKey.ab_subs_unlim)
                    { }
                    else if (SingletonMonoBehaviour<PuzzlesStore>.Instance.IsIapPurchased(inapp))
                    { }
                    else
                         SingletonMonoBehaviour<PuzzlesStore>.Instance.BuyProduct(inapp);
            }
            return true;
        }
        if (_tbtnOwnPhotos != null && button == _tbtnOwnPhotos.button.asHandler)
        {
            _onClickOwnButtons(_tbtnOwnPhotos);
        }
        else if (_tbtnCamera != null && button == _tbtnCamera.button.asHandler)
        {
            _onClickOwnButtons(_tbtnCamera);
        }
        else if (_tbtnFacebook != null && button == _tbtnFacebook.button.asHandler)
        {
            _onClickOwnButtons(_tbtnFacebook);
        }
        else if (_fbBtnLogin != null && button == _fbBtnLogin.asHandler)
        {
            // Repeats the Facebook tab's login setup so a login can be retried, and restarts
            // paging at 0.
            _fbLoginState = TALNOZOPlugin.FacebookLoginState.None;
            _fbBtnLogin.gameObject.SetActive(true);
            _fbLoading.SetActive(false);
            _scrollFacebook.gameObject.SetActive(false);
            TALNOZOPlugin.talnozoFacebookLogin(true);
            _wait = enWait.fbLogin;
            _fbPicturesPage = 0;
        }
        else if (_tbtnOpenSettingsPhotos != null && button == _tbtnOpenSettingsPhotos.button.asHandler)
        {
            TALNOZOPlugin.talnozoOpenSettingsApp();
        }
        else if (_tbtnOpenSettingsCamera != null && button == _tbtnOpenSettingsCamera.button.asHandler)
        {
            TALNOZOPlugin.talnozoOpenSettingsApp();
        }
        else if (_btnTakeCamera != null && button == _btnTakeCamera.asHandler)
        {
            TALNOZOPlugin.talnozoCameraTake();
        }
        else
        {
            GSButton gbutton = button as GSButton;
            if (gbutton != null)
            {
                // Thumbnail buttons carry their source in their values: ltype picks the kind and
                // photo holds the info record set when the grid was built.
                string ltype = gbutton.valueof<string>("ltype");
                if (ltype != null)
                {
                    if (ltype == "own-photo")
                    {
                        PhotoInfo ip = gbutton.valueof<PhotoInfo>("photo");
                        // The tapped thumbnail, if it has loaded, is shown as a placeholder while
                        // the full photo loads.
                        setTempTexture(gbutton.GetComponent<UPJThreadedSprite>());

                        GameUtils.activePictureType = TALNOZOPlugin.PictureType.OwnLibrary;
                        GameUtils.activePictureId = -1;
                        _isMystery = false;
                        _isDaily = false;
                        _handle_time = false;
                        this.thSpritePicture.allowDraw = !_isMystery;
                        _tabsCtrl.gameObject.SetActive(false);
                        _setPlayButtonEnabled(false);
                        _rootPicture.gameObject.SetActive(true);
                        _rootOwnPhotos.SetActive(false);
                        _rootCamera.SetActive(false);
                        _rootFacebook.SetActive(false);
                        _enablePincher(true, true);
                        // Panning is enabled at once, and the ipicture poll resizes the sprite
                        // once the texture size is known.
                        Processor.shared.loadPhoto(thSpritePicture, ip.photo_id, true);
                        thSpritePicture.gameObject.SetActive(true);
                        _wait = enWait.ipicture;

                    }
                    else if (ltype == "fb-photo")
                    {
                        FacebookPhotoInfo pInfo = gbutton.valueof<FacebookPhotoInfo>("photo");
                        setTempTexture(gbutton.GetComponent<UPJThreadedSprite>());

                        GameUtils.activePictureType = TALNOZOPlugin.PictureType.Facebook;
                        GameUtils.activePictureId = -1;
                        _isMystery = false;
                        _isDaily = false;
                        _handle_time = false;
                        this.thSpritePicture.allowDraw = !_isMystery;
                        _tabsCtrl.gameObject.SetActive(false);
                        _setPlayButtonEnabled(true);
                        _rootPicture.gameObject.SetActive(true);
                        _rootOwnPhotos.SetActive(false);
                        _rootCamera.SetActive(false);
                        _rootFacebook.SetActive(false);
                        _enablePincher(true, true);
                        Processor.shared.loadSpriteFbPhoto(thSpritePicture, pInfo.url_picture, true);
                        thSpritePicture.gameObject.SetActive(true);
                        _wait = enWait.ipicture;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Clears the main picture, then shows either the given thumbnail's image in thSpriteIcon with
    /// the main sprite hidden, or, when there is no loaded thumbnail, the empty main sprite with
    /// the icon hidden and cleared.
    /// </summary>
    public void setTempTexture(UPJThreadedSprite thSprite)
    {
        thSpritePicture.clear();
        if (thSprite == null || !thSprite.isLoaded)
        {
            thSpriteIcon.gameObject.SetActive(false);
            thSpriteIcon.clear();
            thSpritePicture.gameObject.SetActive(true);
        }
        else
        {
            thSpriteIcon.gameObject.SetActive(true);
            Processor.shared._loadSprite(thSpriteIcon, thSprite.address);
            thSpritePicture.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Waits for a pack picture that may still need downloading; the spicture poll in Update starts
    /// the actual load once its state allows.
    /// </summary>
    public void waitSPicture(int spicture_id, bool handle_time, bool isDaily)
    {
        _spicture_id = spicture_id;
        GameUtils.activePictureType = TALNOZOPlugin.PictureType.Pack;
        GameUtils.activePictureId = -1;
        _isMystery = false;
        _isDaily = isDaily;
        _handle_time = handle_time;
        _handle_time_value = Time.time;
        thSpritePicture.allowDraw = !_isMystery;
        // Load timing is logged only for pictures that are not yet downloaded or active locally.
        // The search stops at the first record with a matching id.
        if (_handle_time)
        {
            EBRIPictures ip = new EBRIPictures();
            ip.load();
            foreach (EBRIPictures.Picture p in ip.pictures)
                if (p.spicture_id == spicture_id)
                {
                    if (p.pState == enPictureState.downloaded || p.pState == enPictureState.active)
                        _handle_time = false;
                    break;
                }
        }

        if (_tabsCtrl != null)
            _tabsCtrl.gameObject.SetActive(false);
        _setPlayButtonEnabled(true);
        _rootPicture.gameObject.SetActive(true);
        if (_rootOwnPhotos != null)
            _rootOwnPhotos.SetActive(false);
        if (_rootCamera != null)
            _rootCamera.SetActive(false);
        if (_rootFacebook != null)
            _rootFacebook.SetActive(false);
        _enablePincher(false, true);
        _wait = enWait.spicture;
    }

    /// <summary>
    /// Loads a known pack picture straight from its file paths, with panning disabled. The mystery
    /// icon is loaded as well because Start needs it.
    /// </summary>
    public void loadIPicture(EBRIPictures.Picture pic)
    {
        GameUtils.activePictureType = TALNOZOPlugin.PictureType.Pack;
        GameUtils.activePictureId = pic.internal_id;
        _handle_time = false;
        _isMystery = pic.isMystery;
        _isDaily = pic.dday != 0;
        _handle_time = false;
        this.thSpritePicture.allowDraw = !_isMystery;
        thSpritePicture.gameObject.SetActive(true);
        if (_tabsCtrl != null)
            _tabsCtrl.gameObject.SetActive(false);
        _setPlayButtonEnabled(true);
        _rootPicture.gameObject.SetActive(true);
        if (_rootOwnPhotos != null)
            _rootOwnPhotos.SetActive(false);
        if (_rootCamera != null)
            _rootCamera.SetActive(false);
        if (_rootFacebook != null)
            _rootFacebook.SetActive(false);
        _enablePincher(false, true);
        Processor.shared.loadSpriteFile(thSpritePicture, pic.game);
        if (_isMystery)
        {
            thSpriteIcon.gameObject.SetActive(true);
            Processor.shared.loadSpriteFile(thSpriteIcon, pic.icon);
        }
        _wait = enWait.ipicture;
    }

    /// <summary>
    /// Switches the popup to the own-picture tabs with no picture chosen, and opens the photo
    /// library tab first.
    /// </summary>
    public void loadOwn()
    {
        GameUtils.activePictureType = TALNOZOPlugin.PictureType.Except;
        GameUtils.activePictureId = -1;
        _isMystery = false;
        _isDaily = false;
        _handle_time = false;
        this.thSpritePicture.allowDraw = !_isMystery;
        thSpriteIcon.gameObject.SetActive(false);
        thSpriteIcon.clear();
        thSpritePicture.gameObject.SetActive(false);
        _tabsCtrl.gameObject.SetActive(true);
        _setPlayButtonEnabled(true);
        _rootPicture.gameObject.SetActive(false);
        _rootCamera.SetActive(false);
        _rootFacebook.SetActive(false);
        _wait = enWait.none;
        _onClickOwnButtons(_tbtnOwnPhotos);
    }

    /// <summary>
    /// Resetting _wait first stops any poll left from another tab. Each tab starts its plugin
    /// initialization and sets the matching poll state; both lists are emptied whichever tab is
    /// chosen.
    /// </summary>
    private void _onClickOwnButtons(TextButton tbtn)
    {
        _wait = enWait.none;
        _tabsCtrl.setSelected(tbtn);
        _rootOwnPhotos.SetActive(tbtn == _tbtnOwnPhotos);
        _rootCamera.SetActive(tbtn == _tbtnCamera);
        _rootFacebook.SetActive(tbtn == _tbtnFacebook);
        _scrollOwnPhotos.clear();
        _scrollFacebook.clear();
        _fbsItemLoadPage = null;
        if (tbtn == _tbtnOwnPhotos)
        {
            _loadingOwnPhotos.SetActive(true);
            _gobjNoAccessPhotos.SetActive(false);
            TALNOZOPlugin.talnozoPhotosInitialize();
            _wait = enWait.photosInitialize;
        }
        else if (tbtn == _tbtnCamera)
        {
            _gobjNoAccessCamera.SetActive(false);
            _btnTakeCamera.gameObject.SetActive(false);
            TALNOZOPlugin.talnozoCameraInitialize();
            _wait = enWait.cameraInitialize;
        }
        else if (tbtn == _tbtnFacebook)
        {
            _fbLoginState = TALNOZOPlugin.FacebookLoginState.None;
            _fbBtnLogin.gameObject.SetActive(true);
            _fbLoading.SetActive(false);
            _scrollFacebook.gameObject.SetActive(false);
            TALNOZOPlugin.talnozoFacebookLogin(true);
            _wait = enWait.fbLogin;
            _fbPicturesPage = 0;
        }
    }

    /// <summary>
    /// Builds the library grid from _photos using the same four-column layout as the Facebook
    /// pages. Thumbnails load with false as the last argument, where the full-size photo load uses
    /// true.
    /// </summary>
    private void _buildOwnPhotos(bool only_clear)
    {
        _scrollOwnPhotos.clear();
        if (only_clear)
            return;
        int size = 4;
        int index = 0;
        GSScrollCtrl.Item iLine = null;
        Vector2 iSize = new Vector2(1.8975f, 1.8975f);
        for (int k = 0; k < _photos.Count; k++)
        {
            PhotoInfo pInfo = _photos[k];
            if (index == 0)
                iLine = _scrollOwnPhotos.addInstantiateItem(iSize.y);
            float xPos = iSize.x * (size - 1) * -0.5f + iSize.x * index;
            GameObject gItem = _poolQuadPictures.instantiatePool(iLine.gobj.transform, new Vector3(xPos, 0f, 0f));
            IconPicture iPicture = gItem.GetComponent<IconPicture>();
            iLine.addPooledItem(iPicture.GetComponent<GSInstantiatePoolItem>());
            iPicture.layout.layoutChilds(iSize.x * 0.95f, iSize.y * 0.95f);
            Processor.shared.loadPhoto(iPicture.thSprite, pInfo.photo_id, false);
            iPicture.button.values = new Dictionary<string, object> { { "ltype", "own-photo" }, { "photo", pInfo } };
            if (++index >= size)
                index = 0;
        }
        _scrollOwnPhotos.scrollToFloatFirstItem();
    }

    /// <summary>
    /// With reset, the picture returns to the centre at scale 1 with no rotation, keeping its z.
    /// When panning is enabled and the texture has loaded, the longer side is stretched so the
    /// shorter side fills the frame: an 8x8 frame with a 1200x800 texture gives 8 * 1200 / 800 = 12
    /// by 8.
    /// </summary>
    private void _enablePincher(bool enable, bool reset)
    {
        _pincherEnabled = enable;
        if (reset)
        {
            if (_pincher.transformPinch == null)
            {
                _pincher.transformPinch = this.thSpritePicture.transform;
                _pincher.handler = this;
            }
            _pincher.transformPinch.localPosition = new Vector3(0f, 0f, _pincher.transformPinch.localPosition.z);
            _pincher.transformPinch.localScale = Vector3.one;
            _pincher.transformPinch.localEulerAngles = Vector3.zero;
        }
        if (_pincherEnabled)
        {
            if (!thSpritePicture.isLoaded)
                thSpritePicture.sprite.size = _pictureSize;
            else
                thSpritePicture.sprite.size = new Vector2(thSpritePicture.textureWidth > thSpritePicture.textureHeight ? _pictureSize.x * thSpritePicture.textureWidth / thSpritePicture.textureHeight : _pictureSize.x, thSpritePicture.textureHeight > thSpritePicture.textureWidth ? _pictureSize.y * thSpritePicture.textureHeight / thSpritePicture.textureWidth : _pictureSize.y);
        }
        else
            thSpritePicture.sprite.size = _pictureSize;
    }

    /// <summary>
    /// One switch ties the Start button to the loading indicator and to the size and rotation
    /// controls, so neither setting can change while a picture is pending.
    /// </summary>
    private void _setPlayButtonEnabled(bool enabled)
    {
        _btnStart.isEnabled = enabled;
        _loadingSprite.SetActive(!enabled);
        _tPlayButton.SetActive(enabled);
        _switcherRotationCtrl.isEnabled = enabled;
        _sizerSizeCtrl.isEnabled = enabled;
    }

    /// <summary>
    /// Reacts only to the cropped sprite finishing a load. It then frees the uncropped picture and
    /// carries the cropped sprite into the game scene in the same way as the uncropped path in
    /// buttonClick.
    /// </summary>
    public virtual void threadedSpriteLoaded(UPJThreadedSprite sprite, bool loaded)
    {
        if (sprite == _thSpriteCropped && loaded)
        {
            thSpritePicture.clear();
            Processor.shared.clearPictures();

            _thSpriteCropped.handler = null;
            _thSpriteCropped.gameObject.tag = "game_load_texture";
            _thSpriteCropped.transform.parent = null;
            _thSpriteCropped.allowUnloadWhenInactive = false;
            DontDestroyOnLoad(_thSpriteCropped.gameObject);

            GameUtils.activeNextPictures = nextPictures;
            GSSceneLoader.sceneLoad(GameUtils.sceneGame, "1_Load");
        }
    }

    /// <summary>
    /// One value per polling step in Update; none means idle.
    /// </summary>
    private enum enWait
    {
        none,
        spicture,
        ipicture,
        photosInitialize,
        fbLogin,
        fbLoadPage,
        cameraInitialize,
        cameraPicture
    }

    /// <summary>
    /// Native code calls static methods marked MonoPInvokeCallback. This one converts the int flags
    /// to bools and forwards the call to the instance stored in __activeReceiver.
    /// </summary>
    [MonoPInvokeCallback(typeof(TALNOZOPlugin.DelegateEnumeratePictures))]
    private static void __DelegateEnumeratePictures(int collection_id, int spicture_id, int internal_id, int pState, int pType, string icon, string game, int isMystery, int isCompleted, int dday, string event_category)
    {
        __activeReceiver._DelegateEnumerateSPictures(collection_id, spicture_id, internal_id, pState, pType, icon, game, isMystery != 0, isCompleted != 0, dday, event_category);
    }

    /// <summary>
    /// Only the record for the awaited id matters. Any state other than downloaded, active or fails
    /// leaves _wait at spicture, so the enumeration repeats next frame.
    /// </summary>
    private void _DelegateEnumerateSPictures(int collection_id, int spicture_id, int internal_id, int pState, int pType, string icon, string game, bool isMystery, bool isCompleted, int dday, string event_category)
    {
        if (_spicture_id == spicture_id)
        {
            // Downloaded and active states start the load; fails is the failed download.
            if (pState == (int)enPictureState.downloaded || pState == (int)enPictureState.active)
            {
                GameUtils.activePictureId = internal_id;
                _isMystery = isMystery;
                _isDaily = dday != 0;
                this.thSpritePicture.allowDraw = !_isMystery;
                _wait = enWait.ipicture;
                thSpritePicture.gameObject.SetActive(true);
                Processor.shared.loadSpriteFile(thSpritePicture, game);
                // The icon is loaded only if it is not already loaded.
                if (_isMystery && !thSpriteIcon.isLoaded)
                {
                    thSpriteIcon.gameObject.SetActive(true);
                    Processor.shared.loadSpriteFile(thSpriteIcon, icon);
                }
            }
            else if (pState == (int)enPictureState.fails)
            {
                _wait = enWait.none;
                if (GameUtils.isIphone)
                    GSPopupManager.shared.popupCloseTransformAnimation(this, GameUtils.isIphoneX ? -23 : -19.5f, true, true);
                else
                    GSPopupManager.shared.popupClose(this);
                PuzzlesNativeUtils.ShowConnectionErrorAlert();
            }
        }
    }

    /// <summary>
    /// Forwards each enumerated library photo id to the instance stored in __activeReceiver.
    /// </summary>
    [MonoPInvokeCallback(typeof(TALNOZOPlugin.DelegateEnumeratePhotos))]
    private static void __DelegateEnumeratePhotos(string photo_id)
    {
        __activeReceiver._DelegateEnumeratePhotos(photo_id);
    }

    /// <summary>
    /// Collects ids into _photos, which the photosInitialize poll turns into the grid once the
    /// state is loaded.
    /// </summary>
    private void _DelegateEnumeratePhotos(string photo_id)
    {
        PhotoInfo info = new PhotoInfo();
        info.photo_id = photo_id;
        _photos.Add(info);
    }
    /// <summary>
    /// Set just before and cleared just after each enumerating plugin call, so callbacks made
    /// during that call reach the polling instance.
    /// </summary>
    private static GameSettingsPopup __activeReceiver = null;

    private class PhotoInfo
    {
        public string photo_id;
    }

    /// <summary>
    /// Forwards each Facebook photo's icon and full-size URLs to the instance stored in
    /// __activeReceiver.
    /// </summary>
    [MonoPInvokeCallback(typeof(TALNOZOPlugin.DelegateFacebookEnumerateAlbumPictures))]
    private static void __DelegateFacebookEnumerateAlbumPictures(string url_icon, string url_picture)
    {
        __activeReceiver._DelegateFacebookEnumerateAlbumPictures(url_icon, url_picture);
    }

    /// <summary>
    /// Collects one page of photos in _fbPhotos, which the fbLoadPage poll turns into grid rows.
    /// </summary>
    private void _DelegateFacebookEnumerateAlbumPictures(string url_icon, string url_picture)
    {
        FacebookPhotoInfo info = new FacebookPhotoInfo();
        info.url_icon = url_icon;
        info.url_picture = url_picture;
        _fbPhotos.Add(info);
    }

    /// <summary>
    /// Icon URL for the grid thumbnail and picture URL for the full image loaded when the thumbnail
    /// is tapped.
    /// </summary>
    private class FacebookPhotoInfo
    {
        public string url_icon;
        public string url_picture;
    }

}
