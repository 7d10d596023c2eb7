/*
 * Shows one of two GDPR notice screens, choosing the message key, the visibility of the more
 * button and the layout's bottom padding by the screen number passed to Show. Arabic text is
 * re-wrapped line by line to the message box width and cached in a static dictionary shared by
 * every instance; OnDestroy resets that cache and the static text reference. The button handlers
 * read the screen number stored by Show. Both buttons close the popup, which raises PopupClosed,
 * and then report a GdprEvents call for that screen.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Gdpr
{
	public class GdprAdditionalPopup : MonoBehaviour
	{
		[SerializeField] private Text _messageText;
		[SerializeField] private Button _moreButton;
		[SerializeField] private Button _closeButton;
		[SerializeField] private LayoutGroup _layout;

		private const string _POPUP_1_MESSAGE = "gdpr_see_the_options_page1";
		private const string _POPUP_2_MESSAGE = "gdpr_see_the_options_page2";
		private const string _POPUP_2_LINK = "https://publisher.example/privacy#targeted_ad";

		public Action PopupClosed;

		private int _screen;
		private int _layoutPaddingBottom;
		private bool _isInited;

		private static Text _text;
		private static Dictionary<string, string> _translations = new Dictionary<string, string>();

		private void Start()
		{
			_closeButton.onClick.AddListener(OnCloseButton);
			_moreButton.onClick.AddListener(OnMoreButton);
		}

		private void OnDestroy()
		{
			_text = null;
			_translations = new Dictionary<string, string>();
		}

		private void Init()
		{
			if (_isInited) return;

			_isInited = true;
			// Captures the designer's bottom padding once, so each Show sets padding from this
			// base instead of adding the button height again on every call.
			_layoutPaddingBottom = _layout.padding.bottom;
		}

		public void Show(int screen)
		{
			Init();

			_screen = screen;
			gameObject.SetActive(true);

			// Only the first text component shown is kept, and its width drives Arabic wrapping
			// until OnDestroy clears it.
			if (_text == null)
			{
				_text = _messageText;
			}

			switch (screen)
			{
				case 1:
					_moreButton.gameObject.SetActive(false);
					_messageText.text = GetTextArabianFixed(_POPUP_1_MESSAGE);
					GdprEvents.GdprTermsPopup();
					_layout.padding.bottom = _layoutPaddingBottom;
					break;

				case 2:
					_moreButton.gameObject.SetActive(true);
					_messageText.text = GetTextArabianFixed(_POPUP_2_MESSAGE);
					// The layout is rebuilt first so the more button's rect height is current. For
					// example, a base padding of 20 and a button height of 60 give a padding of
					// 80.
					LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)_layout.transform);
					var rect = (RectTransform)_moreButton.transform;
					_layout.padding.bottom = _layoutPaddingBottom + (int)rect.rect.height;
					GdprEvents.GdprPersonalizePopup();
					break;

				default:
					// The object is already active when this throws for any number other than 1 or
					// 2.
					throw new ArgumentException("Wrong gdpr popup number");
			}
		}

		/// <summary>
		/// Arabic results are cached per key and used only while the language is Arabic; wrap width
		/// comes from the first text component that was shown.
		/// </summary>
		private string GetTextArabianFixed(string key)
		{
			// The cache is read only in Arabic, so other languages always fetch fresh text.
			if (GameUtils.app_localization == "ar" && _translations.ContainsKey(key))
			{
				return _translations[key];
			}

			string text = L.textArabianFixed(key);

			if (GameUtils.app_localization != "ar")
			{
				return text;
			}

			string[] lines = text.Split('\n');

			var builder = new StringBuilder();

			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i];

				// Width is scaled by the absolute x lossy scale: a 400-wide rect at scale 0.5
				// gives 200.
				float maxWidth = _text.rectTransform.rect.width * Mathf.Abs(_text.rectTransform.lossyScale.x);
				line = GdprHelper.SplitArabianToLines(line, _text, maxWidth);

				// The last line is appended without a newline, so the result has no trailing line
				// break.
				if (i == lines.Length - 1)
				{
					builder.Append(line);
				}
				else
				{
					builder.AppendLine(line);
				}
			}

			text = builder.ToString();

			_translations.Add(key, text);
			return text;
		}

		public void Close()
		{
			gameObject.SetActive(false);
			PopupClosed?.Invoke();
		}

		private void OnCloseButton()
		{
			Close();

			// Any screen other than 1 is reported as the personalize popup closing.
			if (_screen == 1)
			{
				GdprEvents.GdprTermsClosed();
			}
			else
			{
				GdprEvents.GdprPersonalizePopupClosed("close");
			}
		}

		private void OnMoreButton()
		{
			Application.OpenURL(_POPUP_2_LINK);

			Close();
			GdprEvents.GdprPersonalizePopupClosed("lean_more");
		}
	}
}
