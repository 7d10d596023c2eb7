// Scene-building helpers shared by the host's scenes: objects with components under a parent, serialized
// fields set by name, the framework's common widgets and uGUI popups, each with blank placeholder art.
using System;
using System.Reflection;
using TALNOZOCore;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class Kit
    {
        static Font _font;
        static tk2dSpriteCollectionData _sprites;

        /// The one blank font every text uses (fixed glyph metrics).
        public static Font Font { get { return _font ?? (_font = new Font("blank")); } }

        /// A blank 100x100 pixel sprite (1x1 unit), kept as an asset.
        public static tk2dSpriteCollectionData Sprites
        {
            get
            {
                if (_sprites == null)
                {
                    _sprites = Engine.NewPrefab("blank sprites").AddComponent<tk2dSpriteCollectionData>();
                    _sprites.spriteDefinitions = new[] { new tk2dSpriteDefinition("blank", new Vector2(100, 100), new Material(Shader.Find("Unlit/Transparent"))) };
                }
                return _sprites;
            }
        }

        // ---- objects and fields ----

        public static GameObject Obj(string name, Transform parent = null, params Type[] components)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        public static GameObject Obj(string name, Transform parent, float x, float y, params Type[] components)
        {
            var go = Obj(name, parent, components);
            go.transform.localPosition = new Vector3(x, y, 0);
            return go;
        }

        /// A new object carrying T (and what T requires).
        public static T Add<T>(string name, Transform parent = null, float x = 0, float y = 0) where T : Component
        {
            return Obj(name, parent, x, y).AddComponent<T>();
        }

        /// A child object that starts inactive.
        public static GameObject Off(string name, Transform parent, params Type[] components)
        {
            var go = Obj(name, parent, components);
            go.SetActive(false);
            return go;
        }

        static MemberInfo member(Type type, string name)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, all);
                if (f != null) return f;
                var p = t.GetProperty(name, all);
                if (p != null && p.CanWrite) return p;
            }
            throw new MissingFieldException(type.Name, name);
        }

        /// Sets a field (serialized, private or public) or settable property by name; arrays from object[] are converted.
        public static T Set<T>(T target, string name, object value)
        {
            var m = member(target.GetType(), name);
            var type = m is FieldInfo fi ? fi.FieldType : ((PropertyInfo)m).PropertyType;
            if (value is Array a && type.IsArray && !type.IsInstanceOfType(value))
            {
                var r = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(a.GetValue(i), i);
                value = r;
            }
            if (m is FieldInfo f) f.SetValue(target, value);
            else ((PropertyInfo)m).SetValue(target, value);
            return target;
        }

        /// Sets several fields: name, value, name, value, ...
        public static T Set<T>(T target, params object[] namesAndValues)
        {
            for (int i = 0; i + 1 < namesAndValues.Length; i += 2) Set(target, (string)namesAndValues[i], namesAndValues[i + 1]);
            return target;
        }

        public static V Get<V>(object target, string name)
        {
            var m = member(target.GetType(), name);
            return (V)(m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target));
        }

        // ---- camera, canvas, touch ----

        /// An orthographic camera tagged MainCamera with a tk2dCamera (1080x1960 native, fit to width, 100 pixels a unit).
        public static Camera Camera(string name = "Main Camera", bool main = true, float z = -10)
        {
            var go = Obj(name, null, 0, 0);
            go.transform.localPosition = new Vector3(0, 0, z);
            if (main) go.tag = "MainCamera";
            var cam = go.AddComponent<Camera>();
            var tk = go.AddComponent<tk2dCamera>();
            tk.nativeResolutionWidth = 1080;
            tk.nativeResolutionHeight = 1960;
            tk.CurrentResolutionOverride.autoScaleMode = tk2dCameraResolutionOverride.AutoScaleMode.FitWidth;
            tk.UpdateCameraMatrix();
            return cam;
        }

        /// A screen-space canvas with a CanvasScaler (reference 1080x1920) and an EventSystem beside it.
        public static Canvas Canvas(string name, float refW = 1080, float refH = 1920)
        {
            var go = Obj(name, null);
            go.AddComponent<RectTransform>();
            var c = go.AddComponent<Canvas>();
            go.AddComponent<CanvasScaler>().referenceResolution = new Vector2(refW, refH);
            if (UnityEngine.Object.FindObjectOfType<UnityEngine.EventSystems.EventSystem>() == null)
            {
                Obj("EventSystem", null, typeof(UnityEngine.EventSystems.EventSystem));
            }
            return c;
        }

        /// The touch manager; its default button handler gets every button click (as IosSeparator sets it).
        public static GSTouchManager TouchManager(MonoBehaviour defaultButtonHandler = null)
        {
            var tm = Add<GSTouchManager>("GSTouchManager");
            tm.defaultButtonHandler = defaultButtonHandler;
            return tm;
        }

        // ---- art ----

        /// A blank tk2d sprite of w x h units.
        public static tk2dSprite Sprite(Transform parent, string name, float w = 1, float h = 1, float x = 0, float y = 0)
        {
            var s = Add<tk2dSprite>(name, parent, x, y);
            s.SetSprite(Sprites, 0);
            s.scale = new Vector3(w, h, 1);
            return s;
        }

        public static tk2dSlicedSprite Sliced(Transform parent, string name, float w = 1, float h = 1)
        {
            var s = Add<tk2dSlicedSprite>(name, parent);
            s.SetSprite(Sprites, 0);
            s.dimensions = new Vector2(w * 100, h * 100);
            return s;
        }

        public static GSColorMesh ColorMesh(Transform parent, string name, float w = 1, float h = 1)
        {
            var m = Add<GSColorMesh>(name, parent);
            m.size = new Vector2(w, h);
            return m;
        }

        /// A picture loaded through TALNOZOCore.Processor (UPJThreadedSprite on a GSSprite).
        public static UPJThreadedSprite Picture(Transform parent, string name, float w = 1, float h = 1)
        {
            return Thumb(Obj(name, parent), w, h);
        }

        /// A picture of w x h on an existing object (its GSSprite drawn with a blank shader).
        public static UPJThreadedSprite Thumb(GameObject go, float w, float h)
        {
            var s = go.AddComponent<UPJThreadedSprite>();
            var sprite = s.GetComponent<GSSprite>();
            Set(sprite, "_shader", Shader.Find("Unlit/Transparent"));
            sprite.size = new Vector2(w, h);
            return s;
        }

        // ---- GS widgets ----

        public static GSUIText Text(Transform parent, string name, string text = "", float x = 0, float y = 0)
        {
            var t = Add<GSUIText>(name, parent, x, y);
            t.fontPhone = t.font_x2 = Font;
            t.text = text ?? "";
            t.RebuildMesh();
            return t;
        }

        public static GSLayoutV2 Layout(Transform parent, string name, float w = 0, float h = 0,
            GSLayoutV2.enAnchor anchor = GSLayoutV2.enAnchor.top, float x = 0, float y = 0)
        {
            var l = Add<GSLayoutV2>(name, parent, x, y);
            l.dWidth.defaultValue = w;
            l.dHeight.defaultValue = h;
            l.dAnchor.defaultValue = anchor;
            return l;
        }

        /// A layout on an existing object.
        public static GSLayoutV2 Layout(GameObject go, float w, float h, GSLayoutV2.enAnchor anchor = GSLayoutV2.enAnchor.top)
        {
            var l = go.GetComponent<GSLayoutV2>() ?? go.AddComponent<GSLayoutV2>();
            l.dWidth.defaultValue = w;
            l.dHeight.defaultValue = h;
            l.dAnchor.defaultValue = anchor;
            return l;
        }

        /// A GSButton (GSTouchPerformer + GSPauseObject) with a w x h touch box and a blank sprite.
        public static GSButton Button(Transform parent, string name, float w = 1, float h = 1, float x = 0, float y = 0)
        {
            var b = Add<GSButton>(name, parent, x, y);
            b.GetComponent<GSTouchPerformer>().boxSize = new Vector2(w, h);
            var s = b.gameObject.AddComponent<tk2dSprite>();
            s.SetSprite(Sprites, 0);
            s.scale = new Vector3(w, h, 1);
            return b;
        }

        /// A TextButton: GSButton + GSUIText + GSLayoutV2 (laid out on its own: isBreak), touch box at least w x h around its text.
        public static TextButton TextButton(Transform parent, string name, string text = "", float w = 1, float h = 1, float x = 0, float y = 0)
        {
            var go = Obj(name, parent, x, y);
            var t = go.AddComponent<GSUIText>();
            t.fontPhone = t.font_x2 = Font;
            go.AddComponent<GSButton>();
            var tb = go.AddComponent<TextButton>();
            tb._uiText = t;
            tb.additiveZone = new Vector2(w, h);
            tb.additiveMode = global::TextButton.enAdditiveMode.minimum;
            Layout(go, w, h).isBreak = true;
            tb.text = text ?? "";
            return tb;
        }

        /// A TextButton whose pressed state shows on a second button (the CTA shape ViewController uses).
        public static TextButton TextButtonWithBack(Transform parent, string name, string text = "", float w = 1, float h = 1, float x = 0, float y = 0)
        {
            var tb = TextButton(parent, name, text, w, h, x, y);
            tb.pressedButton = Button(tb.transform, "back", w, h);
            tb.pressedButton.GetComponent<GSTouchPerformer>().boxSize = Vector2.zero;
            return tb;
        }

        /// A prefab asset built by fill; pools and Instantiate copy it.
        public static GameObject Prefab(string name, Action<GameObject> fill)
        {
            var go = Engine.NewPrefab(name);
            fill?.Invoke(go);
            return go;
        }

        public static GSInstantiatePool Pool(Transform parent, string name, GameObject prefab)
        {
            var p = Add<GSInstantiatePool>(name, parent);
            Set(p, "_prefab", prefab);
            return p;
        }

        /// A pool of prefabs made by fill.
        public static GSInstantiatePool Pool(Transform parent, string name, Action<GameObject> fill)
        {
            return Pool(parent, name, Prefab(name, fill));
        }

        /// A scroll control of w x h (vertical unless told), with its inactive holder and an optional row pool; its layout
        /// fills its parent layout and sizes the touch box.
        public static GSScrollCtrl Scroll(Transform parent, string name, float w, float h,
            GSScrollCtrl.enDirection direction = GSScrollCtrl.enDirection.FloatY, GSInstantiatePool rows = null,
            MonoBehaviour handler = null, float x = 0, float y = 0)
        {
            var s = Add<GSScrollCtrl>(name, parent, x, y);
            s.direction = direction;
            s.GetComponent<GSTouchPerformer>().boxSize = new Vector2(w, h);
            s._transformInactive = Off("inactive", s.transform).transform;
            if (rows != null) s.poolItems = rows;
            if (handler != null) s.handler = handler as GSScrollCtrl.IHandler;
            var l = Layout(s.gameObject, 0, 0, GSLayoutV2.enAnchor.fill);
            l.touchPerformer = s.GetComponent<GSTouchPerformer>();
            l.handlers = new MonoBehaviour[] { s };
            return s;
        }

        /// An icon picture of w x h with its button, layout, picture and the labels it shows.
        public static IconPicture Icon(Transform parent, string name, float w = 2, float h = 2)
        {
            return Icon(Obj(name, parent), w, h);
        }

        /// An icon picture on an existing object (e.g. a prefab's root).
        public static IconPicture Icon(GameObject go, float w, float h)
        {
            var thumb = Thumb(go, w, h);
            var b = go.AddComponent<GSButton>();
            b.GetComponent<GSTouchPerformer>().boxSize = new Vector2(w, h);
            var layout = Layout(go, w, h);
            layout.touchPerformer = b.GetComponent<GSTouchPerformer>();
            layout.gsSprite = thumb.GetComponent<GSSprite>();
            var icon = go.AddComponent<IconPicture>();
            icon.layout = layout;
            icon.button = b;
            icon.thSprite = thumb;
            icon.trSelect0 = Off("select0", go.transform).transform;
            icon.trSelect1 = Off("select1", go.transform).transform;
            var label = Sprite(go.transform, "label", w * 0.5f, h * 0.15f, 0, -h * 0.4f);
            icon.tLabel = Text(label.transform, "tLabel");
            Set(icon, "label", label, "gobjAd", Off("ad", go.transform), "gobjLock", Off("lock", go.transform));
            icon.gobjMystery = Off("mystery", go.transform);
            icon.tDaily = Text(go.transform, "tDaily");
            icon.tDaily.gameObject.SetActive(false);
            return icon;
        }

        /// A view controller filling its parent layout: a header (title, back button with arrow, hidden CTA) over a content holder.
        public static ViewController View(Transform parent, string name, string title = "", float headerHeight = 1.4f)
        {
            var go = Obj(name, parent, typeof(GSPauseObject));
            var layout = Layout(go, 0, 0, GSLayoutV2.enAnchor.fill);
            var header = Layout(go.transform, "-header-", 0, headerHeight);
            header.transform.localPosition = new Vector3(0, 0, -1);
            var trTitle = Obj("title", header.transform).transform;
            var back = TextButton(header.transform, "back", "", 1.5f, headerHeight, -4.4f, 0);
            var arrow = Sprite(back.transform, "arrow", 0.4f, 0.6f);
            var content = Layout(go.transform, "content", 0, 0, GSLayoutV2.enAnchor.fill);
            var cta = TextButtonWithBack(header.transform, "cta", "", 2, 1, 4.2f, 0);
            cta.gameObject.SetActive(false);
            var vc = go.AddComponent<ViewController>();
            Set(vc, "_titleInTop", Text(trTitle, "titleInTop", title),
                "_titleInContentSelf", Text(trTitle, "titleInContent", title),
                "_btnBack", back, "_sArrow", arrow, "_trBack", back.transform, "_trTitle", trTitle,
                "_trTitleEnd", trTitle, "_trContent", content.transform, "_layout", layout,
                "_cmTitle", ColorMesh(header.transform, "titleBack", 10.8f, headerHeight), "btnCTA", cta);
            return vc;
        }

        /// The header of a view controller (where its buttons go).
        public static Transform Header(ViewController vc)
        {
            return vc.transform.Find("-header-");
        }

        /// The content holder of a view controller (where its scroll goes).
        public static Transform Content(ViewController vc)
        {
            return Get<Transform>(vc, "_trContent");
        }

        /// A tab bar of TextButtons (one per label) with their underlines; build() places them.
        public static TabsCtrl Tabs(Transform parent, string name, params string[] labels)
        {
            var go = Obj(name, parent, typeof(GSPauseObject));
            var tabs = go.AddComponent<TabsCtrl>();
            tabs.slicedBack = Sliced(go.transform, "back", 10.8f, 1);
            tabs.sliced1Left = Sliced(go.transform, "left", 3.6f, 1);
            tabs.sliced1Middle = Sliced(go.transform, "middle", 3.6f, 1);
            tabs.sliced1Right = Sliced(go.transform, "right", 3.6f, 1);
            tabs.buttons = new TextButton[labels.Length];
            var lines = Layout(go.transform, "lines", 10.8f, 0.1f);
            lines.isBreak = true;
            tabs._lines = new GameObject[labels.Length];
            for (int i = 0; i < labels.Length; i++)
            {
                tabs.buttons[i] = TextButton(go.transform, labels[i], labels[i], 3.6f, 1);
                tabs._lines[i] = Layout(lines.transform, "line" + i, 3.6f, 0.1f, GSLayoutV2.enAnchor.left).gameObject;
            }
            tabs.splitters = new GSColorMesh[0];
            return tabs;
        }

        /// The "failed / empty" panel: starts hidden, with a retry TextButton.
        public static RetryCtrl Retry(Transform parent, string name, string text = "", string button = "")
        {
            var go = Obj(name, parent);
            var r = go.AddComponent<RetryCtrl>();
            r.layout = Layout(go, 8, 4, GSLayoutV2.enAnchor.center);
            r.layout.isBreak = true;
            Text(go.transform, "text", text, 0, 0.8f);
            r.tbtn = TextButton(go.transform, "button", button, 3, 1, 0, -0.8f);
            go.SetActive(false);
            return r;
        }

        /// The loading spinner: starts hidden.
        public static LoadingCtrl Loading(Transform parent, string name)
        {
            var go = Obj(name, parent);
            var l = go.AddComponent<LoadingCtrl>();
            Set(l, "_trRotate", Sprite(go.transform, "spinner", 1, 1).transform);
            go.SetActive(false);
            return l;
        }

        // ---- uGUI ----

        /// A uGUI rect under parent, w x h pixels at (x, y) from the parent's centre.
        public static RectTransform Rect(Transform parent, string name, float w, float h, float x = 0, float y = 0)
        {
            var go = Obj(name, parent);
            var rt = go.AddComponent<RectTransform>();
            rt.sizeDelta = new Vector2(w, h);
            rt.anchoredPosition = new Vector2(x, y);
            return rt;
        }

        public static Text UText(Transform parent, string name, string text = "", float w = 600, float h = 80, float x = 0, float y = 0)
        {
            var t = Rect(parent, name, w, h, x, y).gameObject.AddComponent<Text>();
            t.text = text ?? "";
            t.raycastTarget = false;
            return t;
        }

        /// A uGUI button with its label (a Text child).
        public static Button UButton(Transform parent, string name, string text = "", float w = 600, float h = 120, float x = 0, float y = 0)
        {
            var rt = Rect(parent, name, w, h, x, y);
            rt.gameObject.AddComponent<Image>();
            var b = rt.gameObject.AddComponent<Button>();
            UText(rt, "Text", text, w, h);
            return b;
        }

        public static Toggle UToggle(Transform parent, string name, string text = "", float w = 600, float h = 120, float x = 0, float y = 0)
        {
            var rt = Rect(parent, name, w, h, x, y);
            rt.gameObject.AddComponent<Image>();
            var t = rt.gameObject.AddComponent<Toggle>();
            if (!string.IsNullOrEmpty(text)) UText(rt, "Label", text, w, h);
            return t;
        }

        /// An animated uGUI popup: an Animator whose first child (inactive, full screen) carries T; clips switch that child.
        public static Animator AnimPopup<T>(Transform parent, string name, out T popup) where T : Component
        {
            var holder = Rect(parent, name, 0, 0);
            ((RectTransform)holder).anchorMin = Vector2.zero;
            ((RectTransform)holder).anchorMax = Vector2.one;
            var anim = holder.gameObject.AddComponent<Animator>();
            var body = Rect(holder, name + " body", 0, 0);
            body.anchorMin = Vector2.zero;
            body.anchorMax = Vector2.one;
            body.gameObject.SetActive(false);
            popup = body.gameObject.AddComponent<T>();
            return anim;
        }
    }
}
