/*
 * Drives a popup that previews a puzzle picture and lets the player unlock it, either by watching
 * a rewarded video or by opening the subscription screen. waitSPicture or loadIPicture sets the
 * _wait state, and Update polls that state each frame. In the spicture state it enumerates native
 * pictures until the matching one is downloaded, then switches to ipicture. In the ipicture state
 * it waits for the sprite to load, records the active picture id and sets up pinch-zoom. A granted
 * reward arrives through a static plugin callback, which forwards to the instance in
 * _activeGameScreen; that marks the purchase, starts the download and opens the settings popup.
 */
using System;

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Json = EBRJson;
using TALNOZOCore;
public class GameSubscriptionPopup : MonoBehaviour, GSPopupManager.IHandler, TouchPincher.IHandler, GSTouchPerformer.IHandler, UPJThreadedSprite.IHandler, GSLayoutV2.IHandler
{
    [SerializeField]
    GSButton _btnCancel;
    [SerializeField]
    GSButton _btnRewarded;
    [SerializeField]
    GSButton _btnSubscribe;
    [SerializeField]
    UPJThreadedSprite thSpriteIcon;
    [SerializeField]
    UPJThreadedSprite thSpritePicture;
    [SerializeField]
    UPJThreadedSprite _thSpriteCropped;
    [SerializeField]
    GameObject _loadingSprite;
    [SerializeField]
    GameObject _tPlayButton;
    [SerializeField]
    GSLayoutV2 _iphoneXButtonSpace;
    [SerializeField]
    GSLayoutV2 _iphoneXtopSpace;
    [SerializeField]
    GSLayoutV2 _stuff;
    [SerializeField]
    GSUIText _rewardText;
    /// <summary>
    /// Overwritten in Start by FindObjectOfType, so whatever is assigned in the inspector is
    /// replaced at runtime.
    /// </summary>
    [SerializeField]
    private MainScene.Processor _mainProcessor;
    [SerializeField]
    private MainScene.Processor _mainProcessorIphone;

    /// <summary>
    /// The content string and puzzle id set by SetIdAndContent are passed to
    /// talnozoSPictureDownload when a reward is granted.
    /// </summary>
    string _jContent;
    int _puzzleId;

    /// <summary>
    /// buttonClick chooses one of these two placements, depending on whether the current screen
    /// name contains "disc".
    /// </summary>
    private string _placementDiscover = "discover_unlock";
    private string _placementCategory = "categories_unlock";
	
	/// <summary>
	/// The ad placement chosen on the latest click, used by both the immediate show and the waiting
	/// coroutine.
	/// </summary>
	string _placement = "";
	
    /// <summary>
    /// One record per photo id that the photo enumeration callback delivers into _photos.
    /// </summary>
    class PhotoInfo
    {
        public string photo_id;
    };
    /// <summary>
    /// Target of the static reward callback. It is set in Start and cleared in OnDestroy, so it
    /// holds the most recently started popup.
    /// </summary>
    private static GameSubscriptionPopup _activeGameScreen = null;
    /// <summary>
    /// Set only around the synchronous plugin enumerate calls in Update, so the static enumeration
    /// callbacks can reach this instance. It is null the rest of the time.
    /// </summary>
    private static GameSubscriptionPopup __activeReceiver;

    public void SetIdAndContent(string content, int id)
    {
        _jContent = content;
        _puzzleId = id;
    }

    /// <summary>
    /// Handed to GameUtils.activeNextPictures just before the game scene is loaded.
    /// </summary>
    [System.NonSerialized]
    public NextPictures nextPictures;

    /// <summary>
    /// Backed by the PlayerPrefs key "times_unlocked_rewarded", which defaults to 0 here.
    /// buttonClick reads the same key with a default of 1 for its analytics.
    /// </summary>
    public static int ShowCount
    {
        get
        {
            return PlayerPrefs.GetInt("times_unlocked_rewarded", 0);
        }
        set
        {
            PlayerPrefs.SetInt("times_unlocked_rewarded", value);
        }
    }


