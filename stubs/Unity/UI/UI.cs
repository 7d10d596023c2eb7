// Stand-in for the uGUI package, UnityEngine.UI (Unity does not run here): the components keep their
// state as data and really raise their events; nothing is drawn. Clicks reach Button/Toggle through
// EventSystems.EventSystem.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        TextGenerator _generator;

        public virtual string text { get; set; } = "";
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; } = 14;
        public TextGenerator cachedTextGenerator => _generator ??= new TextGenerator();

        /// <summary>
        /// Unity's Text also fills in font, alignment, style, line spacing, rich text and more;
        /// only the size and extents are set here.
        /// </summary>
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) =>
            new TextGenerationSettings { fontSize = fontSize, generationExtents = extents };
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool _isOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => _isOn;
            set
            {
                if (_isOn == value) return;
                _isOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    // Normalized positions move the content within the view: y = 1 shows the top, x = 0 the left.
    public class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }

        public float verticalNormalizedPosition
        {
            get { float h = Hidden().y; return h > 0f ? 1f - content.anchoredPosition.y / h : 1f; }
            set => content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1f - value) * Hidden().y);
        }

        public float horizontalNormalizedPosition
        {
            get { float w = Hidden().x; return w > 0f ? -content.anchoredPosition.x / w : 0f; }
            set => content.anchoredPosition = new Vector2(-value * Hidden().x, content.anchoredPosition.y);
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; }
        }

        /// <summary>
        /// uGUI measures against the viewport when one is set and works from the content's bounds
        /// and pivot; this uses the ScrollRect's own rect and the content's anchoredPosition alone.
        /// </summary>
        Vector2 Hidden()
        {
            Rect c = content.rect, v = ((RectTransform)transform).rect;
            return new Vector2(Mathf.Max(0f, c.width - v.width), Mathf.Max(0f, c.height - v.height));
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }

        protected void OnEnable() => GetComponent<Canvas>()?.Fit();
        protected void Update() => GetComponent<Canvas>()?.Fit();
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();

        internal abstract void SetLayout();

        protected virtual void OnEnable() => SetLayout();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    // Stacks the active children from the top down, padding.top and spacing apart.
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// uGUI's VerticalLayoutGroup also places children across by padding.left and
        /// childAlignment, can size them and drives their anchors; this only moves each child down,
        /// keeping its x, z and size.
        /// </summary>
        internal override void SetLayout()
        {
            if (!(transform is RectTransform self)) return;
            float top = self.rect.y + self.rect.height - padding.top;
            for (int i = 0; i < transform.childCount; i++)
            {
                if (!(transform.GetChild(i) is RectTransform child) || !child.gameObject.activeSelf) continue;
                Rect r = child.rect;
                Vector3 p = child.localPosition;
                child.localPosition = new Vector3(p.x, top - (r.y + r.height), p.z);
                top -= r.height + spacing;
            }
        }
    }

    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            var groups = layoutRoot.GetComponentsInChildren<LayoutGroup>(false);
            for (int i = groups.Length - 1; i >= 0; i--)
                if (groups[i].enabled) groups[i].SetLayout();
        }

        // A layout marked here is laid out before anything is shown again: at once, with nothing drawn between.
        public static void MarkLayoutForRebuild(RectTransform rect) => ForceRebuildLayoutImmediate(rect);
    }
}
