// Stand-in for UnityEngine's UI-side engine types (Canvas, CanvasGroup, RectOffset, TextAnchor and the
// text generator of UI.Text); Unity does not run here. Text is measured with fixed metrics: each
// character is fontSize/2 wide and each line fontSize high, words wrap greedily at the width given.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        // Null for a screen-space overlay canvas, whose world units are screen pixels.
        public Camera worldCamera { get; set; }

        // A root overlay canvas covers the screen, scaled by its CanvasScaler (scale with screen size).
        internal void Fit()
        {
            if (worldCamera != null || !(transform is RectTransform rt)) return;
            for (Transform t = transform.parent; t != null; t = t.parent)
                if (t.GetComponent<Canvas>() != null) return;
            float s = 1f;
            var scaler = GetComponent<UI.CanvasScaler>();
            if (scaler != null)
            {
                Vector2 r = scaler.referenceResolution;
                double lw = System.Math.Log2(Screen.width / r.x), lh = System.Math.Log2(Screen.height / r.y);
                s = (float)System.Math.Pow(2, lw + (lh - lw) * scaler.matchWidthOrHeight);
            }
            rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            rt.localScale = new Vector3(s, s, 1f);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Screen.width / s);
            rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Screen.height / s);
        }

        // Fits the canvases and brings every active Text's generator up to date with its text and rect.
        public static void ForceUpdateCanvases()
        {
            foreach (var c in Object.FindObjectsOfType<Canvas>())
                if (c.enabled) c.Fit();
            foreach (var t in Object.FindObjectsOfType<UI.Text>())
                t.cachedTextGenerator.Populate(t.text, t.GetGenerationSettings(t.rectTransform.rect.size));
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public enum TextAnchor
    {
        UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5,
        LowerLeft = 6, LowerCenter = 7, LowerRight = 8
    }

    public struct TextGenerationSettings
    {
        /// <summary>
        /// Unity's TextGenerationSettings also carries font, textAnchor, lineSpacing and the
        /// overflow modes; here only these two fields exist, so nothing else changes the layout.
        /// </summary>
        public int fontSize;
        public Vector2 generationExtents;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
    }

    public sealed class TextGenerator
    {
        readonly List<UILineInfo> _lines = new List<UILineInfo>();
        float _width;

        public IList<UILineInfo> lines => _lines;
        public int lineCount => _lines.Count;

        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            settings.generationExtents = Vector2.zero;
            Populate(str, settings);
            return _width;
        }

        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            Populate(str, settings);
            return _lines.Count * settings.fontSize;
        }

        public bool Populate(string str, TextGenerationSettings settings)
        {
            _lines.Clear();
            _width = 0f;
            float adv = settings.fontSize * 0.5f, wrap = settings.generationExtents.x;
            int start = 0;
            foreach (string para in (str ?? "").Split('\n'))
            {
                string line = "";
                int lineStart = start;
                foreach (string word in para.Split(' '))
                {
                    string longer = line.Length == 0 ? word : line + " " + word;
                    // A line wraps whenever the width is positive, because there is no
                    // horizontalOverflow setting here; Unity's generator wraps only when
                    // horizontalOverflow is Wrap.
                    if (wrap > 0f && line.Length > 0 && longer.Length * adv > wrap)
                    {
                        AddLine(lineStart, line.Length * adv, settings.fontSize);
                        lineStart += line.Length + 1;
                        line = word;
                    }
                    else line = longer;
                }
                AddLine(lineStart, line.Length * adv, settings.fontSize);
                start += para.Length + 1;
            }
            return true;
        }

        void AddLine(int start, float width, int height)
        {
            _lines.Add(new UILineInfo { startCharIdx = start, height = height });
            if (width > _width) _width = width;
        }
    }
}
