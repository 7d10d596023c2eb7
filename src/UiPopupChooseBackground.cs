/*
 * Background picker popup. Each layout button is tied to its list index. Pressing it makes the
 * processor apply that background, marks the button as selected and saves the index in PlayerPrefs
 * under "background_number". Awake localizes the labels and done buttons for Arabic and Thai,
 * wires the button listeners and shows the saved choice. After that, OnEnable shows the saved
 * choice again each time the popup is enabled.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using ArabicSupport;

public class UiPopupChooseBackground : UIPopupBase
{
    [SerializeField] private GameScreen.Processor _processor;
    [SerializeField] private Text _label;
	[SerializeField] private Text _labelBack;
	[SerializeField] private Text _labelBackAr;
	[SerializeField] private Transform _buttonsLayout;
	[SerializeField] private Transform _pointer;
    [SerializeField] private GameObject _doneButton;
    [SerializeField] private GameObject _doneButtonAr;
    [SerializeField] private GameObject _doneButtonTh;

    private bool _popupInited = false;

    [SerializeField] private List<Button> _layoutButtons = new List<Button>();

    void Awake()
    {
        string doneStr = "daily_currentDay_done";

        if (GameUtils.app_localization == "ar")
        {
            if (_doneButton != null)
            {
                _doneButton.SetActive(false);
            }

            if (_doneButtonAr != null)
            {
                _doneButtonAr.SetActive(true);
            }

            // Arabic text passes through ArabicFixer before display; other languages use the
            // lookup result as is.
            _label.text = ArabicSupport.ArabicFixer.Fix(L.text("theme_description"), false, false);
            if (_labelBackAr != null)
            {
                _labelBackAr.text = ArabicFixer.Fix(L.text(doneStr), false, false);
            }
        }
        else
        {
            _label.text = L.text("theme_description");
        }

		if (_labelBack != null)
		{
			_labelBack.text = L.text(doneStr).ToUpper(CultureInfo.CurrentCulture);
			// If the lookup returns its own key, shown here in upper case, the label falls back to
			// "DONE".
			if (_labelBack.text == doneStr.ToUpper(CultureInfo.CurrentCulture))
			{
				_labelBack.text = "DONE";
			}
		}

        if (_processor == null) _processor = FindObjectOfType<GameScreen.Processor>();

        for (int i = 0; i < _layoutButtons.Count; i++)
        {
            var button = _layoutButtons[i];
            // Each lambda needs its own copy of the index. Capturing i directly would give every
            // listener the same value.
            var index = i;
            button.onClick.AddListener(() => OnButtonPressed(index));
            button.onClick.AddListener(() => PlaySound());
        }

        if (GameUtils.app_localization == "th")
        {
            _doneButtonTh.SetActive(true);
            _doneButton.SetActive(false);
        }
        
        // PlayerPrefs.GetInt returns 0 when the key is missing, so the first button is selected
        // until the player picks one.
        SetSelectedButton(PlayerPrefs.GetInt("background_number"));

        _popupInited = true;
    }

	private void PlaySound()
	{
		GSUtils.PlaySound("tap");
	}

    void OnEnable()
    {
        if (_popupInited)
            SetSelectedButton(PlayerPrefs.GetInt("background_number")); 
    }
    
    public void OnButtonPressed(int number)
    {
        // Applies the background, then updates the marker, then saves the index so it is restored
        // on the next Awake or OnEnable.
        _processor.SetBackground(number, true);
        SetSelectedButton(number);
        PlayerPrefs.SetInt("background_number", number);
    }

    public void OnCloseButtonPressed()
    {
		GSUtils.PlaySound("tap");
        _processor.CloseBackgroundPopupWithAnalytics(false);
    }

    public void SetSelectedButton(int number)
    {
        foreach (var button in _layoutButtons)
        {
            // Child 0 of each button is its selection marker. All markers are hidden first so only
            // one stays visible.
            button.transform.GetChild(0).gameObject.SetActive(false);
        }
        // number must be a valid index into _layoutButtons, or this throws
        // ArgumentOutOfRangeException.
        _layoutButtons[number].transform.GetChild(0).gameObject.SetActive(true);
    }

    public override void OnBackButtonPressed()
    {
        OnCloseButtonPressed();
    }
}
