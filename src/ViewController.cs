/*
 * Drives a stack of screens that slide over one another. Present links another controller as this
 * one's child and animates a presenting state from 0 to 1. Dismiss runs that state back to 0,
 * either animated or at once. Each controller holds one child at most, linked through
 * presentingViewController, and a back link through parentViewController. _setPresentingState is
 * the one place that turns the presenting state and the title-in-top progress into content
 * positions, colors and button enablement. Every setter therefore stores its value and then
 * reapplies the current state.
 */
using UnityEngine;
using System;
using EZ;

//MARK: delegate
public class ViewController : MonoBehaviour
{
    /// <summary>
    /// Duration in seconds of both the push and the animated dismiss; the title switch uses its own
    /// 0.15 seconds.
    /// </summary>
    public const float animationTime = 0.3f;
    [SerializeField] private GSUIText _titleInTop;
    [SerializeField] private GSColorMesh _cmTitleLine;
    [SerializeField] private GSUIText _titleInContentSelf;
    [SerializeField] private GSUIText _titleInContentReal;
    [SerializeField] public TabsCtrl _titleTabsCtrl;
    [SerializeField] public TextButton _btnBack;
    [SerializeField] private tk2dBaseSprite _sArrow;
    [SerializeField] private Transform _trBack;
    [SerializeField] private Transform _trTitle;
    [SerializeField] private Transform _trTitleEnd;
    [SerializeField] private Transform _trContent;
    [SerializeField] private GSLayoutV2 _layout;
    public GSLayoutV2 layout { get { return _layout; } }
    [SerializeField] private GSColorMesh _cmTitle;
    [SerializeField] private GSColorMesh _cmTitle2;
    [SerializeField]
    public TextButton btnCTA;

    [NonSerialized] public ViewController presentingViewController;
    [NonSerialized] public bool isPresenting;
    /// <summary>
    /// Set on completion of a push and cleared at the start of Dismiss; a root controller starts
    /// false, so something outside this class must set it before the root can present.
    /// </summary>
    [NonSerialized] public bool isPresented;
    [NonSerialized] public ViewController parentViewController;

    /// <summary>
    /// Told when a child this controller pushed finishes sliding in, and when this controller
    /// itself finishes dismissing.
    /// </summary>
    [NonSerialized] public ViewController.IHandler handler;
    
    [SerializeField] private bool _isHeaderCollection;
    /// <summary>
    /// The slide running between this controller and its child; both the push and the child's
    /// animated dismiss store it here on the parent, so an instant Dismiss can cancel either one.
    /// </summary>
    GSAction.Action _actionPresenting;
    GSAction.Action _actionTitle;
    /// <summary>
    /// Last presenting state applied, from 0 (off screen) to 1 (fully shown); setters reapply it to
    /// refresh colors without moving the slide.
    /// </summary>
    float _stateAnimation = 1;
    float _stateHeaderFade = 1;
    readonly Color _colorTitle = new Color(0, 0, 0, 1);
    readonly Color _colorBack = new Color(0.17254902f, 0.78039217f, 0.44313726f, 1f);
    readonly Color _colorBackFaint = new Color(0.17254902f, 0.78039217f, 0.44313726f, 0.01f);
    Color _colorBackground = new Color(1, 1, 1, 1);
    bool _isTitleInTop;
    /// <summary>
    /// Title-in-top progress from 0 to 1; it scales the alpha of the top title, the title line and
    /// the call-to-action together with the presenting state.
    /// </summary>
    float _stateInTop;
    bool _titleLineVisible;

    //MARK: Functions

    void Awake()
    {
        _titleLineVisible = _cmTitleLine == null || _cmTitleLine.gameObject.activeSelf;
        _btnBack.gameObject.SetActive(false);
        _sArrow.gameObject.SetActive(false);
        // Without an in-content title, the title lives only in the header, so its progress starts
        // complete.
        _stateInTop = _titleInContentReal == null ? 1 : 0;
        // Lays out as fully shown; _layout, _trContent, _titleInTop and btnCTA must be assigned,
        // since _setPresentingState uses them without null checks.
        _setPresentingState(1);
        _titleInContentSelf.gameObject.SetActive(false);

        // On long phones, the header and its -20pt- and -bg- children each grow by one unit of
        // height; these children must exist under these names, or Find returns null.
        if (ScreenUtils.DeviceType == ScreenUtils.TypeOfMobileDevice.LongPhone)
        {
            Transform header = transform.Find("-header-");
            header.GetComponent<GSLayoutV2>().dHeight.defaultValue += 1;
            header.transform.Find("-20pt-").GetComponent<GSLayoutV2>().dHeight.defaultValue += 1;
            header.transform.Find("-bg-").GetComponent<GSLayoutV2>().dHeight.defaultValue += 1;
        }
    }

