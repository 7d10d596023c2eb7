/*
 * UGUI popup whose two buttons lead either to a preview or to a new start through the scene's
 * processor. On enable it finds that processor, fills its three texts from localized popover keys
 * (run through the Arabic fixer for the Arabic locale, upper-cased when not on iPhone) and copies
 * the processor's static delete type. _shouldLogCancel decides whether hiding logs a close event.
 * _flag decides whether disabling the popup brings the ad banner back.
 */
using UnityEngine;
using UnityEngine.UI;

public class SolvedPopupUGUI : UIPopupBase
{
    [SerializeField] private Text _desctiption;
    [SerializeField] private Text _startNew;
    [SerializeField] private Text _continue;

    public MainScene.Processor.enDeleteType selectedDeleteType;

    public float completed;

    private MainScene.Processor _processor;
    /// <summary>
    /// Cleared only by OnPreview and reset on every enable, so after a preview the banner is not
    /// restored when the popup is disabled.
    /// </summary>
    private bool _flag;

    private bool _shouldLogCancel = true;

    private void OnEnable()
    {
        _flag = true;
        _processor = FindObjectOfType<MainScene.Processor>();
        _shouldLogCancel = true;
        selectedDeleteType = MainScene.Processor._selectedDeleteType;
        if (GameUtils.app_localization == "ar")
        {
            ArabicSupport.ArabicFixer.Fix(L.text("popover_mystery_text"));
            _desctiption.text = ArabicSupport.ArabicFixer.Fix(L.text("popover_mystery_text"));
            _startNew.text = ArabicSupport.ArabicFixer.Fix(L.text("popover_mystery_preview"));
            _continue.text = ArabicSupport.ArabicFixer.Fix(L.text("popover_mystery_startNew"));
        }
        else
        {
            _desctiption.text = L.text("popover_mystery_text");
            _startNew.text = L.text("popover_mystery_preview");
            _continue.text = L.text("popover_mystery_startNew");
        }

        if (!GameUtils.isIphone)
        {
            _continue.text = _continue.text.ToUpper();
            _startNew.text = _startNew.text.ToUpper();
        }
    }

    public void OnPreview()
    {
        GSUtils.PlaySound("tap");
        // Each button clears _shouldLogCancel before calling OnBackPressed, so only a plain close
        // logs popup_mystery_close.
        _shouldLogCancel = false;
        _flag = false;
        OnBackPressed();
        _processor.PreviewShow();
    }

    public void OnStartNew()
    {
        GSUtils.PlaySound("tap");
        _shouldLogCancel = false;
        TALNOZOEvent.create("popup_mystery_startNew").log();
        OnBackPressed();
        _processor.StartNewStuff(null);
    }

    public void OnBackPressed()
    {
        if (_shouldLogCancel)
        {
            TALNOZOEvent.create("popup_mystery_close").log();
        }

        // Reset after the check so the next close logs again unless a button clears it first.
        _shouldLogCancel = true;
        _processor.ResumeMyPuzzles();
        // The popup's parent must carry an Animator with a hide_popup state.
        transform.parent.GetComponent<Animator>().Play("hide_popup");
    }

    private void OnDisable()
    {
        // The banner comes back only when the processor exists, no other UGUI popup or game
        // settings is showing, preview was not chosen, ads are not removed and the placement may
        // show.
        if (_processor != null && !_processor.IsUguiPopupShowed() && !_processor.IsGameSettingsShowed() &&
            _flag && !AdsManagerOld.adsRemoved && AdsManagerOld.shared.canShowPlacement())
        {
            AdsManagerOld.updateBannerVisible(true, true, false);
        }
    }

    public override void OnBackButtonPressed()
    {
        GSUtils.PlaySound("tap");
        _shouldLogCancel = true;
        OnBackPressed();
    }
}
