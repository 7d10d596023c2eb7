// The scenes the host can build, by name, and what the screen shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// Maps each scene name to its builder. Player.Register copies these into
        /// Engine.SceneBuilders, including scenes that are only reached from the start scenes.
        /// </summary>
        public static readonly Dictionary<string, Action> All = new Dictionary<string, Action>
        {
            { "0_Gdpr", GdprScene.Build },
            { "1_Load", LoadScene.Build },
            { "2_MainScene", MainMenu.Build },
            { "3_GameScene", GameScene },
            { "EasyStoreDemo", EasyStoreDemo },
        };
    }

    public static class Screens
    {
        /// <summary>
        /// Picks the first camera whose culling mask has the bit for the object's layer; layer 5,
        /// for instance, tests 1 &lt;&lt; 5 = 32. With no match it falls back to Camera.main, and
        /// Targets skips the object if that is null.
        /// </summary>
        static Camera cameraFor(GameObject go)
        {
            foreach (var cam in Camera.allCameras)
            {
                if ((cam.cullingMask & (1 << go.layer)) != 0) return cam;
            }
            return Camera.main;
        }

        /// <summary>
        /// Orders the two corners so width and height are never negative, whatever way the
        /// transform flips the axes. For example, a = (100, 50) and b = (20, 80) give x 20, y 50,
        /// width 80, height 30.
        /// </summary>
        static Rect onScreen(Vector3 a, Vector3 b)
        {
            float x = Mathf.Min(a.x, b.x), y = Mathf.Min(a.y, b.y);
            return new Rect(x, y, Mathf.Max(a.x, b.x) - x, Mathf.Max(a.y, b.y) - y);
        }

        static bool visible(Rect box)
        {
            // A box counts when any part of it overlaps the screen, including a box that only
            // touches an edge.
            return !(box.xMax < 0 || box.yMax < 0 || box.xMin > Screen.width || box.yMin > Screen.height);
        }

        /// The root of the GS popup on top (null when none is open over the scene's root).
        static Transform topPopup()
        {
            var manager = GSPopupManager.shared;
            if (manager == null) return null;
            // Entry 0 of popups is the scene's root. A popup is on top only when two or more
            // entries are not in the None state, and then the last such entry's root is returned.
            var open = manager.popups.Where(h => manager.visibilityOf(h) != GSPopupManager.VisibilityState.None).ToList();
            return open.Count > 1 && open[open.Count - 1].popupGetRoot() != null ? open[open.Count - 1].popupGetRoot().transform : null;
        }

        /// The touch targets a player can touch (active, not paused, buttons enabled, in the top popup while one is open), each with its screen box (x, y, width, height).
        public static List<KeyValuePair<GSTouchPerformer, Rect>> Targets()
        {
            var list = new List<KeyValuePair<GSTouchPerformer, Rect>>();
            var top = topPopup();
            foreach (var p in UnityEngine.Object.FindObjectsOfType<GSTouchPerformer>())
            {
                var cam = cameraFor(p.gameObject);
                var button = p.GetComponent<GSButton>();
                // A target is skipped when it is inactive, has no camera, has a zero-size box, is
                // paused, or is a disabled button. While a popup is on top, anything outside that
                // popup's hierarchy is skipped too.
                if (!p.isActive || cam == null || p.boxSize == Vector2.zero || p.GetComponent<GSPauseObject>().isPaused || (button != null && !button.isEnabled)
                    || (top != null && !p.transform.IsChildOf(top))) continue;
                // The box corners are boxCenter ± boxSize / 2 in the performer's local space. They
                // go to world space and then to screen pixels through its camera.
                Vector3 a = cam.WorldToScreenPoint(p.transform.TransformPoint(p.boxCenter - p.boxSize * 0.5f));
                Vector3 b = cam.WorldToScreenPoint(p.transform.TransformPoint(p.boxCenter + p.boxSize * 0.5f));
                var box = onScreen(a, b);
                if (visible(box)) list.Add(new KeyValuePair<GSTouchPerformer, Rect>(p, box));
            }
            return list;
        }

        /// The active uGUI buttons and toggles on a canvas, each with its screen box.
        public static List<KeyValuePair<Selectable, Rect>> UiTargets()
        {
            var list = new List<KeyValuePair<Selectable, Rect>>();
            foreach (var s in UnityEngine.Object.FindObjectsOfType<Selectable>())
            {
                // A selectable needs a RectTransform and a Canvas above it. Its rect corners are
                // turned into world points and used as screen coordinates without a camera.
                if (!s.enabled || !(s.transform is RectTransform rt) || s.GetComponentInParent<Canvas>() == null) continue;
                var r = rt.rect;
                var box = onScreen(rt.TransformPoint(new Vector3(r.xMin, r.yMin, 0)), rt.TransformPoint(new Vector3(r.xMax, r.yMax, 0)));
                if (visible(box)) list.Add(new KeyValuePair<Selectable, Rect>(s, box));
            }
            return list;
        }

        static string textOf(GameObject go)
        {
            var texts = new List<string>();
            // Gathers the non-empty texts of the object and its children: GSUIText first, then
            // Text, then TextMeshPro. They are joined with " | ", so a name match must equal the
            // whole joined string.
            foreach (var t in go.GetComponentsInChildren<GSUIText>()) if (!string.IsNullOrEmpty(t.text)) texts.Add(t.text);
            foreach (var t in go.GetComponentsInChildren<Text>()) if (!string.IsNullOrEmpty(t.text)) texts.Add(t.text);
            foreach (var t in go.GetComponentsInChildren<TMPro.TextMeshProUGUI>()) if (!string.IsNullOrEmpty(t.text)) texts.Add(t.text);
            return string.Join(" | ", texts);
        }

        /// Taps the first target (uGUI first, as it is drawn on top) whose name or text is name.
        public static bool TapNamed(string name)
        {
            // uGUI targets are searched before touch performers, and the first match in
            // FindObjectsOfType order is tapped at its box centre.
            foreach (var target in UiTargets())
            {
                if (target.Key.gameObject.name == name || textOf(target.Key.gameObject) == name)
                {
                    Player.Tap(target.Value.center.x, target.Value.center.y);
                    return true;
                }
            }
            foreach (var target in Targets())
            {
                var go = target.Key.gameObject;
                if (go.name == name || textOf(go) == name)
                {
                    Player.Tap(target.Value.center.x, target.Value.center.y);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rounds to whole pixels, so 12.6 prints as "13".
        /// </summary>
        static string f(float v) { return v.ToString("0", CultureInfo.InvariantCulture); }

        static string box(Rect r) { return " at " + f(r.x) + " " + f(r.y) + " size " + f(r.width) + " " + f(r.height); }

        /// What a button opens: its link type and the id it names.
        static string link(GSTouchPerformer p)
        {
            var b = p.GetComponent<GSButton>();
            string ltype = b == null ? null : b.valueof<string>("ltype");
            if (ltype == null) return "";
            // Keys are tried in this order and the first non-null value is shown. For example,
            // ltype L with collection_id 7 set gives " [L 7]", and with none of these keys set it
            // gives " [L]".
            foreach (var key in new[] { "spicture_id", "collection_id", "category", "dmonth", "filter" })
            {
                if (b.values.TryGetValue(key, out var id) && id != null) return " [" + ltype + " " + id + "]";
            }
            return " [" + ltype + "]";
        }

        public static string Describe()
        {
            var sb = new StringBuilder();
            sb.AppendLine("scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            if (GSPopupManager.shared != null)
            {
                // Skip(1) leaves out entry 0, the scene's root, and only popups not in the None
                // state are listed.
                foreach (var popup in GSPopupManager.shared.popups.Skip(1))
                {
                    var state = GSPopupManager.shared.visibilityOf(popup);
                    if (state != GSPopupManager.VisibilityState.None)
                    {
                        sb.AppendLine("popup: " + popup.popupGetRoot().name + " (" + state + ")");
                    }
                }
            }
            foreach (var anim in UnityEngine.Object.FindObjectsOfType<Animator>())
            {
                // An Animator under a Canvas is reported as a shown popup when its first child is
                // active itself; activeSelf ignores whether the parents are active.
                if (anim.GetComponentInParent<Canvas>() != null && anim.transform.childCount > 0 && anim.transform.GetChild(0).gameObject.activeSelf)
                {
                    sb.AppendLine("popup: " + anim.gameObject.name + " (shown)");
                }
            }
            foreach (var target in UiTargets())
            {
                sb.AppendLine("button: " + target.Key.gameObject.name + " \"" + textOf(target.Key.gameObject) + "\"" + box(target.Value)
                    + (target.Key is Toggle tg ? (tg.isOn ? " on" : " off") : ""));
            }
            foreach (var target in Targets())
            {
                sb.AppendLine("target: " + target.Key.gameObject.name + " \"" + textOf(target.Key.gameObject) + "\"" + box(target.Value) + link(target.Key));
            }
            foreach (var t in UnityEngine.Object.FindObjectsOfType<GSUIText>())
            {
                if (t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text)) sb.AppendLine("text: " + t.text);
            }
            foreach (var t in UnityEngine.Object.FindObjectsOfType<Text>())
            {
                // Text inside a Selectable is left out, because the button lines already show it
                // through textOf.
                if (!string.IsNullOrEmpty(t.text) && t.GetComponentInParent<Selectable>() == null) sb.AppendLine("text: " + t.text);
            }
            // The scene's pieces are appended last, after the buttons, targets and texts.
            sb.Append(Scenes.DescribePieces());
            return sb.ToString();
        }
    }
}
