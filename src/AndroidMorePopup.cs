/*
 * Runs a "more" menu popup. Start offsets the panel, wires the buttons and refreshes the localized
 * labels. Most buttons log an analytics event and play a tap sound. Settings closes this popup,
 * pauses the main scene processor, shows the settings popup and rebuilds its layout over two
 * frames. Closing hides the holder, resumes the processor and fades the popup out.
 */
using System.Collections;
using System.Collections.Generic;
using GameScreen;
using Tools;
using UnityEngine;
using UnityEngine.UI;

public class AndroidMorePopup : UIPopupBase
{
	[SerializeField] Button _settingsButton;
	[SerializeField] Button _helpButton;
	[SerializeField] Button _termsButton;
	[SerializeField] Button _policyButton;
	[SerializeField] Button _backButton;
	[SerializeField] Button newMessagesButton;
	[SerializeField] Transform newMessagesTransform;
	[SerializeField] Text newMessagesText;
	[SerializeField] Animator _settingsPopup;
	[SerializeField] Transform _settingsPopupTransform;
	[SerializeField] List<Text> _texts;
	[SerializeField] GameObject _holder;
	[SerializeField] RectTransform _pivot;

	// Use this for initialization
	void Start()
	{
		// Non-iPhone devices use a fixed offset. The zero status-bar check then adds 70 to
		// whatever y is in place, so -113 becomes -43.
		if (!GameUtils.isIphone)
		{
			_pivot.anchoredPosition = new Vector2(0, -113);
		}

		if (ApplicationChrome.GetStatusBarHeight() == 0)
		{
			_pivot.anchoredPosition = new Vector2(0, _pivot.anchoredPosition.y + 70);
		}
		_settingsButton.onClick.AddListener(OnSettingsClicked);
		_helpButton.onClick.AddListener(OnHelpClicked);
		_termsButton.onClick.AddListener(OnTermsClicked);
		_policyButton.onClick.AddListener(OnPolicyClicked);
		_backButton.onClick.AddListener(OnCloseClick);
		newMessagesButton.onClick.AddListener(OnNewMessagesClick);
		_holder.SetActive(false);
		
		foreach (var textLocalize in _texts)
		{
			textLocalize.GetComponent<UguiTextLocalize>().UpdateLang();
		}
		
	}

	void OnSettingsClicked()
	{
		TALNOZOEvent.create("more_settings").log();
		// Closing resumes the processor, so the pause must come after it for the scene to stay
		// paused while settings is open.
		OnCloseClick();
		GSPauseObject.pause(FindObjectOfType<MainScene.Processor>().transform);
		_settingsPopup.Play("show_popup");
		StartCoroutine(CoLayoutSettingsPopup());
		GSUtils.PlaySound("tap");
	}

	IEnumerator CoLayoutSettingsPopup()
	{	yield return null;
		var group = _settingsPopupTransform.GetComponent<VerticalLayoutGroup>();
		
		LayoutRebuilder.MarkLayoutForRebuild(_settingsPopup.GetComponent<RectTransform>());
		LayoutRebuilder.ForceRebuildLayoutImmediate(_settingsPopup.GetComponent<RectTransform>());
		yield return null;
        group.enabled = true;
	}

	void OnHelpClicked()
	{
		TALNOZOEvent.create("more_help").log();
		GSUtils.PlaySound("tap");

		using (AndroidJavaClass ajcHelper = new AndroidJavaClass("com.calrorex.puzzles.Helper"))
		{
			ajcHelper.CallStatic("CallZendesk");
		}
	}

	void OnTermsClicked()
	{
		TALNOZOEvent.create("more_terms").log();
		Application.OpenURL("https://www.puzzlestudio.example/terms.html");
		GSUtils.PlaySound("tap");
	}

	void OnPolicyClicked()
	{
		TALNOZOEvent.create("more_policy").log();
		Application.OpenURL("https://www.puzzlestudio.example/policy.html");
		GSUtils.PlaySound("tap");
	}

	void OnNewMessagesClick()
	{
		ZendeskHelper.Instance.OpenUserTickets();
		OnCloseClick();
		GSUtils.PlaySound("tap");
	}

	public void SetUpNewMessages()
	{
		var messages = ZendeskHelper.Instance.GetUnreadUserTickets();
		// The badge is hidden at zero unread, and the count text is written only when the count is
		// positive.
		newMessagesTransform.gameObject.SetActive(messages > 0);
		if (messages > 0)
		{
			newMessagesText.text = messages.ToString();
		}
	}


	void OnCloseClick()
	{
		OnBackButtonPressed();
	}

	public override void OnBackButtonPressed()
	{
		_holder.SetActive(false);
		GSPauseObject.resume(FindObjectOfType<MainScene.Processor>().transform);
		GetComponent<Animator>().Play("fade_out_popup");
	}
}