    /// <summary>
    /// Follows child links to the end of the chain: if A presents B and B presents C, then A, B and
    /// C all return C.
    /// </summary>
    public ViewController TopPresentingViewController()
    {
        return presentingViewController == null ? this : presentingViewController.TopPresentingViewController();
    }

    public void Present(ViewController viewController)
    {
        // Only a fully shown, idle controller with no child can present, and only a controller
        // that is neither shown nor sliding in can be pushed; any broken rule logs a warning and
        // changes nothing.
        if (isPresenting || !isPresented)
        {
            Debug.LogWarning("CODE ERROR: not isPresented", gameObject);
            return;
        }
        if (presentingViewController != null)
        {
            Debug.LogWarning("CODE ERROR: presentingViewController is not null", gameObject);
            return;
        }
        if (viewController.isPresented || viewController.isPresenting)
        {
            Debug.LogWarning("CODE ERROR: viewController.isPresented", gameObject);
            return;
        }

        presentingViewController = viewController;

        // A running title animation would keep resetting this controller's content position while
        // the child is shifting it aside, so it is stopped first.
        if (_actionTitle != null)
        {
            GSActionHelper.StopAction(gameObject, _actionTitle);
            _actionTitle = null;
        }

        presentingViewController._btnBack.text = "                ";

        Debug.Log("Presenting " + presentingViewController.gameObject.name);
        presentingViewController._btnBack.gameObject.SetActive(true);
        presentingViewController._sArrow.gameObject.SetActive(true);

        if (_titleTabsCtrl != null)
        {
            GSPauseObject.pause(_titleTabsCtrl.transform);
        }

        // The parent link is set before _setPresentingState(0), so that call also resets this
        // controller's content offset.
        presentingViewController.parentViewController = this;
        presentingViewController.transform.parent = transform.parent;
        presentingViewController.isPresenting = true;
        presentingViewController.gameObject.SetActive(true);
        presentingViewController._setPresentingState(0);
        // Both controllers are paused during the slide; on completion only the child resumes, and
        // this one stays paused under it until the child's Dismiss resumes it.
        GSPauseObject.pause(presentingViewController.transform);
        GSPauseObject.pause(transform);
        // Each tick sets the child's state to the action's 0..1 time; completion snaps it to 1,
        // marks the child presented and notifies this controller's handler.
        _actionPresenting = GSActionHelper.RunAction(gameObject, new GSAction.Delegate(animationTime, delegate(GSAction.Delegate action, GameObject target)
        {
            if (action.completed)
            {
                presentingViewController._setPresentingState(1);
                GSPauseObject.resume(presentingViewController.transform);
                presentingViewController.isPresenting = false;
                presentingViewController.isPresented = true;
                _actionPresenting = null;
                if (handler != null)
                {
                    handler.viewControllerDidPresent();
                }
            }
            else
            {
                presentingViewController._setPresentingState(action.time01);
            }
        }, null)).action;
    }

