/*
 * Shows a confirmation popup for deleting the items selected on a MainScene.Processor, with text
 * that depends on whether collections, in-progress saves or puzzles are being deleted. OnEnable
 * reads the delete type and the processor once. Each button handler closes the popup through
 * OnBackPressed, which resumes the processor and plays the parent Animator's hide_popup state. The
 * _shouldDelete flag passes between the handlers so that a cancel logs an analytics event and a
 * delete does not. OnDeletePressed asks the processor to delete only after the popup has started
 * hiding.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeletePuzzlesPopupUGUI : UIPopupBase
{
    [SerializeField]
    private Text _description;

    [SerializeField]
    private Text _delete;

    public MainScene.Processor.enDeleteType _selectedDeleteType;

    private MainScene.Processor _processor;

    private bool _shouldDelete;

    private void OnEnable()
    {
        // The type is copied from a static field on Processor, so it must be set before the popup
        // is enabled; a type matching none of the three cases gives an empty localization key.
        _selectedDeleteType = MainScene.Processor._selectedDeleteType;

        _processor = FindObjectOfType<MainScene.Processor>();

        if (GameUtils.app_localization == "ar")
        {
            _description.text = ArabicSupport.ArabicFixer.Fix(L.text(_selectedDeleteType == MainScene.Processor.enDeleteType.collections ? "myP_myC_delete_text" : (_selectedDeleteType == MainScene.Processor.enDeleteType.inprogress ? "myP_inP_delete_text" : (_selectedDeleteType == MainScene.Processor.enDeleteType.puzzles ? "myP_myP_delete_text" : string.Empty))), false, false);
            // The confirm text is formatted with the number of selected items; for example, 3
            // selected puzzles puts 3 into myP_myP_delete_confirm.
            _delete.text = ArabicSupport.ArabicFixer.Fix(L.text(_selectedDeleteType == MainScene.Processor.enDeleteType.collections ? "myP_myC_delete_confirm" : (_selectedDeleteType == MainScene.Processor.enDeleteType.inprogress ? "myP_inP_delete_confirm" : (_selectedDeleteType == MainScene.Processor.enDeleteType.puzzles ? "myP_myP_delete_confirm" : string.Empty)), _processor._editSelected.Count), false, false);
        }
        else
        {
            _description.text = L.text(_selectedDeleteType == MainScene.Processor.enDeleteType.collections ? "myP_myC_delete_text" : (_selectedDeleteType == MainScene.Processor.enDeleteType.inprogress ? "myP_inP_delete_text" : (_selectedDeleteType == MainScene.Processor.enDeleteType.puzzles ? "myP_myP_delete_text" : string.Empty)));
            _delete.text = L.text(_selectedDeleteType == MainScene.Processor.enDeleteType.collections ? "myP_myC_delete_confirm" : (_selectedDeleteType == MainScene.Processor.enDeleteType.inprogress ? "myP_inP_delete_confirm" : (_selectedDeleteType == MainScene.Processor.enDeleteType.puzzles ? "myP_myP_delete_confirm" : string.Empty)), _processor._editSelected.Count);

            if (!GameUtils.isIphone)
            {
                // Outside iPhone the counted confirm text is replaced by the generic delete label
                // in upper case.
                _delete.text = L.text("myP_delete").ToUpper();
            }
        }
    }

    public void OnDeletePressed()
    {
        GSUtils.PlaySound("tap");
        _shouldDelete = true;
        OnBackPressed();
        _processor.ConfirmDeletePopover();
    }

    public void OnBackPressed()
    {
        GSUtils.PlaySound("tap");

        if (!(_shouldDelete))
        {
            TALNOZOEvent.create(string.Concat("mp_", _processor._eventMyPuzzlesTabName(), "_deleteCancel")).log();
        }
        
        // Resetting the flag here means the next time the popup closes it logs a cancel unless a
        // handler sets the flag again.
        _shouldDelete = false;
        _processor.ResumeMyPuzzles();

        var animator = base.transform.parent.GetComponent<Animator>();
        animator.Play("hide_popup");
    }

    private void OnDisable()
    {
        if (_processor != null && !_processor.IsUguiPopupShowed() && !_processor.IsGameSettingsShowed() && !AdsManagerOld.adsRemoved && AdsManagerOld.shared.canShowPlacement())
        {
            AdsManagerOld.updateBannerVisible();
        }
    }

    public override void OnBackButtonPressed()
    {
        GSUtils.PlaySound("tap");
        _shouldDelete = true;
        OnBackPressed();
    }
}