    bool _isIphone;

    List<PhotoInfo> _photos = new List<PhotoInfo>();
    /// <summary>
    /// Update polls only spicture, ipicture and photosInitialize. none stops all polling.
    /// </summary>
    enum enWait
    {
        none,
        spicture,
        ipicture,
        photosInitialize,
        fbLogin,
        fbLoadPage
    };
    /// <summary>
    /// The viewport size of the picture. It is taken from the sprite in Start and again after each
    /// layout. pincherLimit clamps against it, and _enablePincher uses it as the base sprite size.
    /// </summary>
    Vector2 _pictureSize = Vector2.one;
    enWait _wait;
    /// <summary>
    /// Each enumerated picture is compared with this id; every other picture is ignored.
    /// </summary>
    int _spicture_id = 0;

    bool _isMystery = false;
    bool _isDaily = false;

    /// <summary>
    /// When set, Update logs the seconds elapsed since _handle_time_value once the picture has
    /// loaded.
    /// </summary>
    bool _handle_time = false;
    float _handle_time_value = 0f;

    TouchPincher _pincher = new TouchPincher();

    /// <summary>
    /// The smallest game size allowed. popupOpening reads it from settings and clamps it.
    /// </summary>
    GameUtils.GameSize _minSize = GameUtils.GameSize._3x3;

    /// <summary>
    /// On iPhone X, and only when both spacer layouts are assigned, this enlarges the spacers and
    /// the _stuff layout and moves _stuff. Start then re-lays out the root so the new heights take
    /// effect.
    /// </summary>
    void Awake()
    {
        _pincher.transformPinch = thSpritePicture.transform;
        _pincher.handler = this;

        if (GameUtils.isIphoneX)
        {
            if (_iphoneXButtonSpace != null && _iphoneXtopSpace != null)
            {
                _iphoneXButtonSpace.dHeight.defaultValue = 2.2f;
                _iphoneXtopSpace.dHeight.defaultValue = 2.0f;
                _stuff.dHeight.defaultValue = 13.96f;
                Vector3 pos = _stuff.transform.localPosition;
                _stuff.transform.localPosition = new Vector3(pos.x, 1.79f, pos.z);
            }
        }
    }

    void Start()
    {
        _mainProcessor = GameObject.FindObjectOfType<MainScene.Processor>();

        // Registers the static callback that the native plugin calls when a rewarded video should
        // pay out.
        TALNOZOPlugin.talnozoSetDelegateShouldReward(__delegateShouldReward);

        _activeGameScreen = this;

        _pincher.transformPinch = thSpritePicture.transform;
        _pincher.handler = this;
        _rootPicture.handler = this;

        // The viewport size is captured before _enablePincher can resize the sprite.
        _pictureSize = thSpritePicture.sprite.size;
        thSpritePicture.GetComponent<GSLayoutV2>().handler = this;


        if (GameUtils.isIphoneX)
        {
            if (_iphoneXButtonSpace != null && _iphoneXtopSpace != null)
            {
                GetComponent<GSLayoutV2>().layoutChilds();
            }

        }
    }

