/*
 * Drives the result popup. setIcons decides which next pictures fill the icon slots and loads
 * their thumbnails, buttonClick routes taps on the menu and icon buttons, and _openPicture hands a
 * chosen picture to the game settings popup. When the popup starts opening, its GSPopupManager
 * handler resets every animated part to zero scale, and animationDone later unlocks the buttons.
 * Slot i always pairs with _shownIcons[i], so the slot array and the shown list must stay in step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameScreen
{
    /// <summary>
    /// Shown once the picture is solved: the board stays in view (lBoardAnchor follows it), the
    /// next pictures are offered as icons, and a button leads back to the menu. Its parts appear
    /// through the animation items the play screen runs; taps count only after animationDone.
    /// </summary>
    public class GameResultPopup : MonoBehaviour, GSPopupManager.IHandler
    {
        /// <summary>
        /// One animated part: grows from nothing to its own scale as time01 goes from 0 to 1.
        /// </summary>
        [Serializable]
        public class AnimationItem
        {
            public Transform target;

            [NonSerialized] private Vector3 _scale;
            [NonSerialized] private bool _hasScale;

            public void setter(float time01)
            {
                // The scale is read only on the first call, so later animations grow back to the
                // authored scale rather than a shrunk one.
                if (!_hasScale)
                {
                    _scale = target.localScale;
                    _hasScale = true;
                }
                // The growth is eased with a quarter sine: time01 = 0.5 gives sin(π/4) ≈ 0.71 of
                // full scale. Values outside 0..1 are clamped.
                target.localScale = _scale * Mathf.Sin(Mathf.Clamp01(time01) * Mathf.PI * 0.5f);
            }
        }

        [NonSerialized] public GSLayoutV2 _layoutRoot;
        [NonSerialized] public int solvedPictureId;
        [NonSerialized] public string shareName;

        [SerializeField] public GSLayoutV2 lBoardAnchor;
        [SerializeField] public AnimationItem animation1;
        [SerializeField] public AnimationItem[] animationsButtons = new AnimationItem[0];

        [SerializeField] private IconPicture[] _icons = new IconPicture[0];
        [SerializeField] private GSButton _btnMenu;
        [SerializeField] private GameSettingsPopup _popupGameSettings;

        private NextPictures _nextPictures;
        private readonly List<NextPictures.Icon> _shownIcons = new List<NextPictures.Icon>();
        /// <summary>
        /// This stays false until animationDone and is reset each time the popup opens; while it is
        /// false, clicks are claimed but do nothing.
        /// </summary>
        private bool _animationDone;

        /// <summary>
        /// Fills the icon slots in list order, leaving out the solved picture; unused slots hide.
        /// </summary>
        public void setIcons(NextPictures nextPictures)
        {
            _nextPictures = nextPictures;
            _shownIcons.Clear();
            if (nextPictures != null)
            {
                foreach (NextPictures.Icon icon in nextPictures.icons)
                {
                    // The loop stops once every slot is filled; for example, 3 slots and 5 icons
                    // show the first 3 icons that pass the filter.
                    if (_shownIcons.Count >= _icons.Length)
                    {
                        break;
                    }
                    // Icons with id 0 are always kept; others are kept only if they are not the
                    // solved picture, so solvedPictureId must be set before this call.
                    if (icon.internal_id == 0 || icon.internal_id != solvedPictureId)
                    {
                        _shownIcons.Add(icon);
                    }
                }
            }

            for (int i = 0; i < _icons.Length; i++)
            {
                IconPicture iconPicture = _icons[i];
                // Slots past the shown count are hidden; for example, 2 shown icons in 4 slots
                // hide slots 2 and 3.
                iconPicture.gameObject.SetActive(i < _shownIcons.Count);
                if (i >= _shownIcons.Count)
                {
                    continue;
                }
                iconPicture.initialize();
                NextPictures.Icon icon = _shownIcons[i];
                // A nonzero id loads the thumbnail from a file and id 0 loads it from a URL; both
                // use icon.addr.
                if (icon.internal_id != 0)
                {
                    TALNOZOCore.Processor.shared.loadSpriteFile(iconPicture.thSprite, icon.addr);
                }
                else
                {
                    TALNOZOCore.Processor.shared.loadSpriteUrl(iconPicture.thSprite, icon.addr);
                }
            }
        }

        public void animationDone()
        {
            _animationDone = true;
        }

        /// <summary>
        /// True when the button is one of this popup's.
        /// </summary>
        public bool buttonClick(GSTouchPerformer.IHandler button)
        {
            if (_btnMenu != null && button == _btnMenu.asHandler)
            {
                // Before animationDone the tap is still claimed, but nothing happens.
                if (_animationDone)
                {
                    // When there is a link name, it is sent to the native plugin before the menu
                    // scene loads.
                    if (_nextPictures != null && _nextPictures.link_name != null)
                    {
                        TALNOZOPlugin.talnozoLinkSet(_nextPictures.link_name, _nextPictures.link_value);
                    }
                    GSSceneLoader.sceneLoad(GameUtils.sceneMain, "1_Load");
                }
                return true;
            }
            for (int i = 0; i < _icons.Length; i++)
            {
                if (_icons[i].button != null && button == _icons[i].button.asHandler)
                {
                    // The bounds check guards slots that were not given an icon.
                    if (_animationDone && i < _shownIcons.Count)
                    {
                        _openPicture(_shownIcons[i], _icons[i]);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the game settings for the picture, as the menu does; its Start plays it.
        /// </summary>
        private void _openPicture(NextPictures.Icon icon, IconPicture iconPicture)
        {
            if (icon.internal_id != 0)
            {
                EBRIPictures ip = new EBRIPictures();
                ip.load();
                // Reloads the picture list and looks up the id; an id missing from the list opens
                // nothing.
                EBRIPictures.Picture picture = ip.pictures.Find(p => p.internal_id == icon.internal_id);
                if (picture == null)
                {
                    return;
                }
                _popupGameSettings.setTempTexture(iconPicture.thSprite);
                _popupGameSettings.loadIPicture(picture);
            }
            else
            {
                // Id 0 pictures are requested by spicture_id, and the settings popup waits for
                // them; a nonzero dday passes true as the third argument.
                TALNOZOPlugin.talnozoSPictureDownload(icon.spicture_id, null);
                _popupGameSettings.setTempTexture(iconPicture.thSprite);
                _popupGameSettings.waitSPicture(icon.spicture_id, true, icon.dday != 0);
            }

            NextPictures nexts = _nextPictures.copy();
            // event_from marks this popup as the source of the opening, and inapp is cleared.
            nexts.event_from = "gameResult";
            _popupGameSettings.nextPictures = nexts;
            _popupGameSettings.inapp = null;

            // On iPhones the popup opens with a transform animation, using an offset of -23 when
            // GameUtils.isIphoneX is set and -19.5 otherwise. Other devices use the plain open
            // with animation.
            if (GameUtils.isIphone)
            {
                GSPopupManager.shared.popupOpenTransformAnimation(_popupGameSettings, GameUtils.isIphoneX ? -23f : -19.5f);
            }
            else
            {
                GSPopupManager.shared.popupOpen(_popupGameSettings, true);
            }
        }

        public GameObject popupGetRoot()
        {
            return gameObject;
        }

        public void popupOpening(GSPopupManager.IHandler popup, bool opened)
        {
            // Everything starts hidden; the play screen's animations bring the parts in.
            if (popup == this && !opened)
            {
                // This runs only for this popup, at the start of opening (opened is false).
                // Setting the parts to zero scale also records their full scale on first use.
                _animationDone = false;
                animation1.setter(0f);
                foreach (AnimationItem item in animationsButtons)
                {
                    item.setter(0f);
                }
            }
        }

        public void popupClosing(GSPopupManager.IHandler popup, bool closed)
        {
        }

        public float popupDepth()
        {
            return 10f;
        }

        public bool popupPerformEscape()
        {
            return false;
        }

        public bool popupDefaultAnimation()
        {
            return true;
        }

        public void popupAnimationState(float state)
        {
        }

        public void popupBeforeReTransform(GSPopupManager.ReTransformType type)
        {
        }

        public void PopupAfterReTransform(GSPopupManager.ReTransformType type)
        {
        }
    }
}
