// Stand-in for UnityEngine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour and the
// coroutine yield types); Unity does not run here. Lifecycle, destroy and copy work is done by Engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Object
    {
        static int s_nextId;
        internal int m_id = ++s_nextId;
        internal bool m_destroyed;
        internal string m_name = "";

        public string name
        {
            get => this is Component c ? c.m_go?.m_name : m_name;
            set { if (this is Component c) c.m_go.m_name = value; else m_name = value; }
        }
        public HideFlags hideFlags { get; set; }
        public override string ToString() => $"{name} ({GetType().FullName})";
        public override int GetHashCode() => m_id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;
        public static implicit operator bool(Object exists) => Alive(exists);
        public static bool operator ==(Object x, Object y)
        {
            bool ax = Alive(x), ay = Alive(y);
            return ax && ay ? ReferenceEquals(x, y) : !ax && !ay;
        }
        public static bool operator !=(Object x, Object y) => !(x == y);

        internal Object CloneAsset()
        {
            var c = (Object)MemberwiseClone();
            c.m_id = ++s_nextId;
            c.m_name = m_name + "(Clone)";
            return c;
        }

        public static Object Instantiate(Object original) => Engine.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Instantiate(original, parent, false);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Engine.Clone(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Engine.Clone(original, null, false, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Engine.Clone(original, parent, false, position, rotation);
        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent)
            where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static void Destroy(Object obj) { if (obj) Engine.s_destroyQueue.Add(obj); }
        public static void DestroyImmediate(Object obj) { if (obj) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
            else go.m_dontDestroy = true;
        }
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindAll<T>(typeof(T)).ToArray();
        public static Object FindObjectOfType(Type type) { var l = Engine.FindAll<Object>(type, true); return l.Count > 0 ? l[0] : null; }
        public static Object[] FindObjectsOfType(Type type) => Engine.FindAll<Object>(type).ToArray();
    }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal List<Component> m_comps = new List<Component>();
        internal Transform m_transform;
        internal bool m_active = true, m_asset, m_dontDestroy;
        internal string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            m_name = name;
            m_transform = new Transform();
            m_transform.m_go = this;
            m_comps.Add(m_transform);
            Engine.s_objects.Add(this);
            Engine.s_roots.Add(m_transform);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored as the layer here, unlike Unity, which only accepts layers 0 to 31 and
        /// reports an error for any other value.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (m_transform.m_parent == null || m_transform.m_parent.m_go.activeInHierarchy);
        internal bool IsAsset => m_transform.root.m_go.m_asset;
        public string tag
        {
            get => m_tag;
            set { if (!Engine.Tags.Contains(value)) throw new UnityException("Tag: " + value + " is not defined."); m_tag = value; }
        }
        /// <summary>
        /// This stub compares the strings with no check that the tag is defined, unlike Unity,
        /// which reports an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string tag) => m_tag == tag;

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            bool was = activeInHierarchy;
            m_active = value;
            if (was != activeInHierarchy) Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            return Engine.AddComponent(this, type);
        }

        public T GetComponent<T>() { foreach (var c in m_comps) if (c is T t && !c.m_destroyed) return t; return default; }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_comps) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>() { var l = new List<T>(); Collect(l, true); return l.ToArray(); }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var l = GetComponentsInChildren<T>(includeInactive);
            return l.Length > 0 ? l[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            CollectTree(l, includeInactive);
            return l.ToArray();
        }
        public T GetComponentInParent<T>()
        {
            for (var t = m_transform; t != null; t = t.m_parent)
                if (t.m_go.activeInHierarchy && t.m_go.GetComponent<T>() is T c && c != null) return c;
            return default;
        }
        void Collect<T>(List<T> l, bool all) { foreach (var c in m_comps) if (c is T t && !c.m_destroyed) l.Add(t); }
        void CollectTree<T>(List<T> l, bool inactive)
        {
            if (!inactive && !activeInHierarchy) return;
            Collect(l, true);
            foreach (var ch in m_transform.m_children) ch.m_go.CollectTree(l, inactive);
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = false;
            if (activeInHierarchy)
                foreach (var c in m_comps.ToArray())
                    if (c is Behaviour mb && !mb.m_destroyed)
                        found |= Engine.Send(mb, methodName, value);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError($"SendMessage {methodName} has no receiver!");
        }

        public static GameObject Find(string name)
        {
            var parts = name.Trim('/').Split('/');
            foreach (var go in Engine.Live())
            {
                if (!go.activeInHierarchy || go.m_name != parts[parts.Length - 1]) continue;
                var t = go.m_transform;
                int i = parts.Length - 2;
                for (; i >= 0 && t.m_parent != null && t.m_parent.m_go.m_name == parts[i]; i--) t = t.m_parent;
                if (i < 0 && (!name.StartsWith("/") || t.m_parent == null)) return go;
            }
            return null;
        }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            var a = FindGameObjectsWithTag(tag);
            return a.Length > 0 ? a[0] : null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            if (!Engine.Tags.Contains(tag)) throw new UnityException("Tag: " + tag + " is not defined.");
            var l = new List<GameObject>();
            foreach (var go in Engine.Live()) if (go.activeInHierarchy && go.m_tag == tag) l.Add(go);
            return l.ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject m_go;
        public GameObject gameObject => m_go;
        public Transform transform => m_go?.m_transform;
        public string tag { get => m_go.tag; set => m_go.tag = value; }
        public bool CompareTag(string tag) => m_go.CompareTag(tag);
        public T GetComponent<T>() => m_go.GetComponent<T>();
        public Component GetComponent(Type type) => m_go.GetComponent(type);
        public T[] GetComponents<T>() => m_go.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_go.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_go.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_go.GetComponentInParent<T>();
    }

    // Lifecycle messages (Awake, OnEnable, Update...) go to every Behaviour, so native stand-ins get them too.
    public class Behaviour : Component
    {
        internal bool m_enabled = true, m_awoken, m_onEnabled, m_started, m_queued;
        public bool enabled
        {
            get => m_enabled;
            set { if (m_enabled == value) return; m_enabled = value; Engine.Refresh(this); }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!m_go.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!", this);
                return null;
            }
            var c = new Coroutine { m_owner = this };
            c.m_stack.Push(routine);
            Engine.s_routines.Add(c);
            Engine.Step(c);
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_owner == this) routine.m_done = true; }
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in Engine.s_routines) if (c.m_owner == this && c.m_stack.Contains(routine)) c.m_done = true;
        }
        public void StopAllCoroutines() { foreach (var c in Engine.s_routines) if (c.m_owner == this) c.m_done = true; }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal double m_resumeAt;
        internal int m_tick;
        internal bool m_done;
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_until;
        public WaitForSecondsRealtime(float time) { m_until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < m_until;
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        internal void Finish() { isDone = true; progress = 1f; }
    }
}
