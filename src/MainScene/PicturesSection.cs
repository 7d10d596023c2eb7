/*
 * A pooled UI section that groups a scroll view, layout, title text, button, divider mesh and up
 * to four spacer layouts. When its pool item reports a used-state change while detached from any
 * parent pool, the section's scroll content is cleared. Callers can also set one width for every
 * spacer.
 */
using UnityEngine;

namespace MainScene {
    public class PicturesSection : MonoBehaviour, GSInstantiatePoolItem.IHandler {
        [SerializeField] public GSScrollCtrl scroll;
        [SerializeField] public GSLayoutV2 layout;

        [SerializeField] public GSColorMesh line;

        [SerializeField] public GSUIText textName;

        [SerializeField] public GSButton btnMore;

        [SerializeField] GSLayoutV2 _layoutLeftSpace1;
        [SerializeField] GSLayoutV2 _layoutRightSpace1;

        [SerializeField] GSLayoutV2 _layoutLeftSpace2;
        [SerializeField] GSLayoutV2 _layoutRightSpace2;

        /// <summary>
        /// The scroll cleared belongs to the PicturesSection on the reported item's GameObject,
        /// which need not be this one. Nothing happens while the item still has a parent pool.
        /// </summary>
        public void instantiatePoolItemChangedUsed(GSInstantiatePoolItem item) {
            if (item.parentPool == null) {
                item.GetComponent<PicturesSection>().scroll.clear();
            }
        }

        /// <summary>
        /// Each spacer that is assigned gets the same default width, and unassigned ones are
        /// skipped. This lets a section with fewer spacers use the same call.
        /// </summary>
        public void setSpace(float space) {
            if (_layoutLeftSpace1 != null) {
                _layoutLeftSpace1.dWidth.defaultValue = space;
            }
            if (_layoutRightSpace1 != null) {
                _layoutRightSpace1.dWidth.defaultValue = space;
            }

            if (_layoutLeftSpace2 != null) {
                _layoutLeftSpace2.dWidth.defaultValue = space;
            }
            if (_layoutRightSpace2 != null) {
                _layoutRightSpace2.dWidth.defaultValue = space;
            }
        }
    }
}
