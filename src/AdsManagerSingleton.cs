/*
 * Sets up GDPR and then ads when Awake runs, and keeps this object across scene loads. The static
 * adsManager is assigned only here, so other ad code needs this Awake to have run first.
 */
using CalroRex.Ads;
using CalroRex.Gdpr;
using Gdpr;
using UnityEngine;
using Random = UnityEngine.Random;

public class AdsManagerSingleton : MonoBehaviour
{
	

	private static AdsManager _adsManager;
	[SerializeField] private GdprController _gdprController;

	public static AdsManager adsManager 
	{
		get { return _adsManager; }
		private set { _adsManager = value; }
	}
	
	
	private void Awake()
	{
		InitGDPR();
		InitAds();
		DontDestroyOnLoad(this);
	}

	private void OnStateReceived(GdprController.GdprState state)
	{
	}

	private void InitGDPR()
	{
		var isDebug = true;

		// Runs in debug mode, and AcceptGdpr below grants consent right after Init.
		_gdprController.Init(OnStateReceived, OnNewSession, isDebug);

		_gdprController.AcceptGdpr();
	}

	private void InitAds()
	{
		IEasyAdsProvider adsProvider;

		adsProvider = gameObject.AddComponent<EasyAdsProviderAndroid>();
		
		adsManager = new AdsManager(adsProvider);
		
		// Subscribes before InitModule, so an initialization that finishes at once still raises
		// the callback.
		adsManager.Initialized += AdsManagerOnInitialized;
		Debug.Log($"[Ads] ADS BEFORE INIT");
		adsManager.InitModule();
	}

	private void AdsManagerOnInitialized()
	{
		Debug.Log($"[Ads] ADS INITED");
	}

	private void OnNewSession()
	{
		GdprEvents.GdprOnNewSession();
	}
}
