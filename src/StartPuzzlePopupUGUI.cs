/*
 * UGUI popup for a puzzle that already has progress, offering continue or start over through the
 * scene's processor. On enable it finds that processor, fills its texts from localized keys, fixes
 * them for the Arabic locale and upper-cases the button labels when not on iPhone. Both buttons
 * clear _shouldLogCancel, hide the popup through OnBackPressed and then call the processor, so
 * only the back path logs the close event. Disabling restores the ad banner when no other popup is
 * up and ads may show.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartPuzzlePopupUGUI : UIPopupBase
{
    [SerializeField] private Text _desctiption;
    [SerializeField] private Text _startNew;
    [SerializeField] private Text _continue;

    public MainScene.Processor.enDeleteType selectedDeleteType;

    private MainScene.Processor _processor;
    public float completed;

    private bool _shouldLogCancel = true;

    private void OnEnable()
    {
        _shouldLogCancel = true;
        _processor = FindObjectOfType<MainScene.Processor>();
        selectedDeleteType = MainScene.Processor._selectedDeleteType;
        if (GameUtils.app_localization == "ar")
        {
            _desctiption.text = ArabicSupport.ArabicFixer.Fix(L.text("popover_solved_text"));
            _continue.text = ArabicSupport.ArabicFixer.Fix(L.text("popover_solved_continue"));
            _startNew.text = ArabicSupport.ArabicFixer.Fix(L.text("popover_solved_startNew"));
        }
        else
        {
            _desctiption.text = L.text("popover_solved_text");
            _continue.text = L.text("popover_solved_continue");
            _startNew.text = L.text("popover_solved_startNew");
        }

        if (!GameUtils.isIphone)
        {
            _continue.text = _continue.text.ToUpper();
            _startNew.text = _startNew.text.ToUpper();
        }
    }

    public void OnStartContinue()
    {
        GSUtils.PlaySound("tap");
        _shouldLogCancel = false;
        // The percent is progress rounded down to a multiple of 5: saveProgress 0.47 gives 47,
        // integer division 47 / 5 gives 9, and 9 * 5 gives 45.
        TALNOZOEvent.create("popup_inprogress_startNew").param("percent",
            (int) (FindObjectOfType<MainScene.Processor>().saveProgress * 100) / 5 * 5).log();
        // Hiding runs first, and the chosen processor action follows once OnBackPressed returns.
        OnBackPressed();
        _processor.StartNewStuff(null);
    }

    public void OnContinue()
    {
        GSUtils.PlaySound("tap");
        _shouldLogCancel = false;
        OnBackPressed();
        _processor.SaveStuff();
    }

    public void OnBackPressed()
    {
        if (_shouldLogCancel)
        {
            // Logs the same rounded percent as the start-new event, but only when no button has
            // cleared the flag.
            TALNOZOEvent.create("popup_inprogress_close").param("percent",
                (int) (FindObjectOfType<MainScene.Processor>().saveProgress * 100) / 5 * 5).log();
        }

        _processor.ResumeMyPuzzles();
        // Reset so that a later back press logs again.
        _shouldLogCancel = true;
        transform.parent.GetComponent<Animator>().Play("hide_popup");
    }

    private void OnDisable()
    {
        if (_processor != null && !_processor.IsUguiPopupShowed() && !_processor.IsGameSettingsShowed() &&
            !AdsManagerOld.adsRemoved && AdsManagerOld.shared.canShowPlacement())
        {
            AdsManagerOld.updateBannerVisible(true, true, false);
        }
    }

    public override void OnBackButtonPressed()
    {
        GSUtils.PlaySound("tap");
        // Forces the close event to be logged even if a button click left the flag cleared.
        _shouldLogCancel = true;
        OnBackPressed();
    }
}
