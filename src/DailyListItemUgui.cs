/*
 * Fills one month row of a list: sets the month label, shows the day counter only for a started,
 * unfinished month, and shows the tick only once it is finished.
 */
using UnityEngine;
using UnityEngine.UI;

public class DailyListItemUgui : MonoBehaviour
{
    [SerializeField] Text _counter;
    [SerializeField] Text _mounthName;
    [SerializeField] Image _tick;

    public bool isInited;

    public void SetupValues(int currentDay, int numberOfDays, bool isFinished, string monthName)
    {
        isInited = true;
        _mounthName.text = monthName;
        _counter.text = currentDay + "/" + numberOfDays;

        _counter.gameObject.SetActive(!isFinished && currentDay>0);
        _tick.gameObject.SetActive(isFinished);
        isInited = true;
    }
}
