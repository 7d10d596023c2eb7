/*
 * Builds a scrollable popup of month rows and sends a tapped month back to the game processor.
 * FillMonth is called once per month. Before the list exists, it queues a Month record; after
 * that, it refreshes the row already at that index. InitializeMonths builds the list once, in
 * record order, so one index points to both a record and its row. Tapping a row or pressing back
 * resumes the daily flow and plays the hide animation.
 */
using System.Collections.Generic;
using MainScene;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyPopupUgui : UIPopupBase
{
    [SerializeField] GameObject _yearPrefab;

    [SerializeField] GameObject _monthPrefab;

    [SerializeField] private Transform _contentParent;
    private Processor _processor;
    private bool _isInited;

    /// <summary>
    /// Holds the values for one month row, plus the button handed to the processor when that row is
    /// tapped.
    /// </summary>
    private class Month
    {
        public int monthNumber ;
        public int currentDay ;
        public int numberOfDays ;
        public bool isFinished ;
        public string monthName ;
        public int year;
        public GSButton button;

        public Month(int monthNumber, int currentDay, int numberOfDays, bool isFinished, string monthName, int year, GSButton button)
        {
            this.monthNumber = monthNumber;
            this.currentDay = currentDay;
            this.numberOfDays = numberOfDays;
            this.isFinished = isFinished;
            this.monthName = monthName;
            this.year = year;
            this.button = button;
        }
    }

    private List<Month> _months = new List<Month>();

    private List<DailyListItemUgui> _listDailyItem = new List<DailyListItemUgui>();
    public void Initialize(Processor processor)
    {
        _processor = processor;
    }

    public void InitializeMonths(bool isGroups)
    {
        if (!_isInited)
        {
            int prevYear = 0;
            int yearCount = 0;

            float monthHeight = 144f;
            float yearHeight = 80f;
            // The estimate assumes one header per twelve months plus one. For example, 30 months
            // gives 3 headers, so the height is 3*80 + 30*144 = 4560 units.
            yearCount = _months.Count / 12 + 1;
            float size = yearCount * yearHeight + _months.Count * monthHeight;
            RectTransform contentParentTransform = _contentParent.transform.parent.gameObject.GetComponent<RectTransform>();
            // The content is grown only when the estimate exceeds the viewport height; this code
            // never shrinks it.
            if (contentParentTransform.rect.size.y < size)
            {
                _contentParent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
            }
            // Scrolls back to the top.
            _contentParent.transform.parent.gameObject.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;

            for (int i = 0; i < _months.Count; i++)
            {
                Month month = _months[i];

                // A header is added whenever a month's year differs from the previous one, so
                // grouping expects months ordered by year. With grouping off, no headers appear.
                if (prevYear != month.year && isGroups)
                {
                    GameObject year = Instantiate(_yearPrefab, _contentParent);
                    year.transform.Find("date").GetComponent<TextMeshProUGUI>().text = "20"+month.year;
                    prevYear = month.year;
                }
                DailyListItemUgui button = Instantiate(_monthPrefab, _contentParent)
                    .GetComponent<DailyListItemUgui>();

                button.SetupValues(month.currentDay, month.numberOfDays, month.isFinished,
                    month.monthName);

                // Copies the loop index so each listener captures its own value instead of the
                // shared loop variable.
                int index = i;
                button.GetComponent<Button>().onClick.AddListener(() => OnMonthClicked(index));
                _listDailyItem.Add(button);
            }
            _isInited = true;
        }
    }

    public void FillMonth(int index, int monthNumber,int currentDay, int numberOfDays, 
        bool isFinished, string monthName, int year, GSButton button)
    {
        // An index at or past the record count means months are still being collected. Otherwise
        // only the visible row is updated, and the stored Month record keeps its old values.
        if (index >= _months.Count)
        {
            _months.Add(new Month(monthNumber, currentDay, numberOfDays, isFinished, monthName, year, button));
        }
        else
        {
            _listDailyItem[index].SetupValues(currentDay, numberOfDays, isFinished, monthName);
        }
    }

        private void OnMonthClicked(int monthIndex)
    {
        // If Initialize was not called, the processor is looked up in the scene instead.
        if (_processor==null)
        {
            _processor = FindObjectOfType<Processor>();
        }
        _processor._forse = true;
        _processor.buttonClick(_months[monthIndex].button);
        OnBackPressed();
    }

    public void OnBackPressed()
    {
        if (_processor == null)
        {
            _processor = FindObjectOfType<Processor>();
        }

        GSUtils.PlaySound("tap");
        _processor.ResumeDaily();
        GetComponent<Animator>().Play("hide_popup");
    }

    private void OnDisable()
    {
        if (AdsManagerOld.shared!=null && _processor!=null && !_processor.IsUguiPopupShowed() && !_processor.IsGameSettingsShowed())
        {
            AdsManagerOld.updateBannerVisible(true, true, false);
        }
    }

    public override void OnBackButtonPressed()
    {
        OnBackPressed();
    }
}
