using UnityEngine;

namespace MainScene
{
    /// <summary>
    /// Row of the categories list and of the daily months list (the daily mark and counter are
    /// used by the months only).
    /// </summary>
    public class CategoryItem : MonoBehaviour
    {
        [SerializeField] public GSLayoutV2 layout;
        [SerializeField] public GSUIText tName;
        [SerializeField] public GSColorMesh cmSelected;
        [SerializeField] public GameObject icon;
        [SerializeField] public GSColorMesh lineDown;
        [SerializeField] public GameObject gobjDailyMark;
        [SerializeField] public GSUIText tDailyCounter;
    }
}
