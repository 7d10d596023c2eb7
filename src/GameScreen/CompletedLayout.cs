using UnityEngine;

namespace GameScreen
{
    /// <summary>
    /// Solved-state layout of one device/orientation (Processor.LayoutType): where the finished
    /// picture goes and the "tap to continue" text under it.
    /// </summary>
    public class CompletedLayout : MonoBehaviour
    {
        [SerializeField] public GSLayoutV2 completedPlace;
        [SerializeField] public GSUIText tapToContinueText;
    }
}
