// Stand-in for uGUI's EventSystem with its standalone input module, and RectTransformUtility (Unity
// does not run here): pointers are hit-tested against the screen boxes of active raycast-target
// Graphics under a Canvas; a press and release on the same Button clicks it, on a Toggle flips it.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
        {
            // Unity casts a ray from the camera through the point onto the rectangle's plane; this
            // takes ScreenToWorldPoint at depth 0 and drops z after InverseTransformPoint, so it
            // agrees only for an orthographic camera facing the rectangle.
            Vector3 world = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0f) : cam.ScreenToWorldPoint(screenPoint);
            Vector3 p = rect.InverseTransformPoint(world);
            Rect r = rect.rect;
            return p.x >= r.x && p.x <= r.x + r.width && p.y >= r.y && p.y <= r.y + r.height;
        }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        Selectable _pressed;

        public static EventSystem current { get; set; }

        protected void OnEnable() => current = this;
        protected void OnDisable() { if (current == this) current = null; }

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);

        // -1 is the mouse; other ids are touch finger ids.
        public bool IsPointerOverGameObject(int pointerId)
        {
            if (pointerId == -1) return Raycast(Input.mousePosition) != null;
            foreach (var t in Input.touches)
                if (t.fingerId == pointerId) return Raycast(t.position) != null;
            return false;
        }

        void Update()
        {
            bool down, up;
            Vector2 pos;
            // Only the first touch is followed here; uGUI's standalone input module handles every
            // touch.
            if (Input.touchCount > 0)
            {
                Touch t = Input.touches[0];
                pos = t.position;
                down = t.phase == TouchPhase.Began;
                up = t.phase == TouchPhase.Ended;
            }
            else
            {
                pos = Input.mousePosition;
                down = Input.GetMouseButtonDown(0);
                up = Input.GetMouseButtonUp(0);
            }
            if (down) _pressed = Handler(Raycast(pos));
            if (!up) return;
            Selectable pressed = _pressed;
            _pressed = null;
            if (pressed == null || Handler(Raycast(pos)) != pressed || !pressed.interactable || !Interactable(pressed.transform)) return;
            if (pressed is Button b) b.onClick.Invoke();
            else if (pressed is Toggle tg) tg.isOn = !tg.isOn;
        }

        static Selectable Handler(GameObject hit)
        {
            for (Transform t = hit == null ? null : hit.transform; t != null; t = t.parent)
            {
                var s = t.GetComponent<Selectable>();
                if (s != null && s.enabled) return s;
            }
            return null;
        }

        static bool Interactable(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled && !g.interactable) return false;
            }
            return true;
        }

        // The topmost hit Graphic: the one drawn last, i.e. last in hierarchy order.
        static GameObject Raycast(Vector2 screen)
        {
            Graphic best = null;
            List<int> bestKey = null;
            foreach (var g in Object.FindObjectsOfType<Graphic>())
            {
                if (!g.enabled || !g.raycastTarget || g.rectTransform == null) continue;
                Canvas canvas = null;
                bool blocked = false;
                for (Transform t = g.transform; t != null; t = t.parent)
                {
                    var cg = t.GetComponent<CanvasGroup>();
                    if (cg != null && cg.enabled && !cg.blocksRaycasts) blocked = true;
                    var c = t.GetComponent<Canvas>();
                    if (c != null && c.enabled) canvas = c;
                }
                // In uGUI a Graphic is hit only through a GraphicRaycaster on its Canvas; here any
                // enabled Canvas above it is enough.
                if (blocked || canvas == null || !RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, screen, canvas.worldCamera))
                    continue;
                var key = Order(g.transform);
                // uGUI ranks hits by canvas sorting order before drawing depth; here only
                // hierarchy position counts, across canvases alike.
                if (best == null || Later(key, bestKey)) { best = g; bestKey = key; }
            }
            return best == null ? null : best.gameObject;
        }

        static List<int> Order(Transform t)
        {
            var key = new List<int>();
            for (; t.parent != null; t = t.parent)
                for (int i = 0; i < t.parent.childCount; i++)
                    if (t.parent.GetChild(i) == t) { key.Insert(0, i); break; }
            return key;
        }

        static bool Later(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++)
                if (a[i] != b[i]) return a[i] > b[i];
            return a.Count > b.Count;
        }
    }
}
