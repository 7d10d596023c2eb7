/*
 * Subscription screen with two layouts on one set of widgets: a start layout offering only the
 * monthly product, and an inner layout offering month and year, where the year button shows a
 * per-month price derived from the yearly one. Init must run once before anything else; it stores
 * the three callbacks, hides the screen, shifts the layout for long phones, sizes each benefit row
 * to its wrapped text and wires the buttons. The Show methods then toggle widgets, set localized
 * prices and fill the scrolling description one frame later. Visibility comes from the
 * CanvasGroup, not from activating the GameObject.
 */
using System;
using System.Collections;
using CalroRex.EasyStore;
using CalroRex.EasyStore.EasyStoreMock;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class SubsScreen : MonoBehaviour
{
    /// <summary>
    /// Benefit rows read keys made by appending the child index, so row 0 uses
    /// subs_premium_benefit_0 and row 1 uses subs_premium_benefit_1; the list's child count decides
    /// how many keys are read.
    /// </summary>
    private const string _BENEFIT_KEY = "subs_premium_benefit_";
    private const string _SUBS_INNER_TITLE = "subs_inner_title";
    private const string _SUBS_START_TITLE = "subs_start_title";
    private const string _SUBS_START_PRICE = "subs_start_price";
    private const string _SUSBS_YEAR_BTN_PRICE = "susbs_year_btn_price";
    private const string _SUBS_MONTH_BTN_PRICE = "subs_month_btn_price";
    private const string _SUBS_FULL_PRICE = "subs_full_price";
    private const string _SUBS_FULL_PRICE_DESCRIPTION = "subs_full_price_description";

    [SerializeField] private RectTransform _background;
    [SerializeField] private RectTransform _contnent;
    [SerializeField] private Text _titleText;
    [SerializeField] private Text _startPriceTitle;
    [SerializeField] private RectTransform _benefitsList;
    [SerializeField] private Button _monthButton;
    [SerializeField] private Button _yearButton;
    [SerializeField] private Button _closeButton;
    [SerializeField] private Text _monthButtonStartText;
    [SerializeField] private Text _monthButtonInnerText;
    [SerializeField] private Text _monthButtonInnerPriceText;
    [SerializeField] private Text _yearButtonPriceText;
    [SerializeField] private Text _fullPriceText;
    [SerializeField] private Text _descriptionText;
    [SerializeField] private ScrollRect _descriptionScrollRect;
    [SerializeField] private RectOffset _textPaddings;
    [SerializeField] private int _longPhoneBackYOffset = 97;
    [SerializeField] private int _longPhoneBenefitsYOffset = 50;
    [SerializeField] private int _longPhoneTitleAdditionalHeight = 100;

    private CanvasGroup _canvasGroup;
    private bool _isInited;

    private Action _monthSubsCallback;
    private Action _yearSubsCallback;
    private Action _closeCallback;
    /// <summary>
    /// Cached wrap widths; -1 means not yet measured, and the first measurement is reused for later
    /// rows and later calls.
    /// </summary>
    private float _descriptionLineWidth = -1;
    private float _benefitsLineWidth = -1;

    /// <summary>
    /// Set by the two Show methods; UpdatePrices uses it to pick which price texts to refresh.
    /// </summary>
    public bool IsStartScreen { get; private set; }
    
    /// <summary>
    /// Reports the GameObject's own active flag, which Show and Hide leave unchanged because they
    /// work only on the CanvasGroup.
    /// </summary>
    public bool IsActive
    {
        get { return gameObject.activeSelf; }
    }

    public void Init(Action monthSubsCallback, Action yearSubsCallback, Action closeCallback)
    {
        // Repeated calls return at once, so the first callbacks stay and the button listeners are
        // not added twice.
        if (_isInited)
            return;
        _isInited = true;
        _monthSubsCallback = monthSubsCallback;
        _yearSubsCallback = yearSubsCallback;
        _closeCallback = closeCallback;

        // Needs a CanvasGroup on the same object; alpha 0 keeps the screen invisible until a Show
        // method runs.
        _canvasGroup = GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0;

        var isLongPhone = ScreenUtils.DeviceType == ScreenUtils.TypeOfMobileDevice.LongPhone;
        if (isLongPhone)
        {
            _background.anchoredPosition += new Vector2(0, _longPhoneBackYOffset);
            // On long phones the content moves up by 44 while the close button moves down by 44,
            // cancelling the shift for the button if it sits inside the content.
            var posOffset = new Vector2(0,44);
            _contnent.anchoredPosition += posOffset;
            ((RectTransform)_closeButton.transform).anchoredPosition -= posOffset;
        }

        var markSize = -1f;
        var childCount = _benefitsList.childCount;
        var totalSize = 0f;
        for (var i = 0; i < childCount; i++)
        {
            var child = (RectTransform)_benefitsList.GetChild(i);
            var text = child.GetComponentInChildren<Text>();
            var textKey = _BENEFIT_KEY + i;
            var rawText = L.textArabianFixed(textKey);
            
            // Width is the rect width times the absolute horizontal world scale: 300 at scale 0.5
            // gives 150. It is taken from the first row and shared by all rows.
            if (_benefitsLineWidth < 0)
                _benefitsLineWidth = text.rectTransform.rect.width * Mathf.Abs(text.rectTransform.lossyScale.x);
            
            text.text = GdprHelper.SplitArabianToLines(rawText, text, _benefitsLineWidth);
            // Rebuilds the canvases so that the generator's line count and line heights below
            // reflect the text just set.
            Canvas.ForceUpdateCanvases();
            var prefferedSize = text.cachedTextGenerator.
                GetPreferredHeight(text.text, text.GetGenerationSettings(new Vector2(_benefitsLineWidth, 0)));
            if (markSize < 0)
            {
                // The first line height of the first row becomes the extra height added to every
                // row that wraps.
                markSize = text.cachedTextGenerator.lines.First().height;
            }
            var newLocalSize = child.rect.height;
            // A wrapping row grows by one line height whatever its line count: a row 60 tall with
            // a 3-line text and markSize 30 becomes 90.
            if (text.cachedTextGenerator.lineCount > 1)
            {
                newLocalSize += markSize;
                child.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newLocalSize);
            }
            totalSize += newLocalSize;
        }
        if (isLongPhone)
        {
            // Long phones add _longPhoneBenefitsYOffset (50 by default) to the list height and
            // make the title taller by _longPhoneTitleAdditionalHeight.
            totalSize += _longPhoneBenefitsYOffset; 
            var titleRt = _titleText.rectTransform;
            titleRt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, titleRt.rect.height + _longPhoneTitleAdditionalHeight);
        }
        // The list height is the sum of the row heights after resizing, plus the long-phone
        // offset.
        _benefitsList.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalSize);
        
        _monthButton.onClick.AddListener(OnMonthButtonClick);
        _yearButton.onClick.AddListener(OnYearButtonClick);
        _closeButton.onClick.AddListener(OnCloseButton);
        
        GdprHelper.FlipArabianLocalization(transform);
    }

    public void ShowStartSubsScreen(IStoreProduct monthProduct)
    {
        Activate(true);
        SwitchTitleAlignment(true);
        IsStartScreen = true;
        _titleText.text = L.textArabianFixed(_SUBS_START_TITLE);
        _startPriceTitle.gameObject.SetActive(true);
        // The product price goes into the localized string as a format argument.
        _startPriceTitle.text = L.textArabianFixed(_SUBS_START_PRICE, monthProduct.Price);
        _yearButton.gameObject.SetActive(false);
        _monthButtonStartText.gameObject.SetActive(true);
        _monthButtonInnerText.gameObject.SetActive(false);
        _monthButtonInnerPriceText.gameObject.SetActive(false);
        _fullPriceText.gameObject.SetActive(false);
        InitDescription();
    }

    private void InitDescription()
    {
        // Clearing first means the previous description is not left showing while the coroutine
        // waits a frame.
        _descriptionText.text = string.Empty;
        StartCoroutine(ShowDescription());
    }

    private IEnumerator ShowDescription()
    {
        // Waits until the end of the frame so that layout has run before the width is read.
        yield return new WaitForEndOfFrame();
        
        // Same scaled-width rule as the benefit rows, measured once and then reused.
        if (_descriptionLineWidth < 0)
            _descriptionLineWidth = _descriptionText.rectTransform.rect.width * Mathf.Abs(_descriptionText.transform.lossyScale.x);
        
        var description = GdprHelper.SplitArabianToLines(L.textArabianFixed(_SUBS_FULL_PRICE_DESCRIPTION), _descriptionText, _descriptionLineWidth);
        _descriptionText.text = description;
        UpdateDescriptionSize();
    }

    public void ShowInnerSubsScreen(IStoreProduct monthProduct, IStoreProduct yearProduct)
    {
        Activate(true);
        SwitchTitleAlignment(false);
        IsStartScreen = false;
        _titleText.text = L.textArabianFixed(_SUBS_INNER_TITLE);
        _startPriceTitle.gameObject.SetActive(false);
        _yearButton.gameObject.SetActive(true);
        _monthButtonStartText.gameObject.SetActive(false);
        _monthButtonInnerText.gameObject.SetActive(true);
        _monthButtonInnerPriceText.gameObject.SetActive(true);
        _monthButtonInnerPriceText.text = L.textArabianFixed(_SUBS_MONTH_BTN_PRICE, monthProduct.Price);
        // The year button shows the monthly equivalent of the yearly price, not the yearly price
        // itself.
        _yearButtonPriceText.text = L.textArabianFixed(_SUSBS_YEAR_BTN_PRICE, GetPerMonthPriceFromYear(yearProduct));
        InitDescription();
        _fullPriceText.gameObject.SetActive(true);
        _fullPriceText.text = L.textArabianFixed(_SUBS_FULL_PRICE, yearProduct.Price);
        // Rebuilds the content layout at once, since several widgets were just switched on or off.
        LayoutRebuilder.ForceRebuildLayoutImmediate(_contnent);
    }

    private void SwitchTitleAlignment(bool isStartScreen)
    {
        // Moves only between Middle and Lower, keeping the left or right side: the start layout
        // uses Lower and the inner layout uses Middle. Any other alignment is left unchanged.
        switch (_titleText.alignment)
        {
            case TextAnchor.MiddleLeft:
                if (isStartScreen)
                    _titleText.alignment = TextAnchor.LowerLeft;
                break;
            case TextAnchor.MiddleRight:
                if (isStartScreen)
                    _titleText.alignment = TextAnchor.LowerRight;
                break;
            case TextAnchor.LowerLeft:
                if (!isStartScreen)
                    _titleText.alignment = TextAnchor.MiddleLeft;
                break;
            case TextAnchor.LowerRight:
                if (!isStartScreen)
                    _titleText.alignment = TextAnchor.MiddleRight;
                break;
        }
    }

    /// <summary>
    /// Call after a Show method; it refreshes only the texts of the layout last shown.
    /// </summary>
    public void UpdatePrices(IStoreProduct monthProduct, IStoreProduct yearProduct)
    {
        if (IsStartScreen)
        {
            _startPriceTitle.text = L.textArabianFixed(_SUBS_START_PRICE, monthProduct.Price);
        }
        else
        {
            _yearButtonPriceText.text = L.textArabianFixed(_SUSBS_YEAR_BTN_PRICE, GetPerMonthPriceFromYear(yearProduct));
            _monthButtonInnerPriceText.text = L.textArabianFixed(_SUBS_MONTH_BTN_PRICE, monthProduct.Price);
            _fullPriceText.text = L.textArabianFixed(_SUBS_FULL_PRICE, yearProduct.Price);
        }
    }

    private string GetPerMonthPriceFromYear(IStoreProduct storeProduct)
    {
        // Mock products get a placeholder string instead of a formatted price.
        if (storeProduct is ProductMock)
            return "-.--";
        
        // Yearly micros are divided by 12 in float, then truncated: 59,990,000 gives 4,999,166
        // micros per month.
        var priceMicros = (long)(storeProduct.PriceAmountMicros / 12f);
        var result = SingletonMonoBehaviour<PuzzlesStore>.Instance.FormatPriceMicros(storeProduct, priceMicros);
        return result;
    }
    
    private void UpdateDescriptionSize()
    {
        Canvas.ForceUpdateCanvases();
        var content = _descriptionScrollRect.content;
        // Content height is the text height plus the top and bottom paddings. The text is placed
        // one top padding below the content's top, and the scroll is reset to the top (normalized
        // y of 1).
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _descriptionText.rectTransform.rect.height +
                                                                       _textPaddings.top + _textPaddings.bottom);
        _descriptionText.rectTransform.anchoredPosition = new Vector2(0, -_textPaddings.top);
        _descriptionScrollRect.normalizedPosition = new Vector2(0, 1);
    }

    private void OnMonthButtonClick()
    {
        // Clicks reach this only after Init has added the listener and stored the callback.
        _monthSubsCallback();
    }

    private void OnYearButtonClick()
    {
        _yearSubsCallback();
    }

    private void OnCloseButton()
    {
        // Hides before invoking the callback, so the callback sees the screen already hidden.
        Hide();
        _closeCallback();
    }

    public void Hide()
    {
        Activate(false);
    }

    private void Activate(bool value)
    {
        // Alpha, interactable and raycast blocking change together, so a hidden screen also stops
        // taking input.
        _canvasGroup.alpha = value ? 1 : 0;
        _canvasGroup.interactable = value;
        _canvasGroup.blocksRaycasts = value;
    }
}
