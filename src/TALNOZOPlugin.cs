/*
 * Exposes a native library to managed code as one static class: shared enums and delegate types,
 * extern declarations, and a few managed callback handlers. talnozoInitializeApplication registers
 * the handlers in a fixed order, after which native code can call back into them; they log text,
 * clear cached pictures, or set static flags on other classes. Content data lives on the native
 * side and is reached only through IntPtr handles, which the talnozoContent* externs load, test,
 * walk and write. Save data is read through talnozoSaveLoad's callback and ref parameters and
 * written back through the Begin, Add and Commit externs.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Static P/Invoke bridge; every extern binds by name to an export of the native library
/// "TALNOZOSystemANDROID", so renaming a method or changing a parameter list breaks the binding at
/// call time, not at compile time.
/// </summary>
public static class TALNOZOPlugin
{
	/// <summary>
	/// Values are -1, 1, 2, 3 and 9, with no member for 0 or for 4 to 8; talnozoFacebookLoginState
	/// returns this type, and a raw value with no named member still converts without error and
	/// simply matches no case.
	/// </summary>
	public enum FacebookLoginState
	{
		Except = -1,
		None = 1,
		SDKLogining,
		SDKLogged,
		Error = 9
	}

	/// <summary>
	/// waitAuth is 1, noAuth 2, loaded 3 and authorized 4; both talnozoPhotosEnumerate and
	/// talnozoCameraState return this type, so these numbers must match what those exports return.
	/// </summary>
	public enum enPhotosState
	{
		waitAuth = 1,
		noAuth,
		loaded,
		authorized
	}

	/// <summary>
	/// Loading is 1, Failed 2 and Loaded 3, so default(FacebookState), which is 0, is none of the
	/// named states.
	/// </summary>
	public enum FacebookState
	{
		Loading = 1,
		Failed,
		Loaded
	}

	public enum PictureType
	{
		/// <summary>
		/// Except is 0 and the rest run 1 to 6 in order; this enum crosses the boundary by value in
		/// talnozoShareFacebook, talnozoSyspackAddPicture and DelegateEnumerateSaves, so
		/// reordering changes what native code receives.
		/// </summary>
		Except = 0,
		Pack = 1,
		OwnCamera,
		OwnLibrary,
		Facebook,
		Daily,
		SPicture
	}

	/// <summary>
	/// Numbered 1 through 5 in declaration order, from InAppStarted to InAppEnded.
	/// </summary>
	public enum InAppState
	{
		InAppStarted = 1,
		InAppPurchased,
		InAppCanceled,
		InAppError,
		InAppEnded
	}

	/// <summary>
	/// The handler bound to this type is TALNOZOCore.Processor.__DelegateLoadedTexture, which is
	/// registered through talnozoInitialize_2; the parameter order and types must match the native
	/// caller exactly, because nothing checks them.
	/// </summary>
	public delegate void DelegateLoadedTexture(IntPtr obj, IntPtr texture, int width, int height, int picture_id);
	public delegate void DelegateEnteredString(string text);
	public delegate void DelegateEnumerateCollections(int collection_id, string icon, string featured, float featured_anchor, string name, string message, string event_category);
	public delegate void DelegateEnumeratePictures(int collection_id, int spicture_id, int internal_id, int pState, int pType, string icon, string game, int isMystery, int isCompleted, int dday, string event_category);
	public delegate void DelegateEnumerateSaves(string game, string icon, int save_id, int picture_id, float completed, int rotation, int size, PictureType picture_type, int isMystery);
	/// <summary>
	/// Gives xgrid, ygrid, group and double positions, while talnozoSaveAdd takes group first and
	/// float positions, so data read here must be reordered and narrowed before it is written back.
	/// </summary>
	public delegate void DelegateEnumerateSaveElements(int xgrid, int ygrid, int group, double xpos, double ypos, int rotation, int flags);
	public delegate void DelegateEnumerateCompleted(int internal_id, int spicture_id);
	/// <summary>
	/// Receives an int rather than an InAppState value; the handler bound to it is
	/// EBRInApp.__DelegateInAppState.
	/// </summary>
	public delegate void DelegateInAppState(int isProcessing);
	public delegate void DelegateApplicationAction();
	public delegate void DelegateApplicationActionBool(bool ison);
	/// <summary>
	/// Takes a raw pointer rather than a string so that the handler does its own conversion with
	/// Marshal.PtrToStringAnsi.
	/// </summary>
	public delegate void DelegateLog(IntPtr message);
	public delegate void DelegateFacebookEnumerateAlbumPictures(string url_icon, string url_picture);
	public delegate void DelegateEnumeratePhotos(string photo_id);
	
	
	private static bool _isStatusBar = false;
	
	public static bool IsStatusBar
	{
		set
		{
			
		}
		get
		{
			return _isStatusBar;
		}
	}

	/// <summary>
	/// Thin wrapper so callers use a managed name while the native export stays
	/// talnozoLocalizedNative.
	/// </summary>
	public static string talnozoLocalized(string key)
	{
		return talnozoLocalizedNative(key);
	}

	/// <summary>
	/// Static field initializers run before any static member of this class is first used, so every
	/// delegate below exists by the time talnozoInitializeApplication reads these fields.
	/// </summary>
	private static readonly DelegateLog s_delegateLog = __DelegateLog;
	private static readonly DelegateLoadedTexture s_delegateLoadedTexture = TALNOZOCore.Processor.__DelegateLoadedTexture;
	private static readonly DelegateApplicationAction s_delegateMemoryWarning = __DelegateMemoryWarning;
	private static readonly DelegateApplicationAction s_delegateAdsRemoved = __DelegateAdsRemoved;
	private static readonly DelegateApplicationActionBool s_delegateSoundsOn = __DelegateSoundsOn;
	private static readonly DelegateInAppState s_delegateInAppState = EBRInApp.__DelegateInAppState;
	private static readonly DelegateApplicationAction s_delegateInAppContinued = EBRInApp.__DelegateInAppContinued;

	/// <summary>
	/// Starts the native library and registers its callbacks; the static fields above keep the
	/// delegates alive while native code holds them.
	/// </summary>
	public static void talnozoInitializeApplication()
	{
		// Callbacks are registered only after this call, so any log or texture event native code
		// raises while it runs has no managed handler to reach.
		talnozoInitialize_1();
		// The five delegates are passed by position, so their order here must match the native
		// parameter order: log, loaded texture, memory warning, ads removed, sounds on.
		talnozoInitialize_2(s_delegateLog, s_delegateLoadedTexture, s_delegateMemoryWarning, s_delegateAdsRemoved, s_delegateSoundsOn);
		talnozoInitializeInApps(s_delegateInAppState, s_delegateInAppContinued);
	}

	/// <summary>
	/// The attribute names the delegate type so that ahead-of-time compilation produces a
	/// native-callable entry for this static method; each callback in this class needs it.
	/// </summary>
	[MonoPInvokeCallback(typeof(DelegateLog))]
	private static void __DelegateLog(IntPtr message)
	{
		// PtrToStringAnsi copies bytes up to the first zero byte into a new managed string, and
		// returns null when the pointer is IntPtr.Zero.
		UnityEngine.Debug.Log(Marshal.PtrToStringAnsi(message));
	}

	[MonoPInvokeCallback(typeof(DelegateApplicationAction))]
	private static void __DelegateMemoryWarning()
	{
		// On a native memory warning, cached pictures are dropped through the shared Processor
		// instance.
		TALNOZOCore.Processor.shared.clearPictures();
	}

	[MonoPInvokeCallback(typeof(DelegateApplicationAction))]
	private static void __DelegateAdsRemoved()
	{
		// Only ever sets the flag to true; nothing in this handler turns it back off.
		AdsManagerOld.adsRemoved = true;
	}

	[MonoPInvokeCallback(typeof(DelegateApplicationActionBool))]
	private static void __DelegateSoundsOn(bool ison)
	{
		// Unlike the ads flag, this value follows whatever native code reports, so it can switch
		// sounds both on and off.
		GSUtils.enableSounds = ison;
	}

	/// <summary>
	/// For a string return, the marshaler copies the native characters into a managed string and
	/// then frees the native buffer, so exports returning strings must hand back memory the runtime
	/// is allowed to free.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern string talnozoVersion();
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern string talnozoDeviceType();

	[DllImport("TALNOZOSystemANDROID")]
	public static extern int talnozoGetStamp();

	/// <summary>
	/// A ref bool is sent in and read back after the call; by default bool crosses as a 4-byte
	/// value, so the native side must use an int-sized type for it.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern int talnozoGetMaxTextureSize(ref bool allowHighResolution);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern string talnozoPictureKey(int picture_id);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern string talnozoPictureIdentity(int picture_id);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoOpenUrl(string url);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoOpenSettingsApp();

	[DllImport("TALNOZOSystemANDROID")]
	public static extern string talnozoGetIdentifier();
	
	/// <summary>
	/// The out ints and the out string are filled only by native code; callers cannot pass values
	/// in through them.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern bool talnozoPictureInfo(int internal_id, out int dday, out int spicture_id, out string category);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoOnPictureSolved(int internal_id);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoSetActiveScreen(string event_name);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoSetActiveScreenTimed(string screen_name, bool is_unity);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoAppEntered();

	[DllImport("TALNOZOSystemANDROID")]
	public static extern string talnozoGetActiveConnection();

	/// <summary>
	/// The content functions return opaque native handles; IntPtr.Zero cannot be told apart from a
	/// real handle without asking native code, so test results with talnozoContentIsNull rather
	/// than comparing to zero.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern IntPtr talnozoContentConfig(string path);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern IntPtr talnozoContentLoadMain();
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern IntPtr talnozoContentLoadCategory(int category_id);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern IntPtr talnozoContentLoadCollection(int collection_id);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern IntPtr talnozoContentLoadDaily(int daily_month);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern IntPtr talnozoContentLoadNextPictures(int spicture_id, string source_type, int source_id);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern float talnozoSystemGetVolume();

	[DllImport("TALNOZOSystemANDROID")]
	public static extern bool talnozoGameConnectionDistance(ref float connectionDistance);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern string talnozoPopUserMessage();

	[DllImport("TALNOZOSystemANDROID")]
	public static extern int talnozoRandom(int upper_bound);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoInitialize_1();
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoInitialize_2([MarshalAs(UnmanagedType.FunctionPtr)]DelegateLog delegateLog,
	                                          [MarshalAs(UnmanagedType.FunctionPtr)]DelegateLoadedTexture delegateLoadedTexture,
 	                                          [MarshalAs(UnmanagedType.FunctionPtr)]DelegateApplicationAction delegateMemoryWarning,
 											  [MarshalAs(UnmanagedType.FunctionPtr)] DelegateApplicationAction delegateAdsRemoved,
                                              [MarshalAs(UnmanagedType.FunctionPtr)] DelegateApplicationActionBool delegateSoundsOn
     );

	/// <summary>
	/// This call is not part of the talnozoInitializeApplication sequence; it takes an event id and
	/// returns a native handle.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern IntPtr talnozoInitialize_3(int eventID);

	/// <summary>
	/// Called last during initialization, with delegates that are handled in EBRInApp rather than
	/// in this class.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoInitializeInApps([MarshalAs(UnmanagedType.FunctionPtr)] DelegateInAppState delegateInAppState,
												  [MarshalAs(UnmanagedType.FunctionPtr)] DelegateApplicationAction delegateInAppContinued
    );
    
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoDeinitialize();
    
	[DllImport("TALNOZOSystemANDROID")]
	public static extern IntPtr ptr_talnozoUnloadTexture();

	[DllImport("TALNOZOSystemANDROID")]
	
	public static extern void talnozoUrlTexture(IntPtr obj, string url, float priority, string event_name);
    
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoFileTexture(IntPtr obj, string file, float priority);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoFacebookPhotoTexture(IntPtr obj, string photo, bool isUrl, float priority);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoPhotoTexture(IntPtr obj, string photo_id, bool isGame, float priority);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoCancelTexture(IntPtr obj);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoUpdate();
    
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoShareFacebook(PictureType pictureType, int pack_id);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoShareSaveToLibrary(float x, float y, float w, float h);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern int talnozoCropPicture(int picture_id,
		int x0, int y0, int w, int h,
		int nangle);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern int talnozoGetDailyCompleted(int dmonth);

	/// <summary>
	/// The delegate passed here is not held by any static field of this class, so the caller must
	/// keep its own reference for as long as native code may call it; otherwise the garbage
	/// collector can reclaim it.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoSetDelegateShouldReward([MarshalAs(UnmanagedType.FunctionPtr)]DelegateApplicationAction delegateShouldReward);

	/// <summary>
	/// Both ref parameters are sent in and read back, so callers keep the previous handle and stamp
	/// in their own variables and see whatever native code writes into them.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern bool talnozoContentState(IntPtr loadObject, ref IntPtr content, ref int successStamp);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoContentClearCache(IntPtr loadObject);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern IntPtr talnozoContentLoad(string content, bool cached, string validationShemeName);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern bool talnozoContentIsNull(IntPtr content);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern bool talnozoContentIsObject(IntPtr content);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern bool talnozoContentIsArray(IntPtr content);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern bool talnozoContentIsString(IntPtr content);

	/// <summary>
	/// Lookups by name or by index return new handles; check each one with talnozoContentIsNull
	/// before reading from it.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern IntPtr talnozoContentChildName(IntPtr content, string name);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern IntPtr talnozoContentChildIndex(IntPtr content, int index);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern int talnozoContentCount(IntPtr content);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern string talnozoContentString(IntPtr content);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern int talnozoContentInt(IntPtr content);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern double talnozoContentDouble(IntPtr content);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern string talnozoContentCreate(IntPtr content);

	/// <summary>
	/// Begin takes a string and returns a writable handle; the Set*, ChildAdd and Copy externs
	/// write through that handle, and End takes it back.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern IntPtr talnozoContentBegin(string sj);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoContentCopy(IntPtr contentTo, IntPtr contentFrom);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoContentEnd(IntPtr content);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoContentSetString(IntPtr content, string value);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoContentSetInt(IntPtr content, int value);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoContentSetDouble(IntPtr content, double value);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern IntPtr talnozoContentChildAdd(IntPtr content);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoCollectionDownload(int collection_id);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoCollectionDelete(int collection_id);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoSPictureDownload(int spicture_id, string content);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoSPictureActivate(int spicture_id);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoPictureDelete(int internal_id);
	
	/// <summary>
	/// The marshaler keeps a delegate alive only for the length of this call, so the callbacks
	/// given to these enumerate externs are not protected once the call returns.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoEnumerateCollections([MarshalAs(UnmanagedType.FunctionPtr)] DelegateEnumerateCollections delegateEnumerateCollections);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoEnumeratePictures([MarshalAs(UnmanagedType.FunctionPtr)] DelegateEnumeratePictures delegateEnumeratePictures);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoEnumerateSaves([MarshalAs(UnmanagedType.FunctionPtr)] DelegateEnumerateSaves delegateEnumerateSaves, bool only_first);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoEnumerateCompleted([MarshalAs(UnmanagedType.FunctionPtr)]DelegateEnumerateCompleted delegateEnumerateCompleted);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern int talnozoSaveCreate(int picture_id, int rotation, int size, int hints_count);
	
	/// <summary>
	/// Pieces are delivered one call at a time through the delegate, while the game time and the
	/// two counters come back through the ref parameters as single values.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoSaveLoad(int save_id, [MarshalAs(UnmanagedType.FunctionPtr)] DelegateEnumerateSaveElements delegateEnumerateSaveElements, ref float game_time, ref int counter_preview, ref int counter_border);
	
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern string talnozoSaveDelete(int save_id, bool preshare);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern int talnozoSavePicture(int save_id, ref int hints_count, ref int hints_used);
	
	/// <summary>
	/// talnozoSaveBegin opens a batch, talnozoSaveAdd appends one piece per call, and a commit
	/// writes the batch to save_id; calling Add outside that order feeds whatever batch native code
	/// currently holds.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoSaveBegin();
	
	/// <summary>
	/// The argument order is group, xgrid, ygrid with float positions, which differs from
	/// DelegateEnumerateSaveElements.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoSaveAdd(int group, int xgrid, int ygrid, float xpos, float ypos, int rotation, int flags);
	
	/// <summary>
	/// Takes the same time and counter values that talnozoSaveLoad returns through its ref
	/// parameters, so a load followed by a commit carries them through unchanged.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern bool talnozoSaveCommit(int save_id, float time, int counter_preview, int counter_border);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern bool talnozoSaveCommitActive(int save_id, float game_time, int counter_preview, int counter_border);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoSaveCompleted(int save_id, float game_time, int counter_preview, int counter_border);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoSaveSetHintsCount(int save_id, int hints_count, int hints_used);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoPictureUnTemporary(int picture_id);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoPictureRemoveAllTemporary();

	[DllImport("TALNOZOSystemANDROID")]
	public static extern int talnozoSyspackAddPicture(string page, PictureType picture_type);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern void TalnozoIapSuccess(string productId, bool isRestore);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern bool IsIapPurchased(string iapId);

	/// <summary>
	/// CharSet.None behaves like CharSet.Ansi, which is also the default for the other imports, so
	/// strings in these settings calls marshal the same way as everywhere else.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID", CharSet = CharSet.None)]
	public static extern bool talnozoSettingsGetBool(string name, bool defaultValue);

	[DllImport("TALNOZOSystemANDROID", CharSet = CharSet.None)]
	public static extern void talnozoSettingsSetBool(string name, bool value);

	/// <summary>
	/// Integer settings are unsigned, so a negative int must be cast explicitly, and values above
	/// int.MaxValue round-trip intact.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID", CharSet = CharSet.None)]
	public static extern uint talnozoSettingsGetInt(string name, uint defaultValue);

	[DllImport("TALNOZOSystemANDROID", CharSet = CharSet.None)]
	public static extern void talnozoSettingsSetInt(string name, uint value);
	
	[DllImport("TALNOZOSystemANDROID", CharSet = CharSet.None)]
	public static extern string talnozoSettingsGetString(string name, string defaultValue);

	[DllImport("TALNOZOSystemANDROID", CharSet = CharSet.None)]
	public static extern void talnozoSettingsSetString(string name, string value);

	/// <summary>
	/// The enum return crosses the boundary as its underlying int; user_name is filled by native
	/// code, and reset_error is passed in alongside it.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern FacebookLoginState talnozoFacebookLoginState(out string user_name, bool reset_error);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoFacebookLogin(bool ui);
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoFacebookLogout();

	/// <summary>
	/// nextPage is read back after the call, so it reports a value from native code in addition to
	/// the int result.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern int talnozoFacebookLoadPictures(int page, ref bool nextPage, [MarshalAs(UnmanagedType.FunctionPtr)] DelegateFacebookEnumerateAlbumPictures delegateFacebookEnumerateAlbumPictures);

	[DllImport("TALNOZOSystemANDROID", CharSet = CharSet.None)]
	public static extern void talnozoLinkSet(string name, int paramid);

	[DllImport("TALNOZOSystemANDROID", CharSet = CharSet.None)]
	public static extern int talnozoLinkGet(string name, bool reset);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoPhotosInitialize();

	[DllImport("TALNOZOSystemANDROID")]
	public static extern enPhotosState talnozoPhotosEnumerate([MarshalAs(UnmanagedType.FunctionPtr)] DelegateEnumeratePhotos delegateEnumeratePhotos);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoCameraInitialize();

	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoCameraTake();
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern enPhotosState talnozoCameraState();

	/// <summary>
	/// Returns a string and also writes picture_id through the ref parameter, so one call yields
	/// two results.
	/// </summary>
	[DllImport("TALNOZOSystemANDROID")]
	public static extern string talnozoCameraPictureId(ref int picture_id);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern int talnozoAndroidScreenHeight();
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoStatusBar(bool enable);
	
	
	[DllImport("TALNOZOSystemANDROID")] 
	public static extern void iosSetDefaultColorStatusBar();

	[DllImport("TALNOZOSystemANDROID")]
	public static extern void iosSetLightColorStatusBar();
	
	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoShowMore(float x, float y, float w, float h);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern string talnozoLocalizedNative(string key);

	[DllImport("TALNOZOSystemANDROID", CharSet= CharSet.None)]
	public static extern string talnozoLocalizedDate(int dday, bool only_month);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoAlert1(string message, string ok);

	[DllImport("TALNOZOSystemANDROID")]
	public static extern void talnozoAdsSetIsSomeInDeck(bool isSome);
}
