using UnityEngine;

namespace MainScene
{
    /// <summary>
    /// Grey tile for a day of the month that has no picture yet, showing the day number.
    /// </summary>
    public class DailyEmptyIcon : MonoBehaviour
    {
        [SerializeField] public GSLayoutV2 layout;
        [SerializeField] public GSUIText tDay;
    }
}