    /// <summary>
    /// Hands control back to the parent; with animated set to false it finishes at once and may cut
    /// short a push or an animated dismiss still running.
    /// </summary>
    public void Dismiss(bool animated)
    {
        // Requires a parent and no child of its own; an animated dismiss also needs a finished
        // push, and any broken rule logs an error and returns.
        if (parentViewController == null)
        {
            Debug.LogError("CODE ERROR: parentViewController is null", gameObject);
            return;
        }
        if (presentingViewController != null)
        {
            Debug.LogError("CODE ERROR: presentingViewController is not null", gameObject);
            return;
        }
        if (!isPresented && animated)
        {
            Debug.LogError("CODE ERROR: !isPresented  &&  animated", gameObject);
            return;
        }
        if (isPresenting && animated)
        {
            Debug.LogError("CODE ERROR: isPresenting  &&  animated", gameObject);
            return;
        }
        // Runs _setPresentingState(0) while the parent link still exists, which puts the parent's
        // content back at x 0 and its tabs at full opacity before the links are cleared.
        __onCompleted onCompleted = delegate
        {
            _setPresentingState(0);
            GSPauseObject.resume(parentViewController.transform);
            isPresenting = false;
            // Only the animated path paused this transform; an instant dismiss that cancels a push
            // or pop resumes it below.
            if (animated)
            {
                GSPauseObject.resume(transform);
            }
            if (parentViewController._titleInContentReal != null)
            {
                parentViewController._titleInContentReal.gameObject.SetActive(true);
                parentViewController._titleInContentSelf.gameObject.SetActive(false);
            }
            if (parentViewController._titleTabsCtrl)
            {
                GSPauseObject.resume(parentViewController._titleTabsCtrl.transform);
            }
            gameObject.SetActive(false);
            parentViewController.presentingViewController = null;
            parentViewController = null; // because it reuses that object
            // The dismissed controller's own handler is told here, while a push notifies the
            // parent's handler instead.
            if (handler != null)
            {
                handler.viewControllerDidDismiss();
            }
        };

        // Cleared before the slide starts, so a second animated Dismiss during the slide is
        // refused.
        isPresented = false;
        if (animated)
        {
            GSPauseObject.pause(transform);
            // Stored on the parent like a push, so a later instant Dismiss can still cancel it;
            // each tick moves the state from 1 toward 0.
            parentViewController._actionPresenting = GSActionHelper.RunAction(gameObject, new GSAction.Delegate(animationTime, delegate(GSAction.Delegate action, GameObject target)
            {
                if (action.completed)
                {
                    parentViewController._actionPresenting = null;
                    onCompleted();
                }
                else
                {
                    _setPresentingState(1 - action.time01);
                }
            }, null)).action;
        }
        else
        {
            // Cancelling here keeps the interrupted action's completion from running after the
            // instant finish.
            if (parentViewController._actionPresenting != null)
            {
                parentViewController._actionPresenting.cancel();
                GSActionHelper.StopAction(parentViewController.gameObject, parentViewController._actionPresenting);
                parentViewController._actionPresenting = null;
                // The cancelled push or pop paused this transform and never gets to resume it.
                GSPauseObject.resume(transform);
            }
            onCompleted();
        }
    }

    private delegate void __onCompleted();

    /// <summary>
    /// Dismisses without animation, deepest first, since Dismiss refuses a controller that still
    /// has a child: with A over B over C, C goes first, then B, and A stays.
    /// </summary>
    public void DismissAll()
    {
        if (presentingViewController != null)
        {
            presentingViewController.DismissAll();
            presentingViewController.Dismiss(false);
        }
    }

    /// <summary>
    /// strongForce applies the target at once, even if unchanged; otherwise a change runs a 0.15
    /// second animation, and an unchanged value does nothing.
    /// </summary>
    public void SetTitleInTop(bool inTop, bool strongForce = false)
    {
        if (strongForce)
        {
            _isTitleInTop = inTop;
            if (_actionTitle != null)
            {
                GSActionHelper.StopAction(gameObject, _actionTitle);
                _actionTitle = null;
            }
            _stateInTop = _isTitleInTop ? 1 : 0;
            _setPresentingState(_stateAnimation);
        }
        else if (inTop != _isTitleInTop)
        {
            _isTitleInTop = inTop;
            if (_actionTitle != null)
            {
                GSActionHelper.StopAction(gameObject, _actionTitle);
                _actionTitle = null;
            }
            _actionTitle = GSActionHelper.RunAction(gameObject, new GSAction.Delegate(0.15f, delegate (GSAction.Delegate action, GameObject target)
            {
                float progress = action.time01;
                if (action.completed)
                {
                    progress = 1;
                    _actionTitle = null;
                }
                // Progress runs toward 1 when entering the top and toward 0 when leaving it;
                // completion forces progress to 1 so the end value is exact.
                _stateInTop = _isTitleInTop ? progress : 1 - progress;
                _setPresentingState(_stateAnimation);
            }, null)).action;
        }
    }

    public void SetTitle(string title, bool shouldTrim = false)
    {
        _titleInTop.text = title;
        _titleInContentSelf.text = title;
        if (_titleInContentReal != null)
        {
            _titleInContentReal.text = title;
        }
    }

    public GSUIText GetTitle()
    {
        return _titleInTop;
    }


    /// <summary>
    /// fade is an alpha from 0 to 1; when a second title mesh exists it takes the fade and the
    /// first mesh turns fully transparent, otherwise the first mesh takes it.
    /// </summary>
    public void SetHeaderFade(float fade)
    {
        _stateHeaderFade = fade;

        _cmTitle.color = GameUtils.colora(_cmTitle.color, fade);

        if (_cmTitle2 != null)
        {
            _cmTitle2.color = GameUtils.colora(_cmTitle2.color, fade);
            _cmTitle.color = new Color(1, 1, 1, 0);
        }
        else
        {
            _cmTitle.color = GameUtils.colora(_cmTitle.color, fade);
        }

        _setPresentingState(_stateAnimation);
    }

