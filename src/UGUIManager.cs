using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UGUIManager : MonoBehaviour
{
	#region catches views & popups
	[SerializeField]
	private List<GameObject> _landscapePopupsIPad;

	[SerializeField]
	private List<GameObject> _landscapePopupsIPadABE;

	[SerializeField]
	private List<GameObject> _landscapePopupsIPadABL;

	[SerializeField]
	private List<GameObject> _portraitPopupsIPad;

	[SerializeField]
	private List<GameObject> _landscapePopupsArIPad;

	[SerializeField]
	private List<GameObject> _landscapePopupsArIPadABE;

	[SerializeField]
	private List<GameObject> _landscapePopupsArIPadABL;

	[SerializeField]
	private List<GameObject> _portraitPopupsArIPad;

	[SerializeField]
	private List<GameObject> _iphonePopups;

	[SerializeField]
	private List<GameObject> _androidPhonePopups;

	[SerializeField]
	private List<GameObject> _androidPadPopups;

	[SerializeField]
	[Tooltip("Can use only PopupKey class fields")]
	private List<string> _popupNames;
	#endregion

	private Vector2 _defaultPosition;
	private bool _isPopupSwitching;
	private bool _isCurrentLayoutPortrait;
	private string _abGroup;
	private bool _isIphone;
	private bool _androidPadPopupActive;

	private void Start()
	{
		_isIphone = GameUtils.isIphone;
		bool isRightToLeft = GSUtils.rightToLeft;
		if (isRightToLeft)
		{
			for (int i = 0; i < _landscapePopupsIPad.Count; i++)
			{
				_landscapePopupsIPad[i] = _landscapePopupsArIPad[i];
				_landscapePopupsIPadABE[i] = _landscapePopupsArIPadABE[i];
				_landscapePopupsIPadABL[i] = _landscapePopupsArIPadABL[i];
				_portraitPopupsIPad[i] = _portraitPopupsArIPad[i];
			}
		}

		_abGroup = AdsManagerOld.shared.getABGroup("sub_ban_testing");

		if (AdsManagerOld.adsRemoved)
		{
			foreach (var item in _landscapePopupsIPad)
			{
				if(isRightToLeft)
					item.GetComponent<RectTransform>().anchoredPosition = new Vector2(item.GetComponent<RectTransform>().anchoredPosition.x, 35);
				else
					item.GetComponent<RectTransform>().anchoredPosition = new Vector2(item.GetComponent<RectTransform>().anchoredPosition.x, 31.76f);
			}
		}

		if (_abGroup == "ban_down_right")
		{
			for (int i = 0; i < _landscapePopupsIPad.Count; i++)
			{
				_landscapePopupsIPad[i] = _landscapePopupsIPadABE[i];
			}
		}

		if (_abGroup == "ban_square")
		{
			for (int i = 0; i < _landscapePopupsIPad.Count; i++)
			{
				_landscapePopupsIPad[i] = _landscapePopupsIPadABL[i];
			}
		}

#if UNITY_ANDROID
		_iphonePopups = _androidPhonePopups;
		_landscapePopupsIPad = _androidPadPopups;
		_portraitPopupsIPad = _androidPadPopups;
#endif
		_isCurrentLayoutPortrait = IsOrientationPortrait();
	}

	private void Update()
	{
		bool isPortrait = IsOrientationPortrait();

		if (_isCurrentLayoutPortrait != isPortrait)
		{
			_isCurrentLayoutPortrait = isPortrait;

			OnOrientationChanged(isPortrait);
		}
	}

	private void OnOrientationChanged(bool isPortraitOrientation)
	{
		if (isPortraitOrientation)
		{
			SwitchCollections(_landscapePopupsIPad, _portraitPopupsIPad);
		}
		else
		{
			SwitchCollections(_portraitPopupsIPad, _landscapePopupsIPad);
		}
	}

	private void SwitchCollections(List<GameObject> fromPopups, List<GameObject> toPopups)
	{
		for (int i = 0; i < fromPopups.Count; i++)
		{
			GameObject popup = fromPopups[i];

			if (popup.activeSelf)
			{
				popup.SetActive(false);
				popup.GetComponent<CanvasGroup>().alpha = 0;

				toPopups[i].SetActive(true);
				toPopups[i].GetComponent<CanvasGroup>().alpha = 1;
			}
		}
	}

	public void SwitchAndroidPadBackground(bool show)
	{
		_androidPadPopups[0].transform.parent.GetComponent<Animator>().Play(show ? "fade_in_out_popup": "fade_out_popup");
	}

	public bool IsAndroidBackPopupOpen() 
	{
		return _androidPadPopups[0].gameObject.activeSelf;
	}
	#region basic methods

	private bool IsOrientationPortrait()
	{
		return Screen.width < Screen.height;
	}

	public void ShowUguiPopup(string popupToShowName)
	{
		StartCoroutine(CoSwitchPopup(popupToShowName, shouldShow: true));
	}

	public bool IsPopupActive(string popupName)															
	{
		if (!_isIphone)
			return _portraitPopupsIPad[_popupNames.IndexOf(popupName)].activeSelf || _landscapePopupsIPad[_popupNames.IndexOf(popupName)].activeSelf;
		else
			return _iphonePopups[_popupNames.IndexOf(popupName)].activeSelf;
	}

	public bool IsAnyPopupActive()
	{
		if (!_isIphone)
		{
			foreach (var popup in _portraitPopupsIPad)
			{
				if(popup.gameObject.activeSelf)
				{
					return true;
				}
			}
			foreach (var popup in _landscapePopupsIPad)
			{
				if(popup.gameObject.activeSelf)
				{
					return true;
				}
			}
		}
		else
		{
			foreach (var popup in _iphonePopups)
			{
				if(popup.gameObject.activeSelf)
				{
					return true;
				}
			}
		}
		return false;
	}

	public void HideUguiPopup(string popupToShowName)
	{
		StartCoroutine(CoSwitchPopup(popupToShowName, shouldShow: false));
	}

	private IEnumerator CoSwitchPopup(string popupToSelectName, bool shouldShow)
	{
		GameObject selectedPopup;
		if (_isIphone)
		{
			selectedPopup = _iphonePopups[_popupNames.IndexOf(popupToSelectName)];
		}
		else
		{
			selectedPopup = _isCurrentLayoutPortrait ? _portraitPopupsIPad[_popupNames.IndexOf(popupToSelectName)] : _landscapePopupsIPad[_popupNames.IndexOf(popupToSelectName)];
		}
		
		while (_isPopupSwitching)
		{
			yield return null;
		}
		_isPopupSwitching = true;

		if (shouldShow)
			AdsManagerOld.updateBannerVisible(false);
		bool isAndroid = false;
#if UNITY_ANDROID
		isAndroid = true;
#endif
		
		if (_isIphone)
		{
			yield return StartCoroutine(CoMoveDelta(shouldShow, selectedPopup));
		}
		else if (isAndroid)
		{
			yield return StartCoroutine(CoMoveDelta(shouldShow, selectedPopup));
		}
		else
		{
			yield return StartCoroutine(CoSwitchAlpha(shouldShow, selectedPopup));
		}
		if (!shouldShow)
			AdsManagerOld.updateBannerVisible();

		_isPopupSwitching = false;
		yield return null;
	}

	private IEnumerator CoSwitchAlpha(bool shouldShow, GameObject selectedPopup)
	{
		int sign = shouldShow ? 1 : -1;
		var canvasGroup = selectedPopup.GetComponent<CanvasGroup>();

		if (shouldShow)
		{
			selectedPopup.gameObject.SetActive(true);
		}

		var speed = 2f;

		if (canvasGroup != null)
		{
			if (sign > 0)
			{
				while (canvasGroup.alpha < 1)
				{
					canvasGroup.alpha += Time.deltaTime * sign * speed;
					yield return null;
				}
			}
			else
			{
				while (canvasGroup.alpha > 0)
				{
					canvasGroup.alpha += Time.deltaTime * sign * speed;
					yield return null;
				}
			}
		}

		canvasGroup.alpha = shouldShow ? 1 : 0;

		if (!shouldShow)
		{
			selectedPopup.gameObject.SetActive(false);
		}
	}

	private IEnumerator CoMoveDelta(bool shouldShow, GameObject selectedPopup)
	{
		var time = 1f;
		string showAnimationName = "show_popup";
		string hideAnimationName = "hide_popup";
		
		if (!GameUtils.isIphone)
		{
			showAnimationName = "fade_in_out_popup";
			hideAnimationName = "fade_out_popup";
		}
		var clip = shouldShow ? showAnimationName : hideAnimationName;
		var animator = selectedPopup.transform.parent.GetComponent<Animator>();

		animator.Play(clip);
		yield return new WaitForSeconds(time);

		if (!shouldShow)
		{
			selectedPopup.gameObject.SetActive(false);
		}
	}
	#endregion
}
