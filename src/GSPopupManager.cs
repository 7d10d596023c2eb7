/*
 * Keeps a stack of popups as PopupInfo entries in _popups: index 0 is the root set through `root`,
 * and each later entry is placed further along negative z. Opening pushes an entry, pauses the
 * current top and fades the new popup in with a timed action; that action's end delegate resumes
 * the popup, makes it the active handler and marks it Visible. Closing fades the popup out, then
 * removes it and resumes the highest still-shown popup below it. Every handler in the stack is
 * told about each transition twice, with false when it starts and true when it ends. Opacity is
 * collected from GSPopupOpacityObject components by _startPopup, driven by _setPopupOpacity and
 * released by _endPopup, while _layoutProcess picks an orientation from the camera size and resets
 * tk2d camera and canvas resolutions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GSPopupManager
{
	/// <summary>
	/// Contract each popup fulfils: its root object is moved, activated and paused by the manager,
	/// popupDepth sets how far along z it sits beyond earlier popups, and popupDefaultAnimation
	/// decides whether material opacity is driven or popupAnimationState gets the raw 0..1 value.
	/// </summary>
	public interface IHandler
	{
		GameObject popupGetRoot();
		void popupOpening(GSPopupManager.IHandler popup, bool opened);
		void popupClosing(GSPopupManager.IHandler popup, bool closed);
		float popupDepth();
		bool popupPerformEscape();
		bool popupDefaultAnimation();
		void popupAnimationState(float state);
		void popupBeforeReTransform(GSPopupManager.ReTransformType type);
		void PopupAfterReTransform(GSPopupManager.ReTransformType type);
	}
	

	/// <summary>
	/// Null while an open or a resuming close is in progress; set to the opened popup when its fade
	/// ends, or to the resumed popup once a close finishes.
	/// </summary>
	private GSPopupManager.IHandler _activeHandler = null;

	private GSPopupManager()
	{
	}

	/// <summary>
	/// Inserts the root as index 0 when the stack is empty and makes it active; otherwise replaces
	/// index 0 without changing the active handler. The root sits at z 0, which the depth
	/// calculation in popupOpen builds on.
	/// </summary>
	public GSPopupManager.IHandler root
	{
		set
		{
			if (_popups.Count == 0) {

				_popups.Add(new PopupInfo(){
					handler			= value,
					activeAction	= null,
					aalpha			= 1f,
					visibilityState = VisibilityState.Visible,
				});

				_activeHandler = value;
			}
			else {

				_popups[0] = new PopupInfo(){
					handler			= value,
					activeAction	= null,
					visibilityState = VisibilityState.Visible,
				};
			}

			value.popupGetRoot().transform.position = Vector3.zero;
		}
	}

	/// <summary>
	/// Stack order: the last entry is the top popup, and popupOpen reads it to pause the current
	/// top, so at least the root must be present before opening.
	/// </summary>
	private List<PopupInfo> _popups = new List<PopupInfo>();

	/// <summary>
	/// Overwritten by each popupOpen call; the close methods and popupOpenTransformAnimation reuse
	/// whatever value the last popupOpen left.
	/// </summary>
	public float popupTime = 0.3f;

	/// <summary>
	/// Per-popup transition state. aalpha runs from 0 to 1, and the material lists live only from
	/// _startPopup or addToVisibilityAction until _endPopup clears them.
	/// </summary>
	private class PopupInfo
	{
		public	IHandler			handler;

		public	GSActionComponent 	activeAction;
		public	float				aalpha;

		/// <summary>
		/// Materials updated directly by _setPopupOpacity, with no duplicates because of the
		/// Contains checks.
		/// </summary>
		public List<Material>		opacityMaterials = new List<Material>();
		public List<Material>		guitextMaterials = new List<Material>();
		/// <summary>
		/// Objects whose renderer material is fetched again on every update, used when
		/// cacheMaterial is off.
		/// </summary>
		public List<GSPopupOpacityObject> opacityObjects = new List<GSPopupOpacityObject>();
		/// <summary>
		/// Objects whose renderer material was swapped and must be given back their
		/// _startedMaterial in _endPopup.
		/// </summary>
		public List<GSPopupOpacityObject> changedObjects = new List<GSPopupOpacityObject>();

		public	VisibilityState		visibilityState  = VisibilityState.None;
		public	bool				defaultAnimation = true;
	}

	/// <summary>
	/// None is also the state of a handler that is not in the stack, as visibilityOf reports.
	/// </summary>
	public enum VisibilityState
	{
		None = 1,
		Opening,
		Visible,
		Hiding,
	}

	public IEnumerable<IHandler> popups
	{
		get {
			foreach (PopupInfo pinfo in _popups) {
				yield return pinfo.handler;
			}
		}
	}

	public IHandler activeHandler
	{
		get {
			return _activeHandler;
		}
	}

	/// <summary>
	/// Returns the handler of the last entry that is Opening or Visible, so popups that are hiding
	/// are skipped. Example: [root Visible, A Visible, B Hiding] gives A.
	/// </summary>
	public IHandler commonHandler
	{
		get {
			PopupInfo pi_visible = null;
			foreach (PopupInfo pinfo in _popups.ToArray()) {
				if (pinfo.visibilityState == VisibilityState.Opening ||
					pinfo.visibilityState == VisibilityState.Visible) {

					pi_visible = pinfo;
				}
			}
			return pi_visible == null ? null : pi_visible.handler;
		}
	}

	private PopupInfo _getPopupInfo(IHandler popup)
	{
		foreach (PopupInfo pinfo in _popups) {
			if (pinfo.handler == popup) {
				return pinfo;
			}
		}
		return null;
	}

	public VisibilityState visibilityOf(IHandler popup)
	{
		PopupInfo pinfo = _getPopupInfo(popup);
		return pinfo == null ? VisibilityState.None : pinfo.visibilityState;
	}

	/// <summary>
	/// Changes only the stored state, with no animation or events; returns false when the handler
	/// is not in the stack.
	/// </summary>
	public bool setVisibilityOf(IHandler popup, VisibilityState visibilityState)
	{
		PopupInfo pinfo = _getPopupInfo(popup);
		if (pinfo == null) {
			return false;
		}
		else {
			pinfo.visibilityState = visibilityState;
			return true;
		}
	}

	/// <summary>
	/// An unanimated open still runs the fade action, only for 0.01 seconds, so the same end
	/// delegate completes it.
	/// </summary>
	public void popupOpen(IHandler popup, bool animated = true)
	{
		if (animated) {
			if (GameUtils.isIphone) {
				popupTime = 0.3f;
			} else {
				popupTime = 0.4f;
			}
		} else {
			popupTime = 0.01f;
		}

		// if already exists
		{
			PopupInfo piOpen = _getPopupInfo(popup);
			// Opening or Visible popups are left alone, so a repeated open is a no-op.
			if (piOpen != null) {
				if (piOpen.visibilityState == VisibilityState.Opening) {
					return ;
				}
				else if (piOpen.visibilityState == VisibilityState.Visible) {
					return ;
				}
				else if (piOpen.visibilityState == VisibilityState.Hiding) {
					// A popup that is still hiding can be reopened. Cancelling its close action runs
					// the close delegate at once, which removes the entry, then a fresh entry is
					// added for the same handler.
					piOpen.activeAction.cancelAction();
					piOpen.activeAction = null;
				}
			}
		}

		// pause
		{
			// Pausing the current top and cancelling its touches stops the covered popup from
			// reacting while the new one is shown.
			GameObject popup_top = _popups[_popups.Count - 1].handler.popupGetRoot();

			GSPauseObject.pause(popup_top.transform);

			GSTouchManager.shared.cancelTouchesForParent(popup_top.transform);
		}

		_activeHandler = null;


		// control depth
		float popup_opened_depth = 0f;
		// Places the new popup at least popupDepth beyond the running sum and beyond every earlier
		// popup's z. Example: root depth 10 at z 0 and A depth 5 at z -10 give -10, then -15; if A
		// had been moved to z -30, A's bound is -35, so -35 wins.
		foreach (PopupInfo pinfo in _popups.ToArray()) {
			popup_opened_depth -= pinfo.handler.popupDepth();
			float minDepth = pinfo.handler.popupGetRoot().transform.position.z - pinfo.handler.popupDepth();
			if (popup_opened_depth > minDepth) {
				popup_opened_depth = minDepth;
			}
		}

		// add popup info
		PopupInfo pi = new PopupInfo(){
			handler					= popup,
			activeAction			= null,
		};
		// Read once per open; _setPopupOpacity uses it to choose between material updates and
		// popupAnimationState.
		pi.defaultAnimation = popup.popupDefaultAnimation();

		_popups.Add(pi);

		GameObject gobj = popup.popupGetRoot();
		gobj.SetActive(true);
		gobj.transform.position = new Vector3(0f, 0f, popup_opened_depth);

		// pause popup object
		GSPauseObject.pause(gobj.transform);

		// layout
		GSLayoutV2 layout = gobj.GetComponent<GSLayoutV2>();
		if (layout != null) {
			layout.layoutChilds();
		}

		// animation
		pi.activeAction = GSActionHelper.RunAction(gobj, new GSAction.Delegate(popupTime, (action, target) => {
			pi.aalpha = action.time01;
			_setPopupOpacity(pi);
		}));
		// Ends the open: resumes input, makes the popup active, applies full opacity and restores
		// swapped materials. It then tells every handler, including the new popup, that the open
		// is complete.
		pi.activeAction.action.delegateActionEnded = (action) => {
			GSPauseObject.resume(gobj.transform);
			pi.activeAction = null;

			_activeHandler = popup;
			AdsManagerOld.updateBannerVisible(true);

			pi.aalpha = 1f;
			_endPopup(pi);
			pi.visibilityState = VisibilityState.Visible;

			foreach (PopupInfo pinfo in _popups.ToArray()) {
				pinfo.handler.popupOpening(popup, true);
			}
		};

		// layout apply
		_layoutProcess(true, ReTransformType.Create, popup);

		// event
		foreach (PopupInfo pinfo in _popups.ToArray()) {
			// The new entry is already in the list, so the new popup also receives its own
			// popupOpening(false); at this point its state is still the default None.
			pinfo.handler.popupOpening(popup, false);
		}

		pi.visibilityState = VisibilityState.Opening;
		// Starting at 0 means _addPopupOpacity writes 0 into every material it collects, so the
		// popup first appears fully transparent.
		pi.aalpha = 0f;
		if (pi.defaultAnimation) {
			_startPopup(pi);
		}
	}


	/// <summary>
	/// Same stacking, pausing and events as popupOpen, but opacity is held at full and an Animator
	/// clip on the settings or subscription popup does the visual change. popupTime is not reset
	/// here.
	/// </summary>
	public void popupOpenTransformAnimation(IHandler popup, float depthY, bool isSettings=true)
	{
		// if already exists
		{
			PopupInfo piOpen = _getPopupInfo(popup);
			if (piOpen != null) {
				if (piOpen.visibilityState == VisibilityState.Opening) {
					return ;
				}
				else if (piOpen.visibilityState == VisibilityState.Visible) {
					return ;
				}
				else if (piOpen.visibilityState == VisibilityState.Hiding) {
					piOpen.activeAction.cancelAction();
					piOpen.activeAction = null;
				}
			}
		}

		// pause
		{
			GameObject popup_top = _popups[_popups.Count - 1].handler.popupGetRoot();

			GSPauseObject.pause(popup_top.transform);

			GSTouchManager.shared.cancelTouchesForParent(popup_top.transform);
		}

		_activeHandler = null;
		// The banner update here runs at the start, on top of the one in the end delegate.
		AdsManagerOld.updateBannerVisible(true);


		// control depth
		float popup_opened_depth = 0f;
		foreach (PopupInfo pinfo in _popups.ToArray()) {
			popup_opened_depth -= pinfo.handler.popupDepth();
			float minDepth = pinfo.handler.popupGetRoot().transform.position.z - pinfo.handler.popupDepth();
			if (popup_opened_depth > minDepth) {
				popup_opened_depth = minDepth;
			}
		}

		// add popup info
		PopupInfo pi = new PopupInfo(){
			handler					= popup,
			activeAction			= null,
		};
		pi.defaultAnimation = popup.popupDefaultAnimation();
		_popups.Add(pi);

		GameObject gobj = popup.popupGetRoot();
		gobj.SetActive(true);
		gobj.transform.position = new Vector3(0f, 0f, popup_opened_depth);

		// pause popup object
		GSPauseObject.pause(gobj.transform);

		// layout
		GSLayoutV2 layout = gobj.GetComponent<GSLayoutV2>();
		if (layout != null) {
			layout.layoutChilds();
		}

		// animation
		pi.activeAction = GSActionHelper.RunAction(gobj, new GSAction.Delegate(popupTime, (action, target) => {
			// Opacity stays at 1 for the whole action, which serves only as a timer for the end
			// delegate.
			pi.aalpha = 1f;
			_setPopupOpacity(pi);
		}));
		pi.activeAction.action.delegateActionEnded = (action) => {
			GSPauseObject.resume(gobj.transform);
			pi.activeAction = null;
			_activeHandler = popup;
			AdsManagerOld.updateBannerVisible(true);
			pi.aalpha = 1f;
			_endPopup(pi);
			pi.visibilityState = VisibilityState.Visible;
			foreach (PopupInfo pinfo in _popups.ToArray()) {
				pinfo.handler.popupOpening(popup, true);
			}
		};


		// Animation (Transform) Added
		float depth = 0f;
		// The active scene name picks the clip suffix: -50 in "2_MainScene", otherwise -65.
		if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "2_MainScene") {
			depth = -50f;
		} else {
			depth = -65f;
		}



		// Float concatenation builds the state name, for example "stuff" + -50f gives "stuff-50".
		// isSettings chooses which popup type is searched for with FindObjectOfType.
		if (isSettings) {
			var popupAnimator = UnityEngine.Object.FindObjectOfType<GameSettingsPopup>().GetComponent<Animator>();
			popupAnimator.Play("stuff" + depth);
		} else {
			var popupAnimator = UnityEngine.Object.FindObjectOfType<GameSubscriptionPopup>().GetComponent<Animator>();
			popupAnimator.Play("stuff" + depth);
		}

		// An empty action runs beside the first for the same time. The entry keeps the first, so
		// cancelAction on it still reaches the ended delegate.
		GSActionHelper.RunAction(gobj, new GSAction.Delegate(popupTime, (action, target) => {
		}));

		// layout apply
		_layoutProcess(true, ReTransformType.Create, popup);

		// event
		foreach (PopupInfo pinfo in _popups.ToArray()) {
			pinfo.handler.popupOpening(popup, false);
		}

		pi.visibilityState = VisibilityState.Opening;
		pi.aalpha = 0f;
		if (pi.defaultAnimation) {
			_startPopup(pi);
		}
	}

	/// <summary>
	/// Closing while Opening first cancels the fade-in. A popup not in the stack, or already None,
	/// is ignored.
	/// </summary>
	public void popupClose(IHandler popup, bool animated = true)
	{
		// if doesn't exist, return
		PopupInfo piClose = _getPopupInfo(popup);
		if (piClose == null) {
			return ;
		}

		if (piClose.visibilityState == VisibilityState.None) {
			return ;
		}
		else if (piClose.visibilityState == VisibilityState.Opening) {
			piClose.activeAction.cancelAction();
			piClose.activeAction = null;
		}
		else if (piClose.visibilityState == VisibilityState.Hiding) {
			// A second animated close while hiding is ignored. An unanimated close cancels the
			// running fade, which runs its close delegate and finishes the close at once.
			if (!animated) {
				piClose.activeAction.cancelAction();
			}
			return ;
		}

		// Finds the popup to resume. Only when the closing popup is the top shown one does the
		// search look below it; closing a lower popup resumes nothing. Example: [root, A, B] all
		// Visible: closing B resumes A, closing A leaves B active.
		PopupInfo piResume = null;
		foreach (PopupInfo pinfo in _popups) {
			if (pinfo.visibilityState == VisibilityState.Opening ||
			    pinfo.visibilityState == VisibilityState.Visible) {
				piResume = pinfo;
			}
		}
		if (piResume == piClose) {
			piResume = null;
			foreach (PopupInfo pinfo in _popups) {
				if (pinfo == piClose) {
					break;
				}

				if (pinfo.visibilityState == VisibilityState.Opening ||
				    pinfo.visibilityState == VisibilityState.Visible) {
					piResume = pinfo;
				}
			}
		}
		else {
			piResume = null;
		}

		GameObject gobjClose  = piClose .handler.popupGetRoot();
		GameObject gobjResume = piResume==null?null:piResume.handler.popupGetRoot();

		// Resuming is prepared only when a popup below exists: it is activated at once, while the
		// closing popup is paused and stops taking touches for the rest of the fade.
		if (gobjResume != null) {
			gobjResume.SetActive(true);

			// pause
			GSPauseObject.pause(gobjClose.transform);
			GSTouchManager.shared.cancelTouchesForParent(gobjClose.transform);
			_activeHandler = null;
			AdsManagerOld.updateBannerVisible(true);
		}

		// Finishes the close: hides and resumes the closed object, hands activity to the resumed
		// popup and applies aalpha 0 before materials are restored. It then removes the entry,
		// notifies the remaining handlers, and finally the closed handler itself, which is no
		// longer in the list.
		GSAction.DelegateActionEnded	delegateActionEnded = (action) => {
			piClose.activeAction = null;

			gobjClose.SetActive(false);
			GSPauseObject.resume(gobjClose.transform);

			if (gobjResume != null) {
				GSPauseObject.resume(gobjResume.transform);
				_activeHandler = piResume.handler;
			}
			AdsManagerOld.updateBannerVisible(true);

			piClose.aalpha = 0f;
			_endPopup(piClose);
			piClose.visibilityState = VisibilityState.None;
			_popups.Remove(piClose);

			foreach (PopupInfo pinfo in _popups.ToArray()) {
				pinfo.handler.popupClosing(popup, true);
			}
			piClose.handler.popupClosing(piClose.handler, true);
		};

		// Without animation no action is created; the end delegate is instead called directly at
		// the end of this method.
		if (animated) {
			// animation
			piClose.activeAction = GSActionHelper.RunAction(piClose.handler.popupGetRoot(), new GSAction.Delegate(popupTime, (action, target) => {
				piClose.aalpha = 1f - action.time01;
				_setPopupOpacity(piClose);
			}));
			piClose.activeAction.action.delegateActionEnded = delegateActionEnded;
		}

		// event
		foreach (PopupInfo pinfo in _popups.ToArray()) {
			pinfo.handler.popupClosing(popup, false);
		}

		// Hiding is set before _startPopup, and aalpha 1 makes collected materials start fully
		// opaque before the fade-out.
		piClose.visibilityState = VisibilityState.Hiding;
		piClose.aalpha = 1f;
		if (piClose.defaultAnimation) {
			_startPopup(piClose);
		}
		
		// Runs after the closing(false) events, so handlers always see the start notification
		// before the end one.
		if (!animated) {
			delegateActionEnded(null);
		}
	}
	

	/// <summary>
	/// Close counterpart of popupOpenTransformAnimation: opacity stays full while the Animator
	/// plays "hide_stuff-50" or "hide_stuff-65", picked by scene name.
	/// </summary>
	public void popupCloseTransformAnimation(IHandler popup, float depth, bool animated=true, bool isSettings=true)
	{
		// if doesn't exist, return
		PopupInfo piClose = _getPopupInfo(popup);
		if (piClose == null) {
			return ;
		}

		if (piClose.visibilityState == VisibilityState.None) {
			return ;
		}
		else if (piClose.visibilityState == VisibilityState.Opening) {
			piClose.activeAction.cancelAction();
			piClose.activeAction = null;
		}
		else if (piClose.visibilityState == VisibilityState.Hiding) {
			if (!animated) {
				piClose.activeAction.cancelAction();
			}
			return ;
		}

		PopupInfo piResume = null;
		foreach (PopupInfo pinfo in _popups) {
			if (pinfo.visibilityState == VisibilityState.Opening ||
				pinfo.visibilityState == VisibilityState.Visible) {
				piResume = pinfo;
			}
		}
		if (piResume == piClose) {
			piResume = null;
			foreach (PopupInfo pinfo in _popups) {
				if (pinfo == piClose) {
					break;
				}

				if (pinfo.visibilityState == VisibilityState.Opening ||
					pinfo.visibilityState == VisibilityState.Visible) {
					piResume = pinfo;
				}
			}
		}
		else {
			piResume = null;
		}

		GameObject gobjClose  = piClose .handler.popupGetRoot();
		GameObject gobjResume = piResume==null?null:piResume.handler.popupGetRoot();

		if (gobjResume != null) {
			gobjResume.SetActive(true);

			// pause
			GSPauseObject.pause(gobjClose.transform);
			GSTouchManager.shared.cancelTouchesForParent(gobjClose.transform);
			_activeHandler = null;
			AdsManagerOld.updateBannerVisible(true);
		}

		GSAction.DelegateActionEnded	delegateActionEnded = (action) => {
			piClose.activeAction = null;

			gobjClose.SetActive(false);
			GSPauseObject.resume(gobjClose.transform);

			if (gobjResume != null) {
				GSPauseObject.resume(gobjResume.transform);
				_activeHandler = piResume.handler;
			}
			AdsManagerOld.updateBannerVisible(true);

			piClose.aalpha = 0f;
			_endPopup(piClose);
			piClose.visibilityState = VisibilityState.None;
			_popups.Remove(piClose);

			foreach (PopupInfo pinfo in _popups.ToArray()) {
				pinfo.handler.popupClosing(popup, true);
			}
			piClose.handler.popupClosing(piClose.handler, true);
		};

		if (animated) {
			// animation
			piClose.activeAction = GSActionHelper.RunAction(piClose.handler.popupGetRoot(), new GSAction.Delegate(popupTime, (action, target) => {
				piClose.aalpha = 1f;
				_setPopupOpacity(piClose);
			}));
			piClose.activeAction.action.delegateActionEnded = delegateActionEnded;

			// Animation(Transform) Added
			float depth2 = 0f;
			if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "2_MainScene") {
				depth2 = -50f;
			} else {
				depth2 = -65f;
			}

			if (isSettings) {
				var popupAnimator = UnityEngine.Object.FindObjectOfType<GameSettingsPopup>().GetComponent<Animator>();
				popupAnimator.Play("hide_stuff" + depth2);
			} else {
				var popupAnimator = UnityEngine.Object.FindObjectOfType<GameSubscriptionPopup>().GetComponent<Animator>();
				popupAnimator.Play("hide_stuff" + depth2);
			}
			// An empty action runs beside the first; the entry keeps the one that holds
			// delegateActionEnded, so a later cancel still completes the close.
			GSActionHelper.RunAction(piClose.handler.popupGetRoot(), new GSAction.Delegate(popupTime, (action, target) => {
			}));

		}

		// event
		foreach (PopupInfo pinfo in _popups.ToArray()) {
			pinfo.handler.popupClosing(popup, false);
		}

		piClose.visibilityState = VisibilityState.Hiding;
		piClose.aalpha = 1f;
		if (piClose.defaultAnimation) {
			_startPopup(piClose);
		}
		
		if (!animated) {
			delegateActionEnded(null);
		}
	}
	
	
	/// <summary>
	/// PhonePortrait is used for phones in any camera shape; pads switch between the other two by
	/// aspect.
	/// </summary>
	public enum Orientation
	{
		PhonePortrait = 1,
		PadPortrait,
		PadLanscape,
	}

	public Orientation layoutOrientation { get { return _layoutOrientation; } }
	/// <summary>
	/// Together with isPro105, chooses the square native resolution for pad layouts in
	/// _layoutProcess.
	/// </summary>
	public bool isPro {
		get {
			return _isPro;
		}
	}

	public bool isPro105 {
		get {
			return _isPro105;
		}
	}

	private float		_pixelWidth			 = 0f;
	private float		_pixelHeight		 = 0f;
	private Orientation	_layoutOrientation	 = Orientation.PadLanscape;
	private bool				_isPro		 = false;
	private bool				_isPro105		 = false;

	/// <summary>
	/// On phones this always yields PhonePortrait. On other devices it returns false at once when
	/// the camera pixel size matches the cached one; otherwise it caches the new size and picks
	/// landscape only when width exceeds height, so a square view counts as portrait. It returns
	/// true only when the orientation value changes: resizing 1024x768 to 1200x800 updates the
	/// cache but returns false.
	/// </summary>
	public bool _layoutOrientationChanged()
	{
		Orientation orientation;

		if (GameUtils.GetDeviceType() != "phone") {
			Camera camera = Camera.main;
			if (camera.pixelWidth != _pixelWidth ||
					camera.pixelHeight != _pixelHeight) {
				_pixelWidth  = camera.pixelWidth;
				_pixelHeight = camera.pixelHeight;

				if (_pixelWidth > _pixelHeight) {
					orientation = Orientation.PadLanscape;
				}
				else {
					orientation = Orientation.PadPortrait;
				}
			}
			else {
				return false;
			}
		}
		else {
			orientation = Orientation.PhonePortrait;
		}

		if (_layoutOrientation != orientation) {
			_layoutOrientation = orientation;
			return true;
		}

		return false;
	}


	// reTransform

	public enum ReTransformType
	{
		Manual = 1,
		Create,
		Orientation,
	}

	/// <summary>
	/// The camera matrix is refreshed first so that anchors, including ones on inactive objects,
	/// are placed against the new resolution.
	/// </summary>
	void
	_layoutApply(tk2dCamera cam)
	{
		cam.UpdateCameraMatrix();

		// 3D anchor force update

		tk2dCameraAnchor[] anchors = cam.GetComponentsInChildren<tk2dCameraAnchor>(true);
		foreach(tk2dCameraAnchor ca in anchors)
			ca.ForceUpdateTransform();
	}

	//this function has resolution define of canvas popover_canvas_android_phone

	bool _layoutProcess(bool force, ReTransformType type, params IHandler[] manual_handlers)
	{
		bool layoutChanged = _layoutOrientationChanged();
		if (layoutChanged || force) {
			tk2dCamera camera = Camera.main.GetComponent<tk2dCamera>();
			
			// The canvas is found by object name; if several match, the last one found is used.
			Canvas[] canvas = GameObject.FindObjectsOfType<Canvas>();
			Canvas canvasAndroidPhone = null;
			if (canvas != null) {
				foreach (Canvas can in canvas) {
					if (can.gameObject.name == "popover_canvas_android_phone") {
						canvasAndroidPhone = can;
					}
				}
			}
			UnityEngine.UI.CanvasScaler canvasScaler = null;
			if (canvasAndroidPhone != null) {
				canvasScaler = canvasAndroidPhone.GetComponent<UnityEngine.UI.CanvasScaler>();
			}

			if (GameUtils.allowFreeAspect) {
				if (_layoutOrientation == Orientation.PhonePortrait) {
					camera.nativeResolutionWidth  = 1080;
					camera.nativeResolutionHeight = 1960;
					camera.CurrentResolutionOverride.autoScaleMode = tk2dCameraResolutionOverride.AutoScaleMode.FitWidth;
				}
				else {
					camera.nativeResolutionWidth  = 2048;
					camera.nativeResolutionHeight = 2048;
					if (canvasScaler != null) {
						canvasScaler.referenceResolution = new Vector2(2048, 2048); 
						// Matches height (1) in landscape and width (0) in portrait against the
						// 2048 square reference.
						canvasScaler.matchWidthOrHeight = ScreenUtils.IsLandscape ? 1 : 0;
					}
					camera.CurrentResolutionOverride.autoScaleMode = tk2dCameraResolutionOverride.AutoScaleMode.XFill;
					camera.CurrentResolutionOverride.fillConvergence = 0.6f;
				}
			}
			else {
				if (_layoutOrientation == Orientation.PhonePortrait) {
					camera.nativeResolutionWidth  = 1080;
					camera.nativeResolutionHeight = 1960;
					camera.CurrentResolutionOverride.autoScaleMode = tk2dCameraResolutionOverride.AutoScaleMode.FitWidth;
				}
				else {
					// Pad resolution order: isPro105 gives 2224, isPro gives 2732 with
					// matchWidthOrHeight left unchanged, and anything else gives 2048.
					if (_isPro105) {
						camera.nativeResolutionWidth  = 2224;
						camera.nativeResolutionHeight = 2224;

						if (canvasScaler != null)
						{
							canvasScaler.referenceResolution = new Vector2(2224, 2224); 
							canvasScaler.matchWidthOrHeight = 0;
						}
					}
					else if (_isPro) {
						camera.nativeResolutionWidth  = 2732;
						camera.nativeResolutionHeight = 2732;

						if (canvasScaler != null)
						{
							canvasScaler.referenceResolution = new Vector2(2732, 2732); 
						}
					}
					else {
						camera.nativeResolutionWidth  = 2048;
						camera.nativeResolutionHeight = 2048;

						if (canvasScaler != null) {
							canvasScaler.referenceResolution = new Vector2(2048, 2048); 
							canvasScaler.matchWidthOrHeight = 0;
						}
					}
					camera.CurrentResolutionOverride.autoScaleMode = tk2dCameraResolutionOverride.AutoScaleMode.Fill;
				}
			}

			// Touches are cancelled before any handler re-lays itself out.
			GSTouchManager.shared.cancelTouches(null);

			if (layoutChanged) {
				foreach (PopupInfo pinfo in _popups.ToArray()) {
					pinfo.handler.popupBeforeReTransform((manual_handlers.Length==0) ? type : ReTransformType.Orientation);
				}
			}

			foreach (IHandler handler in manual_handlers) {
				handler.popupBeforeReTransform(type);
			}

			_layoutApply(camera);

			if (layoutChanged) {
				foreach (PopupInfo pinfo in _popups.ToArray()) {
					pinfo.handler.PopupAfterReTransform((manual_handlers.Length==0) ? type : ReTransformType.Orientation);
				}
			}

			foreach (IHandler handler in manual_handlers) {
				handler.PopupAfterReTransform(type);
			}

			AdsManagerOld.updateBannerVisible(true);

			return true;
		}

		return false;
	}

	/// <summary>
	/// On the first call during play, keeps the phone or pad variant that fits the current
	/// orientation and destroys the other one's GameObject, nulling its reference; it returns true
	/// then and false once var is set.
	/// </summary>
	public bool initializeLayoutVariable<T>(ref T var, ref T varPad, ref T varPhone)
		where T : MonoBehaviour
	{
		if (var == null && Application.isPlaying) {
			if (_layoutOrientation == Orientation.PhonePortrait) {
				GSUtils.DestroyObject(varPad.gameObject);
				varPad = null;
				var = varPhone;
			}
			else {
				GSUtils.DestroyObject(varPhone.gameObject);
				varPhone = null;
				var = varPad;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Passing no manual handlers means stacked handlers receive the given type when the
	/// orientation changes.
	/// </summary>
	public bool reTransform(bool force, ReTransformType type)
	{
		return _layoutProcess(force, type, new IHandler[]{});
	}

	public bool reTransform(bool force, params IHandler[] manual_handlers)
	{
		return _layoutProcess(force, ReTransformType.Manual, manual_handlers);
	}

	// PopupOpacity
	private static void _addPopupOpacity(PopupInfo popup_info, GSPopupOpacityObject poobj, Renderer r)
	{
		if (r != null) {
			switch (poobj.mode) {
			case GSPopupOpacityObject.Mode.None:
				break;

			case GSPopupOpacityObject.Mode.ChangeToOtherMaterial:
				{
					// cache material
					{
						Material material = poobj.material;

						// save material
						poobj._startedMaterial = r.sharedMaterial;

						if (poobj.cacheMaterial) {
							if (!popup_info.opacityMaterials.Contains(material)) {
								popup_info.opacityMaterials.Add(material);
								material.SetFloat("_popupOpacity", popup_info.aalpha);
							}
						}
						else {
							popup_info.opacityObjects.Add(poobj);
							if (material != null) {
								material.SetFloat("_popupOpacity", popup_info.aalpha);
							}
						}

						r.material = material;

						popup_info.changedObjects.Add(poobj);
					}
				}
				break;

			case GSPopupOpacityObject.Mode.UpdateObjectMaterial:
				{
					// cache material
					{
						// Since renderer.material is per renderer, the Contains check here usually
						// matches only a renderer visited earlier.
						Material material = r.material;

						if (poobj.cacheMaterial) {
							if (!popup_info.opacityMaterials.Contains(material)) {
								popup_info.opacityMaterials.Add(material);
								material.SetFloat("_popupOpacity", popup_info.aalpha);
							}
						}
						else {
							popup_info.opacityObjects.Add(poobj);
							if (material != null) {
								material.SetFloat("_popupOpacity", popup_info.aalpha);
							}
						}
					}
				}
				break;

			case GSPopupOpacityObject.Mode.GUIText:
				{
					// cache guitext
					{
						// GUIText materials are faded through their colour alpha with white RGB,
						// not through the shader property.
						Material material = r.material;
						if (!popup_info.guitextMaterials.Contains(material)) {
							popup_info.guitextMaterials.Add(material);

							material.color = new Color(1, 1, 1, popup_info.aalpha);
						}
					}
				}
				break;
			}
		}
	}

	/// <summary>
	/// Collects opacity objects from each child that enumChilds visits under the popup root;
	/// returning true keeps the walk going.
	/// </summary>
	private static void _startPopup(PopupInfo pi)
	{
		GSUtils.enumChilds(pi.handler.popupGetRoot().transform, (child)=>{
			GSPopupOpacityObject poobj = child.GetComponent<GSPopupOpacityObject>();
			if (poobj != null) {
				_addPopupOpacity(pi, poobj, GSUtils.renderer(child));
			}
			return true;
		});
	}

	/// <summary>
	/// Popups without the default animation get only the raw aalpha through popupAnimationState.
	/// Entries in opacityObjects that Unity reports as null after destruction are skipped.
	/// </summary>
	private static void _setPopupOpacity(PopupInfo popup_info)
	{
		if (!popup_info.defaultAnimation) {
			popup_info.handler.popupAnimationState(popup_info.aalpha);
			return;
		}

		foreach (Material material in popup_info.opacityMaterials) {
			material.SetFloat("_popupOpacity", popup_info.aalpha);
		}

		foreach (GSPopupOpacityObject poobj in popup_info.opacityObjects) {
			if (poobj == null) {
				continue;
			}
			Renderer r = GSUtils.renderer(poobj);
			if (r != null) {
				Material material = r.material;
				if (material != null) {
					material.SetFloat("_popupOpacity", popup_info.aalpha);
				}
			}
		}
		
		foreach (Material material in popup_info.guitextMaterials) {
			material.color = new Color(1, 1, 1, popup_info.aalpha);
		}
	}

	/// <summary>
	/// Applies the final aalpha (1 after opening, 0 after closing), puts back the materials that
	/// were swapped, and clears every list so the next transition collects them again.
	/// </summary>
	private static void _endPopup(PopupInfo pi)
	{
		// set opacity 100%
		_setPopupOpacity(pi);

		// restore materials
		foreach (GSPopupOpacityObject poobj in pi.changedObjects) {
			if (poobj == null) {
				continue;
			}
			if (poobj.mode == GSPopupOpacityObject.Mode.ChangeToOtherMaterial) {
				if (poobj._startedMaterial != null) {
					Renderer r = GSUtils.renderer(poobj);
					if (r != null) {
						r.material = poobj._startedMaterial;
					}
				}
			}
		}
		pi.changedObjects.Clear();

		pi.opacityMaterials.Clear();
		pi.opacityObjects.Clear();
		pi.guitextMaterials.Clear();
	}

	/// <summary>
	/// Lets objects created during a transition join it: a transform under a popup that is Opening
	/// or Hiding registers its opacity objects with that popup, and could register with several if
	/// roots are nested. Otherwise its materials are set straight to full opacity.
	/// </summary>
	public void addToVisibilityAction(Transform tr)
	{
		bool isPopupChild = false;
		foreach (PopupInfo pinfo in _popups.ToArray()) {
			if (pinfo.visibilityState == VisibilityState.Opening ||
			    pinfo.visibilityState == VisibilityState.Hiding) {
				if (tr.IsChildOf(pinfo.handler.popupGetRoot().transform)) {
					isPopupChild = true;

					GSUtils.enumChilds(tr, (child) => {
						GSPopupOpacityObject poobj = child.GetComponent<GSPopupOpacityObject>();
						if (poobj != null) {
							_addPopupOpacity(pinfo, poobj, GSUtils.renderer(poobj));
						}
						return true;
					});
				}
			}
		}
		
		if (!isPopupChild) {
			GSUtils.enumChilds(tr, (child) => {
				GSPopupOpacityObject poobj = child.GetComponent<GSPopupOpacityObject>();
				if (poobj != null) {
					Material material = GSUtils.renderer(poobj).material;
					if (material != null) {
						material.SetFloat("_popupOpacity", 1); 
					}
				}
				return true;
			});
		}
	}

	static GSPopupManager _shared = null;

	public static GSPopupManager shared { get { return _shared; } }

	/// <summary>
	/// Repeated calls log a warning and return the same instance instead of creating a second one.
	/// </summary>
	public static GSPopupManager createPopupManager()
	{
		if (_shared != null) {
			Debug.LogWarning("GSPopupManager already exists!");
			return _shared;
		}
		return _shared = new GSPopupManager();
	}

	/// <summary>
	/// Only drops the static reference; the popup stack goes with the instance.
	/// </summary>
	public static void destroyPopupManager()
	{
		if (_shared == null) {
			Debug.LogError("GSPopupManager does not exists!");
			return ;
		}
		_shared = null;
	}
}
