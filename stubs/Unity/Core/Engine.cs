// Engine: NOT a Unity name. The runner that plays Unity's player loop for the host and tests, since Unity
// does not run here: frames (Start, Update, coroutines, LateUpdate, end of frame, destroys, scene loads),
// Awake/OnEnable/OnDisable/OnDestroy, the deferred-awake build mode, Instantiate's deep copy, screen and touch
// setters. Also the stand-ins for Unity's Time, Input (touches, mouse), Screen, the orthographic Camera and
// SceneManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        // Resources.Load(path) asks these first; a builder returns an asset made with NewPrefab, or any Object.
        public static readonly Dictionary<string, Func<Object>> ResourceBuilders = new Dictionary<string, Func<Object>>();
        public static readonly HashSet<string> Tags = new HashSet<string>
            { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" };
        public static TextWriter Log = Console.Out;
        public static NetworkReachability InternetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool QuitRequested;
        public static bool InFrame { get; private set; }

        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<Transform> s_roots = new List<Transform>();
        internal static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> s_routines = new List<Coroutine>();
        internal static readonly List<Object> s_destroyQueue = new List<Object>();
        internal static string s_scene = "";
        static (string name, AsyncOperation op)? s_pendingScene;
        static int s_defer, s_tick;
        static List<Behaviour> s_deferred = new List<Behaviour>();

        // Runs build with Awake/OnEnable queued, then runs them in creation order (as a scene load does).
        public static void Build(Action build)
        {
            var saved = s_deferred;
            var mine = s_deferred = new List<Behaviour>();
            s_defer++;
            try { build(); }
            finally
            {
                s_defer--;
                s_deferred = saved;
                foreach (var b in mine) b.m_queued = false;
                foreach (var b in mine) Refresh(b);
            }
        }

        // A GameObject outside the scene, like a prefab asset: never awoken, not found, copied by Instantiate.
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name) { m_asset = true };
            s_roots.Remove(go.m_transform);
            return go;
        }

        public static void SetScreen(int width, int height) { Screen.s_w = width; Screen.s_h = height; }
        // Touches last one frame: set them before each Frame that should see them.
        public static void SetTouches(params Touch[] touches) => Input.s_touches = touches ?? new Touch[0];

        public static void Frame(float dt)
        {
            InFrame = true;
            try
            {
                Time.Advance(dt);
                s_tick = 3 * Time.frameCount;
                var mbs = s_behaviours.ToArray();
                foreach (var b in mbs)
                    if (!b.m_started && b.m_onEnabled && !b.m_destroyed)
                    {
                        b.m_started = true;
                        if (Call(b, "Start") is IEnumerator e && b is MonoBehaviour m) m.StartCoroutine(e);
                    }
                foreach (var b in mbs) if (b.m_started && b.m_onEnabled && !b.m_destroyed) Call(b, "Update");
                s_tick++;
                Resume(false);
                foreach (var b in s_behaviours.ToArray())
                    if (b.m_started && b.m_onEnabled && !b.m_destroyed) Call(b, "LateUpdate");
                s_tick++;
                Resume(true);
                ProcessDestroys();
                if (s_pendingScene.HasValue)
                {
                    var (name, op) = s_pendingScene.Value;
                    // While activation is held back, progress jumps to 0.9 on the first Frame
                    // after the request, where Unity reaches it over the load. Otherwise the scene
                    // is built and the operation finished within that same Frame.
                    if (op != null && !op.allowSceneActivation) op.progress = 0.9f;
                    else { s_pendingScene = null; LoadNow(name); op?.Finish(); }
                }
                s_objects.RemoveAll(g => g.m_destroyed);
                s_behaviours.RemoveAll(b => b.m_destroyed);
                s_routines.RemoveAll(c => c.m_done);
            }
            finally
            {
                InFrame = false;
                Input.EndFrame();
            }
        }

        public static void Reset()
        {
            foreach (var go in s_objects.ToArray()) if (!go.m_destroyed && go.m_transform.m_parent == null) DestroyNow(go);
            s_objects.Clear(); s_roots.Clear(); s_behaviours.Clear(); s_routines.Clear(); s_destroyQueue.Clear();
            s_pendingScene = null; s_scene = ""; s_defer = 0; s_deferred = new List<Behaviour>(); s_tick = 0;
            Time.Reset(); Input.Reset(); SetScreen(1080, 1920); Screen.orientation = ScreenOrientation.Portrait;
            PlayerPrefs.s_data = null; Resources.s_cache.Clear(); QuitRequested = false;
        }

        public static void Quit()
        {
            // Only OnApplicationQuit runs. Unlike quitting Unity, no OnDisable or OnDestroy
            // follows, and the objects stay live until Reset.
            foreach (var b in s_behaviours.ToArray()) if (b.m_awoken && !b.m_destroyed) Call(b, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        internal static void LoadScene(string name, AsyncOperation op)
        {
            // Outside a Frame the scene is built at once, before LoadScene returns, while Unity
            // always loads it in the next frame. Inside a Frame, and for every async load, the
            // build waits for the end of a Frame.
            if (InFrame || op != null) s_pendingScene = (name, op);
            else LoadNow(name);
        }
        static void LoadNow(string name)
        {
            if (!SceneBuilders.TryGetValue(name, out var build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            foreach (var t in s_roots.ToArray()) if (!t.m_destroyed && !t.m_go.m_dontDestroy) DestroyNow(t.m_go);
            s_scene = name;
            Build(build);
        }

        // ---- lifecycle ----
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();
        static MethodInfo Method(Type type, string name, int n)
        {
            var key = (type, name, n);
            if (!s_methods.TryGetValue(key, out var mi))
            {
                for (var t = type; mi == null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
                    foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (m.Name == name && m.GetParameters().Length == n && !m.IsAbstract) { mi = m; break; }
                s_methods[key] = mi;
            }
            return mi;
        }
        internal static object Call(Behaviour b, string name, params object[] args)
        {
            var mi = Method(b.GetType(), name, args.Length);
            if (mi == null) return null;
            try { return mi.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, b); }
            return null;
        }

        // SendMessage: a method of that name taking the value, or taking nothing.
        internal static bool Send(Behaviour b, string name, object value)
        {
            foreach (var args in new[] { new[] { value }, new object[0] })
                if (Method(b.GetType(), name, args.Length) is MethodInfo mi
                    && (args.Length == 0 || value == null || mi.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                {
                    try { mi.Invoke(b, args); }
                    catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, b); }
                    return true;
                }
            return false;
        }

        internal static void Refresh(Behaviour b)
        {
            if (b.m_destroyed) return;
            var go = b.m_go;
            if (!go.activeInHierarchy || go.IsAsset)
            {
                if (b.m_onEnabled) { b.m_onEnabled = false; Call(b, "OnDisable"); }
                (b as MonoBehaviour)?.StopAllCoroutines();
                return;
            }
            if (s_defer > 0 && !(b.m_onEnabled && !b.m_enabled))
            {
                if (!b.m_queued) { b.m_queued = true; s_deferred.Add(b); }
                return;
            }
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                Call(b, "Awake");
                if (b.m_destroyed || !go.activeInHierarchy) return;
            }
            if (b.m_enabled != b.m_onEnabled) { b.m_onEnabled = b.m_enabled; Call(b, b.m_enabled ? "OnEnable" : "OnDisable"); }
        }

        internal static void RefreshTree(GameObject go)
        {
            var l = new List<Behaviour>();
            void Walk(Transform t) { foreach (var c in t.m_go.m_comps) if (c is Behaviour mb) l.Add(mb); foreach (var ch in t.m_children.ToArray()) Walk(ch); }
            Walk(go.m_transform);
            foreach (var b in l) Refresh(b);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError($"AddComponent asking for invalid type '{type.Name}'");
                return null;
            }
            var old = go.m_transform;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(old)) return old;
                var t = (Transform)Activator.CreateInstance(type, true);
                t.m_go = go; t.CopyFrom(old); t.m_parent = old.m_parent; t.m_children = old.m_children;
                foreach (var ch in t.m_children) ch.m_parent = t;
                var sib = old.m_parent != null ? old.m_parent.m_children : s_roots;
                int i = sib.IndexOf(old);
                if (i >= 0) sib[i] = t;
                go.m_comps[0] = go.m_transform = t;
                old.m_destroyed = true;
                return t;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_go = go;
            go.m_comps.Add(c);
            if (c is Behaviour mb) { s_behaviours.Add(mb); Refresh(mb); }
            return c;
        }

        internal static void DestroyNow(Object o)
        {
            if (o.m_destroyed) return;
            if (o is GameObject go)
            {
                var gos = new List<GameObject>();
                void Walk(Transform t) { gos.Add(t.m_go); foreach (var ch in t.m_children) Walk(ch); }
                Walk(go.m_transform);
                var mbs = new List<Behaviour>();
                foreach (var g in gos) foreach (var c in g.m_comps) if (c is Behaviour mb) mbs.Add(mb);
                foreach (var b in mbs) if (b.m_onEnabled && !b.m_destroyed) { b.m_onEnabled = false; Call(b, "OnDisable"); }
                foreach (var b in mbs) { (b as MonoBehaviour)?.StopAllCoroutines(); if (b.m_awoken && !b.m_destroyed) Call(b, "OnDestroy"); }
                var tr = go.m_transform;
                if (tr.m_parent != null) tr.m_parent.m_children.Remove(tr); else s_roots.Remove(tr);
                foreach (var g in gos) { g.m_destroyed = true; foreach (var c in g.m_comps) c.m_destroyed = true; }
            }
            else if (o is Transform)
                Debug.LogError($"Can't destroy Transform component of '{o.name}'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
            else if (o is Component c)
            {
                if (c is Behaviour b)
                {
                    if (b.m_onEnabled) { b.m_onEnabled = false; Call(b, "OnDisable"); }
                    (b as MonoBehaviour)?.StopAllCoroutines();
                    if (b.m_awoken) Call(b, "OnDestroy");
                }
                c.m_destroyed = true;
                c.m_go.m_comps.Remove(c);
            }
            else o.m_destroyed = true;
        }

        static void ProcessDestroys()
        {
            while (s_destroyQueue.Count > 0)
            {
                var q = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (var o in q) DestroyNow(o);
            }
        }

        internal static IEnumerable<GameObject> Live()
        {
            foreach (var go in s_objects.ToArray()) if (!go.m_destroyed && !go.IsAsset) yield return go;
        }
        internal static List<T> FindAll<T>(Type type, bool first = false) where T : Object
        {
            var l = new List<T>();
            foreach (var go in Live())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) l.Add((T)(Object)go);
                foreach (var c in go.m_comps) if (!c.m_destroyed && type.IsInstanceOfType(c)) l.Add((T)(Object)c);
                if (first && l.Count > 0) break;
            }
            return l;
        }

        // ---- coroutines ----
        internal static void Step(Coroutine c)
        {
            while (!c.m_done)
            {
                if (c.m_stack.Count == 0) { c.m_done = true; break; }
                var e = c.m_stack.Peek();
                bool moved;
                try { moved = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex, c.m_owner); c.m_done = true; break; }
                if (c.m_done) break;
                if (!moved) { c.m_stack.Pop(); continue; }
                var y = e.Current;
                if (y is IEnumerator ie) { c.m_stack.Push(ie); continue; }
                c.m_wait = y;
                c.m_tick = s_tick;
                if (y is WaitForSeconds w) c.m_resumeAt = Time.s_time + w.m_Seconds;
                return;
            }
        }

        static void Resume(bool endOfFrame)
        {
            int limit = endOfFrame ? s_tick : 3 * Time.frameCount;
            foreach (var c in s_routines.ToArray())
            {
                if (c.m_done || c.m_tick >= limit) continue;
                if (c.m_owner.m_destroyed) { c.m_done = true; continue; }
                var w = c.m_wait;
                bool ready = endOfFrame ? w is WaitForEndOfFrame
                    : w is WaitForEndOfFrame ? false
                    : w is WaitForSeconds ? Time.s_time >= c.m_resumeAt
                    : w is Coroutine co ? co.m_done
                    : w is AsyncOperation op ? op.isDone
                    : true;
                if (ready) Step(c);
            }
        }

        // ---- Instantiate ----
        internal static Object Clone(Object original, Transform parent, bool stays, Vector3? pos, Quaternion? rot)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var src = original as GameObject ?? (original as Component)?.m_go;
            if (src == null) return original.CloneAsset();
            Object result = null;
            Build(() =>
            {
                var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                var root = CopyTree(src.m_transform, map);
                root.m_go.m_name = src.m_name + "(Clone)";
                foreach (var kv in map)
                    if (kv.Key is Component sc && !(sc is Transform)) Serializer.CopyFields(sc, kv.Value, map, 0);
                if (pos.HasValue) { root.SetParent(parent, false); root.position = pos.Value; root.rotation = rot.Value; }
                else if (parent == null) { root.position = src.m_transform.position; root.rotation = src.m_transform.rotation; }
                else if (stays)
                {
                    root.position = src.m_transform.position; root.rotation = src.m_transform.rotation;
                    root.m_scale = src.m_transform.lossyScale;
                    root.SetParent(parent, true);
                }
                else root.SetParent(parent, false);
                result = map[original];
            });
            return result;
        }

        static Transform CopyTree(Transform s, Dictionary<Object, Object> map)
        {
            var sg = s.m_go;
            var go = new GameObject(sg.m_name) { m_active = sg.m_active, m_tag = sg.m_tag, layer = sg.layer, hideFlags = sg.hideFlags };
            if (s is RectTransform) AddComponent(go, typeof(RectTransform));
            go.m_transform.CopyFrom(s);
            map[sg] = go;
            map[s] = go.m_transform;
            foreach (var c in sg.m_comps.ToArray())
            {
                if (c is Transform || c.m_destroyed) continue;
                var d = AddComponent(go, c.GetType());
                if (d is Behaviour db) db.m_enabled = ((Behaviour)c).m_enabled;
                map[c] = d;
            }
            foreach (var ch in s.m_children.ToArray()) CopyTree(ch, map).SetParent(go.m_transform, false);
            return go.m_transform;
        }
    }

    // Unity's serialization rules, used by Instantiate and JsonUtility: public or [SerializeField] fields of
    // serializable kinds; in the stand-ins' own types (this assembly) every field not [NonSerialized].
    internal static class Serializer
    {
        static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();
        static readonly HashSet<Type> s_bases = new HashSet<Type>
            { typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(ValueType) };

        static bool IsStub(Type t) => t.Assembly == typeof(Object).Assembly;

        internal static List<FieldInfo> Fields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var l)) return l;
                l = new List<FieldInfo>();
                for (var t = type; t != null && !s_bases.Contains(t); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || IsStub(t))
                            && Serializable(f.FieldType))
                            l.Add(f);
                return s_fields[type] = l;
            }
        }

        internal static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
            if (IsList(t)) return Element(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsPointer || t.IsGenericType) return false;
            if (IsStub(t)) return true;
            var n = t.Assembly.GetName().Name;
            return !n.StartsWith("System") && n != "mscorlib" && n != "netstandard" && t.IsDefined(typeof(SerializableAttribute), false);
        }
        static bool Element(Type e) => !e.IsArray && !IsList(e) && Serializable(e);
        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static void CopyFields(object s, object d, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(s.GetType())) f.SetValue(d, CopyValue(f.GetValue(s), map, depth));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var c) ? c : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || (t.IsValueType && IsStub(t))) return v;
            if (depth > 10) return null;
            if (v is Array a)
            {
                var r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return r;
            }
            if (IsList(t))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) r.Add(CopyValue(e, map, depth + 1));
                return r;
            }
            var d = New(t);
            CopyFields(v, d, map, depth + 1);
            return d;
        }

        internal static object New(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time => (float)s_time;
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        internal static double s_time;

        internal static void Advance(float dt)
        {
            frameCount++;
            // Advances only by the dt given to Frame, without the clamp, and not by wall-clock
            // time as in Unity.
            realtimeSinceStartup += dt;
            // Unity clamps only the scaled deltaTime by maximumDeltaTime, but here
            // unscaledDeltaTime and unscaledTime are clamped too. For example, Frame(1f) gives
            // unscaledDeltaTime 0.333 rather than 1.
            unscaledDeltaTime = Math.Min(dt, maximumDeltaTime);
            unscaledTime += unscaledDeltaTime;
            deltaTime = unscaledDeltaTime * timeScale;
            s_time += deltaTime;
        }
        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = unscaledTime = realtimeSinceStartup = 0f;
            s_time = 0;
            frameCount = 0; timeScale = 1f; maximumDeltaTime = 1f / 3f;
        }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static Touch[] s_touches = new Touch[0];
        internal static Vector3 s_mouse;
        internal static bool[] s_button = new bool[3], s_prev = new bool[3];
        public static Touch[] touches => (Touch[])s_touches.Clone();
        public static int touchCount => s_touches.Length;
        public static Vector3 mousePosition => s_mouse;
        public static bool GetMouseButton(int button) => s_button[button];
        public static bool GetMouseButtonDown(int button) => s_button[button] && !s_prev[button];
        public static bool GetMouseButtonUp(int button) => !s_button[button] && s_prev[button];
        internal static void EndFrame() { s_touches = new Touch[0]; Array.Copy(s_button, s_prev, 3); }
        internal static void Reset() { s_touches = new Touch[0]; s_mouse = Vector3.zero; s_button = new bool[3]; s_prev = new bool[3]; }
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public sealed class Screen
    {
        internal static int s_w = 1080, s_h = 1920;
        public static int width => s_w;
        public static int height => s_h;
        /// <summary>
        /// Fixed at 420 for any screen size, where Unity reports the device's value.
        /// </summary>
        public static float dpi => 420f;
        /// <summary>
        /// Always the whole screen with no insets, where Unity leaves out notches and system bars
        /// on devices that have them.
        /// </summary>
        public static Rect safeArea => new Rect(0f, 0f, s_w, s_h);
        /// <summary>
        /// Only stores the value. Width and height do not swap when a landscape orientation is set,
        /// as they do on a Unity device; Engine.SetScreen changes them instead.
        /// </summary>
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static bool autorotateToPortrait { get; set; } = true;
        public static bool autorotateToPortraitUpsideDown { get; set; } = true;
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;
        public static bool fullScreen { get; set; } = true;
    }

    // An orthographic camera looking down +z; screen pixels have the origin at the bottom left.
    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Starts orthographic, where Unity's camera component starts with perspective projection.
        /// </summary>
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight);
        public int pixelWidth => (int)(Screen.width * rect.width);
        public int pixelHeight => (int)(Screen.height * rect.height);

        float UnitsPerPixel => 2f * orthographicSize / pixelHeight;
        Vector2 Centre => pixelRect.center;
        /// <summary>
        /// Only orthographic projection is done, even with orthographic set to false; a perspective
        /// Unity camera would spread points by field of view and z distance. For example,
        /// orthographicSize 5 on a full 1080x1920 screen gives k = 10/1920 world units per pixel,
        /// and the pixel (540, 960) maps to the camera's own x and y.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float k = UnitsPerPixel;
            var c = Centre;
            return transform.position + transform.rotation * new Vector3((position.x - c.x) * k, (position.y - c.y) * k, position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float k = UnitsPerPixel;
            var c = Centre;
            return new Vector3(l.x / k + c.x, l.y / k + c.y, l.z);
        }
        public static Camera[] allCameras
        {
            get
            {
                var l = Engine.FindAll<Camera>(typeof(Camera)).FindAll(c => c.enabled);
                var sorted = new List<Camera>(l);
                sorted.Sort((a, b) => a.depth != b.depth ? a.depth.CompareTo(b.depth) : l.IndexOf(a).CompareTo(l.IndexOf(b)));
                return sorted.ToArray();
            }
        }
        public static Camera main { get { foreach (var c in allCameras) if (c.CompareTag("MainCamera")) return c; return null; } }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string m_name;
        public string name => m_name;
        public bool isLoaded => !string.IsNullOrEmpty(m_name);
    }

    public class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { m_name = Engine.s_scene };
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName, null);
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Engine.LoadScene(sceneName, op);
            return op;
        }
    }
}