    /// <summary>
    /// Runs the _wait state machine. Each state repeats every frame until a callback or a load
    /// result moves it on.
    /// </summary>
    void Update()
    {
        if (_wait == enWait.spicture)
        {
            // The enumeration callbacks run during this call, so the receiver only needs to be set
            // for its duration.
            __activeReceiver = this;
            TALNOZOPlugin.talnozoEnumeratePictures(__DelegateEnumeratePictures);
            __activeReceiver = null;
        }
        else if (_wait == enWait.ipicture)
        {
            // A mystery picture waits for its icon as well as the picture itself.
            if (thSpritePicture.isLoaded)
            {
                if (!_isMystery || thSpriteIcon.isLoaded)
                {

                    if (_handle_time)
                    {
                        // Adding 0.5 before truncating rounds to the nearest second: 2.4 s gives 2
                        // and 2.6 s gives 3.
                        TALNOZOEvent.create("image_loadingTime_puzzle").
                             param("id", _spicture_id).
                             param("time_1s", (int)(Time.time - _handle_time_value + 0.5f)).
                             param("connection", TALNOZOPlugin.talnozoGetActiveConnection()).
                             log();
                    }

                    _wait = enWait.none;

                    // Once the real picture is in, a non-mystery popup hides the placeholder icon
                    // that setTempTexture may have shown.
                    if (!_isMystery)
                    {
                        thSpriteIcon.gameObject.SetActive(false);
                        thSpriteIcon.clear();
                    }

                    // Own-library pictures take their id from the sprite. Facebook photos get an
                    // id by being added to the syspack.
                    if (GameUtils.activePictureType == TALNOZOPlugin.PictureType.OwnLibrary)
                    {
                        GameUtils.activePictureId = thSpritePicture.picture_id;
                    }
                    else if (GameUtils.activePictureType == TALNOZOPlugin.PictureType.Facebook)
                    {
                        GameUtils.activePictureId = TALNOZOPlugin.talnozoSyspackAddPicture(thSpritePicture.address.fbphoto, GameUtils.activePictureType);
                    }

                    // Facebook and camera pictures become pannable. Other types keep the current
                    // pincher flag. Both paths reset the transform.
                    if (GameUtils.activePictureType == TALNOZOPlugin.PictureType.Facebook || GameUtils.activePictureType == TALNOZOPlugin.PictureType.OwnCamera)
                    {
                        _enablePincher(true, true);
                    }
                    else
                    {
                        _enablePincher(_pincherEnabled, true);
                    }
                }
            }

            // A sprite that is neither loaded nor loading has failed. The popup closes, with an
            // offset slide animation on iPhone (-23 on iPhone X, -19.5 otherwise), and a
            // connection error is shown.
            if (!thSpritePicture.isLoaded && !thSpritePicture.isLoading)
            {
                _wait = enWait.none;

                if (GameUtils.isIphone)
                {
                    GSPopupManager.shared.popupCloseTransformAnimation(this, GameUtils.isIphoneX ? -23f : -19.5f, true, false);
                }
                else
                {
                    GSPopupManager.shared.popupClose(this, true);
                }
                PuzzlesNativeUtils.ShowConnectionErrorAlert();
            }
        }
        else if (_wait == enWait.photosInitialize)
        {
            __activeReceiver = this;
            // The list is rebuilt from scratch on every poll. waitAuth, and any state other than
            // loaded, leaves _wait unchanged, so enumeration runs again next frame.
            _photos.Clear();
            switch (TALNOZOPlugin.talnozoPhotosEnumerate(__DelegateEnumeratePhotos))
            {
                case TALNOZOPlugin.enPhotosState.waitAuth:
                    {
                        break;
                    }
                case TALNOZOPlugin.enPhotosState.loaded:
                    {
                        _wait = enWait.none;
                        break;
                    }
            }
            __activeReceiver = null;
        }
    }

    void OnDestroy()
    {
        _activeGameScreen = null;
        __activeReceiver = null;
        // Unregisters the reward callback so the plugin no longer calls into a destroyed popup.
        TALNOZOPlugin.talnozoSetDelegateShouldReward(null);
    }