    public void SetTitleLineVisible(bool visible)
    {
        _titleLineVisible = visible;
        _setPresentingState(_stateAnimation);
    }

    public void SetBackColor(Color c)
    {
        _colorBackground = c;
        _setPresentingState(_stateAnimation);
    }

    /// <summary>
    /// Returns true only for this controller's back button, which starts an animated dismiss.
    /// </summary>
    public bool ButtonClick(GSTouchPerformer.IHandler button)
    {
        if (button == _btnBack.button.asHandler)
        {
            Dismiss(true);
            return true;
        }
        return false;
    }

    //MARK: util

    private void _setPresentingState(float state)
    {
        // Example with a width of 320, left to right, at state 0.5: this content sits at x 160 and
        // the parent's at -32; at 1 they reach 0 and -64, so the parent shifts by a fifth of this
        // controller's width.
        _stateAnimation = state;

        if (parentViewController != null)
        {
            parentViewController._trContent.localPosition = GSUtils.vec3x(parentViewController._trContent.localPosition, GSUtils.rightToLeft ? Mathf.Lerp(0, _layout.cwidth * 0.2f, state) : Mathf.Lerp(0, _layout.cwidth * -0.2f, state));
        }

        _trContent.localPosition = GSUtils.vec3x(_trContent.localPosition, GSUtils.rightToLeft ? Mathf.Lerp(-_layout.cwidth, 0, state) : Mathf.Lerp(_layout.cwidth, 0, state));

        // In a header collection, the back button and arrow use the full back color only at
        // exactly 1 and the faint color during the slide; state 0 leaves them as they are.
        if (_isHeaderCollection && _sArrow.gameObject.activeSelf && state != 0)
        {
            _btnBack.colorUnPressed = state == 1 ? _colorBack : _colorBackFaint;
            _sArrow.color = state == 1 ? _colorBack : _colorBackFaint;
            _sArrow.transform.localPosition = new Vector3(_sArrow.transform.localPosition.x, _sArrow.transform.localPosition.y, -4.6f);
        }

        _titleInTop.color = _isHeaderCollection ? GameUtils.colora(_colorTitle, state * _stateInTop) : _colorTitle;
        Color colorBack = _colorBackground;

        // When the parent shows its title in content, the line stays fully shown for the whole
        // slide; otherwise it fades with state times title progress, and a hidden line always gets
        // alpha 0.
        if (parentViewController != null && _cmTitleLine != null)
        {
            if (parentViewController._isTitleInTop || parentViewController._titleInContentReal == null)
            {
                _cmTitleLine.color = GameUtils.colora(_cmTitleLine.color, _titleLineVisible ? state * _stateInTop : 0);
            }
            else
            {
                _cmTitleLine.color = GameUtils.colora(_cmTitleLine.color, _titleLineVisible ? 1 : 0);
            }
        }
        else if (_cmTitleLine != null)
        {
            _cmTitleLine.color = GameUtils.colora(_cmTitleLine.color, _titleLineVisible ? state * _stateInTop : 0);
        }

        // The call-to-action uses the same product and can be clicked only while that product is
        // above 0.
        btnCTA.colorUnPressed = btnCTA.uiText.color = GameUtils.colora(btnCTA.uiText.color, state * _stateInTop);
        btnCTA.button.isEnabled = state * _stateInTop > 0;
        btnCTA.pressedButton.spriteColorUnpressed = btnCTA.pressedButton.sprite.color = GameUtils.colora(_colorBack, state * _stateInTop);

        // The parent fades its tabs opposite to this state, so at 0.25 they sit at opacity 0.75.
        if (parentViewController != null)
        {
            colorBack.a = 1 - state;
            parentViewController._setParentPresentingState(state, _trTitle.position.z, colorBack);
        }
    }

    /// <summary>
    /// Called by a child with its presenting state; the tab control gets 1 minus that state, so it
    /// is hidden once the child is fully shown.
    /// </summary>
    private void _setParentPresentingState(float state, float z, Color colorBack) //MARK: delegate
    {
        if (_titleTabsCtrl != null)
        {
            _titleTabsCtrl.setOpacityForParts(1f - state);
        }
    }

    public interface IHandler
    {
        void viewControllerDidPresent();
        void viewControllerDidDismiss();
    }
}
