/*
 * Settings popup controller. It mirrors the stored sound flag into a toggle and writes toggle
 * changes back to PlayerPrefs, the GSUtils flag and the plugin settings. It also starts store
 * restore and remove-ads calls. Closing plays the hide animation and resumes the main scene
 * processor. It logs a sound on/off event only if the stored flag differs from the value captured
 * at Start or at the last close.
 */
using System.Collections.Generic;
using CalroRex.EasyStore;
using GameScreen;
using UnityEngine;
using UnityEngine.UI;

public class AndroidSettingsPopup : UIPopupBase
{
	[SerializeField] Button _restoreButton;
	[SerializeField] Button _removeAdsButton;
	[SerializeField] Button _backButton;
	[SerializeField] Toggle _soundToggle;

	bool _isSound;

	// Use this for initialization
	void Start()
	{
		_restoreButton.onClick.AddListener(OnRestorePurchaseClicked);
		_removeAdsButton.onClick.AddListener(OnRemoveAdsClicked);
		_backButton.onClick.AddListener(OnBackClicked);
		_soundToggle.onValueChanged.AddListener(OnSoundChanged);

		
		// A missing key reads as 0, so sound starts off until the toggle is turned on.
		_isSound = PlayerPrefs.GetInt("sound") == 1;
		_soundToggle.isOn = _isSound;
	}

	void OnSoundChanged(bool value)
	{
		PlayerPrefs.SetInt("sound", value ? 1 : 0);
		GSUtils.enableSounds = value;
		TALNOZOPlugin.talnozoSettingsSetBool("enable_sounds", GSUtils.enableSounds);
		if (PlayerPrefs.GetInt("sound") == 1)
		{
		    GSUtils.PlaySound("switch");
		}
	}

	void OnBackClicked()
	{
		OnBackButtonPressed();
	}

	void OnRestorePurchaseClicked()
	{
		PuzzlesStore.Instance.LoadProducts();
		TALNOZOEvent.create("more_settings_restore").log();
		if (PlayerPrefs.GetInt("sound") == 1)
		{
			GSUtils.PlaySound("tap");
		}
	}

	void OnRemoveAdsClicked()
	{
		PuzzlesStore.Instance.BuyProduct("puzzle_remove_ads_1");
		// Subscribed after the purchase request. The handler sets the ads-removed flag only when
		// the completed list contains this product id.
		PuzzlesStore.Instance.PurchaseComplete += InstanceOnPurchaseComplete;
		
		TALNOZOEvent.create("more_settings_removeAd").log();
		if (PlayerPrefs.GetInt("sound") == 1)
		{
			GSUtils.PlaySound("tap");
		}
	}

	void InstanceOnPurchaseComplete(List<ProductInfo> iaps)
	{
		foreach (var iap  in iaps)
		{
			if (iap.ProductId == "puzzle_remove_ads_1")
			{
				AdsManagerOld.adsRemoved = true;
			}
		} 
	}

	public override void OnBackButtonPressed()
	{
		GetComponent<Animator>().Play("hide_popup");
		
		GSPauseObject.resume(FindObjectOfType<MainScene.Processor>().transform);
		
		// Comparing against _isSound rather than each toggle change means several flips that end
		// at the start value log nothing.
		var newSoundState = PlayerPrefs.GetInt("sound") == 1;
		if (_isSound != newSoundState)
		{
			_isSound = newSoundState;
			TALNOZOEvent.create(_isSound ? "more_settings_soundsOn" : "more_settings_soundsOff").log();
		}

		if (PlayerPrefs.GetInt("sound") == 1)
		{
			GSUtils.PlaySound("tap");
		}
		
	}

	void OnPopupHide()
	{

	}
}