    #region GSPopupManager.IHandler
    public virtual GameObject popupGetRoot()
    {
        return gameObject;
    }
    /// <summary>
    /// Does its setup only for this popup's own call with opened false. It re-enables the play
    /// button, reads rotation and size from settings and applies user overrides when allowed.
    /// </summary>
    public virtual void popupOpening(GSPopupManager.IHandler popup, bool opened)
    {
        if (!opened && popup == this)
        {
            TALNOZOEvent.create("pregame_popup").log();

            GameUtils.activeSaveId = -1;
            _setPlayButtonEnabled(true);
            _waitWhileSPictureLoaded = false;
            thSpritePicture.allowDraw = true;
			GameUtils.activeRotation = Json.settings("/game_rotation").asBool;
            // Settings store the size one higher than the enum value, so 1 is subtracted before
            // the cast.
            GameUtils.activeGameSize = (GameUtils.GameSize)(Json.settings("/game_size").asInt - 1);

            if (Json.settings("/allow_user_settings").asBool)
            {
                GameUtils.activeRotation = TALNOZOPlugin.talnozoSettingsGetBool("game_rotation", GameUtils.activeRotation);
                GameUtils.activeGameSize = (GameUtils.GameSize)TALNOZOPlugin.talnozoSettingsGetInt("game_size", (uint)GameUtils.activeGameSize);
            }


            // Daily puzzles use their own minimum. For example, a setting of 5 becomes 4, is
            // clamped between the _3x3 and _20x20 values, and then raises any smaller active size.
            _minSize = (GameUtils.GameSize)((_isDaily ? Json.settings("/min_game_size_daily").asInt : Json.settings("/min_game_size_default").asInt) - 1);
            _minSize = (GameUtils.GameSize)Mathf.Clamp((int)_minSize, (int)GameUtils.GameSize._3x3, (int)GameUtils.GameSize._20x20);

            if ((int)GameUtils.activeGameSize < (int)_minSize)
            {
                GameUtils.activeGameSize = _minSize;
            }
        }
    }
    /// <summary>
    /// On this popup's call with closed false, polling stops so that no picture load finishes while
    /// the popup is going away.
    /// </summary>
    public virtual void popupClosing(GSPopupManager.IHandler popup, bool closed)
    {
        if (popup == this)
        {
            if (!closed)
            {
                _wait = enWait.none;
            }
        }
    }
    public virtual float popupDepth()
    {
        return 10;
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

    public virtual void PopupAfterReTransform(GSPopupManager.ReTransformType type)
    {
    }
    #endregion
    #region TouchPincher.IHandler
    /// <summary>
    /// A touch starts a pinch only when pinching is enabled, the touch has no joins, the picture is
    /// loaded and the pincher accepts it. Returning true claims the touch.
    /// </summary>
    public virtual bool touchBegan(GSTouchPerformer touchPerformer, GSTouch touch, System.Collections.ObjectModel.ReadOnlyCollection<GSTouchPerformer> casted)
    {
        if (_pincherEnabled && touch.joins.Count == 0)
        {
            if (thSpritePicture.isLoaded && _pincher.touchBegan(touch))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Moves and ends always go to the pincher, which tracks only the touches it accepted.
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

    /// <summary>
    /// Keeps zoom between 1x and 3x and stops the scaled picture from uncovering the viewport. For
    /// example, with a viewport width of 10 and a picture width of 12: at scale 1, x is limited to
    /// -1..1; at scale 2, to -7..7.
    /// </summary>
    public virtual void pincherLimit(TouchPincher pincher, ref float scale, ref Vector2 position)
    {
        scale = Mathf.Clamp(scale, 1, 3);

        float screenWidth = _pictureSize.x;
        float screenHeight = _pictureSize.y;

        Vector2 pictSize = thSpritePicture.sprite.size;

        float minX = screenWidth * 0.5f - pictSize.x * 0.5f * scale;
        float maxX = pictSize.x * 0.5f * scale - screenWidth * 0.5f;
        float minY = screenHeight * 0.5f - pictSize.y * 0.5f * scale;
        float maxY = pictSize.y * 0.5f * scale - screenHeight * 0.5f;


        position.x = Mathf.Clamp(position.x, minX, maxX);
        position.y = Mathf.Clamp(position.y, minY, maxY);
    }
    public virtual void pincherPositioned(TouchPincher pincher, float scale, Vector2 position)
    {
    }

    
    public virtual void pincherFailedStartZoom(TouchPincher pincher)
    {
    }
    #endregion

    #region GSScrollCtrl.IHandler
    public virtual bool scrollCtrlTouchBegan(GSScrollCtrl ctrl, GSTouch touch, System.Collections.ObjectModel.ReadOnlyCollection<GSTouchPerformer> casted)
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
    #endregion

    #region GSLayout.IHandler
    /// <summary>
    /// Re-reads the viewport size whenever the picture's layout changes.
    /// </summary>
    public virtual void layoutUpdated(GSLayoutV2 layout)
    {
        _pictureSize = thSpritePicture.sprite.size;
    }
    #endregion
    #region GSButton.IHandler
    /// <summary>
    /// Handles the three buttons and returns false for any other button so it can be handled
    /// elsewhere. Every handled path logs sub_unlockscreen_action with the unlock count and screen
    /// name.
    /// </summary>
    public bool buttonClick(GSTouchPerformer.IHandler button)
    {
        

        if (_mainProcessor.GetScreenNameForTimeEvent().Contains("disc"))
        {
            _placement = _placementDiscover;
        }
        else 
        {
            _placement = _placementCategory;
        }

        int timesUnlocked = PlayerPrefs.GetInt("times_unlocked_rewarded", 1);
        if (button == _btnCancel.asHandler)
        {
            
            // Stops a CoWaitAndShow that may still be running, so a video cannot appear after the
            // popup closes.
            StopAllCoroutines();
            TALNOZOEvent.create("sub_unlockscreen_action").
                param("cnt", timesUnlocked).
                param("placement", _mainProcessor.GetScreenNameForTimeEvent()).
                param("action", "close").
                log();

            _mainProcessor.CloseSubPopup(true);
        }
        else if (button == _btnRewarded.asHandler)
        {   
            // When offline, the click is still reported as handled, but nothing is shown except
            // the alert.
            if (!PuzzlesStore.Instance.IsInternetConnection)
            {
                PuzzlesNativeUtils.ShowAlert(L.text("no_internet_message"), L.text("pregame_error_ok"));
                Debug.Log("pregame_video_timeout,video = no_connection");
                TALNOZOEvent.create("pregame_video_timeout").param("video", "no_connection").log();
                return true;
            }
            // The button stays disabled, showing the loading indicator, until an ad is shown or
            // the wait times out.
            _setPlayButtonEnabled(false);
            TALNOZOEvent.create("sub_unlockscreen_action").
                param("cnt", timesUnlocked).
                param("placement", _mainProcessor.GetScreenNameForTimeEvent()).
                param("action", "rewarded").
                log();

            if (AdsManagerOld.shared.rewardedReady(_placement))
            {
                _setPlayButtonEnabled(true);
                AdsManagerOld.shared.rewardedShow(_placement);
            }
            else
            {
                // No ad is cached yet, so it is polled for a few seconds instead of failing at
                // once.
                StartCoroutine(CoWaitAndShow());    
            }
        }
        else if ( button ==_btnSubscribe.asHandler)
        {
            TALNOZOEvent.create("sub_unlockscreen_action").
                param("cnt", timesUnlocked).
                param("placement", _mainProcessor.GetScreenNameForTimeEvent()).
                param("action", "premium").
                log();

            _mainProcessor.CloseSubPopup(true);
            SubsScreenController.Instance.ShowInnerSubsScreen();
        }
        else
        {
            return false;
        }

        return true;
    }
    #endregion
    
    /// <summary>
    /// The number of seconds CoWaitAndShow waits for a rewarded ad to become ready.
    /// </summary>
    private float _timeToComplete = 7f;
    /// <summary>
    /// Requests an ad cache, then checks readiness every frame, adding Time.deltaTime until 7 s
    /// pass. The play button is re-enabled either way. On no fill, the reward is granted directly
    /// with _isAnimation set only for that call.
    /// </summary>
    private IEnumerator CoWaitAndShow()
    {
        if (!PuzzlesStore.Instance.IsInternetConnection)
        {
            _setPlayButtonEnabled(true);
            PuzzlesNativeUtils.ShowAlert(L.text("no_internet_message"), L.text("pregame_error_ok"));
            Debug.Log("pregame_video_timeout,video = no_connection");
            TALNOZOEvent.create("pregame_video_timeout").param("video", "no_connection").log();
            yield break;
        }

        

        bool isVideoReady = false;
        float timer = 0f;
        AdsManagerOld.shared.rewardedCache();
        while (timer < _timeToComplete)
        {
            bool isReady = AdsManagerOld.shared.rewardedReady(_placement);
            if (isReady)
            {
                isVideoReady = true;
                break;
            }
                
            timer += Time.deltaTime;
            yield return null;
        }

        _setPlayButtonEnabled(true);

        if (isVideoReady)
        {
            AdsManagerOld.shared.rewardedShow(_placement);
        }
        else
        {
            Debug.Log("pregame_video_timeout,video = no_fill");
            TALNOZOEvent.create("pregame_video_timeout").param("video", "no_fill").log();
            _isAnimation = true;
            _delegateShouldReward();
            _isAnimation = false;
        }
    }

    /// <summary>
    /// The purchase identifier marked as bought and passed to the settings popup when a reward is
    /// granted.
    /// </summary>
    [System.NonSerialized]
    public string inapp;

    /// <summary>
    /// True only while CoWaitAndShow grants a reward after no fill. The native reward callback sees
    /// false.
    /// </summary>
    bool _isAnimation = false;

    /// <summary>
    /// Called by the native plugin. Nothing happens when no popup is active.
    /// </summary>
    [MonoPInvokeCallback(typeof(TALNOZOPlugin.DelegateApplicationAction))]
    public static void __delegateShouldReward()
    {
        if (_activeGameScreen != null)
        {
            _activeGameScreen._delegateShouldReward();
        }
    }

    /// <summary>
    /// Marks the purchase, starts downloading the stored puzzle, closes this popup and then opens
    /// the settings popup.
    /// </summary>
    void _delegateShouldReward()
    {
        PuzzlesStore.Instance.SetIapPurchased(inapp);
        TALNOZOPlugin.talnozoSPictureDownload(_puzzleId, _jContent);
        _mainProcessor.CloseSubPopup(false);
        _mainProcessor.OpenSettingsPopup(inapp,_isAnimation);
    }

    #region Functions Set/Unset Texture's
    /// <summary>
    /// Clears the main picture. If the given sprite is loaded, its address is loaded into the icon
    /// as a placeholder and the picture object is hidden. Otherwise the icon is cleared and the
    /// picture object is shown.
    /// </summary>
    public void setTempTexture(UPJThreadedSprite thSprite)
    {
        
        thSpritePicture.clear();

        if (thSprite == null || thSprite.isLoaded == false)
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
    #endregion

    /// <summary>
    /// Prepares to wait for a pack picture whose internal id is not known yet, so activePictureId
    /// stays -1 until enumeration finds it.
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

        // Timing is turned off when the local list already holds this picture as downloaded or
        // active, so that only real downloads are measured.
        if (_handle_time)
        {
            EBRIPictures list = new EBRIPictures();
            list.load();

            foreach (EBRIPictures.Picture pp in list.pictures)
            {
                if (pp.spicture_id == spicture_id)
                {
                    if (pp.pState == enPictureState.downloaded || pp.pState == enPictureState.active)
                    {
                        _handle_time = false;
                    }
                    break;
                }
            }
        }

        _setPlayButtonEnabled(true);

        _rootPicture.gameObject.SetActive(true);

        _enablePincher(false, true);
        _wait = enWait.spicture;
    }
    /// <summary>
    /// Used when the picture is already known locally. It loads the game file directly and skips
    /// the enumeration step, going straight to ipicture.
    /// </summary>
    public void loadIPicture(EBRIPictures.Picture pic)
    {
        GameUtils.activePictureType = TALNOZOPlugin.PictureType.Pack;
        GameUtils.activePictureId = pic.internal_id;
        _handle_time = false;

        _isMystery = pic.isMystery;
        // A nonzero dday marks the picture as daily, which selects the daily minimum game size.
        _isDaily = pic.dday != 0;
        _handle_time = false;

        thSpritePicture.allowDraw = !_isMystery;

        thSpritePicture.gameObject.SetActive(true);
        _setPlayButtonEnabled(true);
        _enablePincher(false, true);

        Processor.shared.loadSpriteFile(thSpritePicture, pic.game);

        if (_isMystery)
        {
            thSpriteIcon.gameObject.SetActive(true);
            Processor.shared.loadSpriteFile(thSpriteIcon, pic.icon);
        }
        _wait = enWait.ipicture;
    }

    #region Pincher
    /// <summary>
    /// Read by touchBegan. Touches start no pinch while this is false.
    /// </summary>
    bool _pincherEnabled;
    [SerializeField]
    GSTouchPerformer _rootPicture;

    /// <summary>
    /// With reset, the pinch transform returns to the origin at scale 1 with no rotation. When
    /// enabled and loaded, the sprite is stretched along the longer texture side so it covers the
    /// viewport at the right aspect. For example, a 10x10 viewport and a 2000x1000 texture give a
    /// 20x10 sprite.
    /// </summary>
    void _enablePincher(bool enable, bool reset)
    {
        _pincherEnabled = enable;

        if (reset)
        {
            // Wires the pincher lazily in case this runs before Awake.
            if (_pincher.transformPinch == null)
            {
                _pincher.transformPinch = thSpritePicture.transform;
                _pincher.handler = this;
            }

            _pincher.transformPinch.localPosition = new Vector3(0, 0, _pincher.transformPinch.localPosition.z);
            _pincher.transformPinch.localScale = Vector3.one;
            _pincher.transformPinch.localEulerAngles = Vector3.zero;
        }

        if (_pincherEnabled)
        {
            if (!thSpritePicture.isLoaded)
            {
                thSpritePicture.sprite.size = _pictureSize;
            }
            else
            {
                float w = thSpritePicture.textureWidth > thSpritePicture.textureHeight ? _pictureSize.x * thSpritePicture.textureWidth / thSpritePicture.textureHeight : _pictureSize.x;
                float h = thSpritePicture.textureHeight > thSpritePicture.textureWidth ? _pictureSize.y * thSpritePicture.textureHeight / thSpritePicture.textureWidth : _pictureSize.y;
                thSpritePicture.sprite.size = new Vector2(w, h);
            }
        }
        else
        {
            thSpritePicture.sprite.size = _pictureSize;
        }
    }

    
    #endregion

    /// <summary>
    /// While disabled, the rewarded button shows the loading indicator instead of the play graphic.
    /// </summary>
    private void _setPlayButtonEnabled(bool enabled)
    {
        _btnRewarded.isEnabled = enabled;
        _loadingSprite.SetActive(!enabled);
        _tPlayButton.SetActive(enabled);
    }

    #region Cropping
    bool _waitWhileSPictureLoaded;

    #region UPJThreadedSprite.IHandler
    /// <summary>
    /// When the cropped sprite loads, it is detached, tagged and kept across the scene load, and
    /// the preview textures are freed. The game scene then loads. A false result is ignored.
    /// </summary>
    public virtual void threadedSpriteLoaded(UPJThreadedSprite sprite, bool loaded)
    {
        if (sprite == _thSpriteCropped)
        {
            if (loaded)
            {
                thSpritePicture.clear();

                Processor.shared.clearPictures();

                // Removing the handler stops further load callbacks from reaching this popup after
                // it is gone.
                _thSpriteCropped.handler = null;
                _thSpriteCropped.gameObject.tag = "game_load_texture";
                _thSpriteCropped.transform.parent = null;
                _thSpriteCropped.allowUnloadWhenInactive = false;
                DontDestroyOnLoad(_thSpriteCropped.gameObject);
                GameUtils.activeNextPictures = nextPictures;
                GSSceneLoader.sceneLoad(GameUtils.sceneGame, "1_Load");
            }
        }
    }
    #endregion
    #endregion

    #region Photos

    #region Helper Messages

    /// <summary>
    /// Turns the plugin's int flags into bools (nonzero means true) and forwards them to the
    /// receiver set in Update.
    /// </summary>
    [MonoPInvokeCallback(typeof(TALNOZOPlugin.DelegateEnumeratePictures))]
    static void __DelegateEnumeratePictures(int collection_id, int spicture_id, int internal_id,
        int pState, int pType,
        string icon, string game, int isMystery, int isCompleted, int dday, string event_category)
    {
        __activeReceiver._DelegateEnumerateSPictures(collection_id, spicture_id, internal_id,
                pState, pType,
                 icon, game, isMystery != 0, isCompleted != 0, dday, event_category);
    }


    /// <summary>
    /// Called once per enumerated picture. A matching downloaded or active picture starts loading
    /// and switches to ipicture, which ends enumeration. Other non-fail states change nothing, so
    /// Update enumerates again.
    /// </summary>
    void _DelegateEnumerateSPictures(int collection_id, int spicture_id, int internal_id,
        int pState, int pType,
        string icon, string game, bool isMystery, bool isCompleted, int dday, string event_category)
    {
        if (_spicture_id == spicture_id)
        {
            if (pState == (int)enPictureState.downloaded || pState == (int)enPictureState.active)
            {
                GameUtils.activePictureId = internal_id;

                _isMystery = isMystery;
                _isDaily = dday != 0;

                thSpritePicture.allowDraw = !_isMystery;

                _wait = enWait.ipicture;

                thSpritePicture.gameObject.SetActive(true);

                Processor.shared.loadSpriteFile(thSpritePicture, game);

                if (_isMystery)
                {
                    // The icon is loaded only if a placeholder has not already filled it.
                    if (!thSpriteIcon.isLoaded)
                    {
                        thSpriteIcon.gameObject.SetActive(true);
                        Processor.shared.loadSpriteFile(thSpriteIcon, icon);
                    }
                }
            }
            else if (pState == (int)enPictureState.fails)
            {
                _wait = enWait.none;
                if (GameUtils.isIphone)
                {
                    GSPopupManager.shared.popupCloseTransformAnimation(this, GameUtils.isIphoneX ? -23f : -19.5f, true, false);
                }
                else
                {
                    GSPopupManager.shared.popupClose(this, true);
                }

                string bodyText = AndroidLocalizedJava.instance.GetLocalizedJava("some_error_occured");
                string buttonText = AndroidLocalizedJava.instance.GetLocalizedJava("pregame_error_ok");
                TALNOZOPlugin.talnozoAlert1(bodyText, buttonText);
            }
        }
    }

    [MonoPInvokeCallback(typeof(TALNOZOPlugin.DelegateEnumeratePhotos))]
    static void __DelegateEnumeratePhotos(string photo_id)
    {
        __activeReceiver._DelegateEnumeratePhotos(photo_id);
    }

    /// <summary>
    /// Appends each delivered photo id to the list that Update clears before each enumeration.
    /// </summary>
    void _DelegateEnumeratePhotos(string photo_id)
    {
        PhotoInfo info = new PhotoInfo();

        info.photo_id = photo_id;

        _photos.Add(info);
    }

    #endregion

    #endregion
}
