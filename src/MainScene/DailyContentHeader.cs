using UnityEngine;

namespace MainScene
{
    /// <summary>
    /// Today's picture at the top of a daily month: icon, date, play button or the done mark.
    /// </summary>
    public class DailyContentHeader : MonoBehaviour
    {
        [SerializeField] public GSLayoutV2 layout;
        [SerializeField] public IconPicture icon;
        [SerializeField] public GSUIText tDate;
        [SerializeField] public GSButton btnPlay;
        [SerializeField] public GSUIText tPlay;
        [SerializeField] public GameObject gobjDone;
    }
}
