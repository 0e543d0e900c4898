// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour, Transform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model: objects stop counting as live once destroyed and then compare
    /// equal to null, a GameObject holds its components with its own Transform first, and
    /// Transforms link into a parent and child tree that finds, activity and messages walk depth
    /// first. Creating, copying, destroying, activating, enabling, messaging, coroutines and Invoke
    /// are all handed to the static Engine class, so their timing rests on its frame steps.
    /// </summary>
    public class Object
    {
        private string m_name = "";
        /// Set once the object is destroyed; from then on it compares equal to null, as in Unity.
        [NonSerialized] internal bool destroyed;

        public virtual string name { get { return m_name; } set { m_name = value; } }
        public override string ToString() { return destroyed ? "null" : name + " (" + GetType().FullName + ")"; }

        internal static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o) { return o is Object u ? this == u : o == null && destroyed; }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }

        /// Copies a GameObject (with its children and components) or a component's GameObject, or an asset.
        public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original, null, null); }
        /// Destroyed at the end of the frame (or the first frame end after t seconds of game time).
        public static void Destroy(Object obj) { Engine.Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { Engine.Destroy(obj, t); }
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
        /// Keeps the object's whole hierarchy (from its root) across LoadLevel.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject g = target as GameObject ?? (target as Component)?.go;
            if (g != null) g.transform.root.go.persistent = true;
        }
        public static Object FindObjectOfType(Type type) { Object[] all = FindObjectsOfType(type); return all.Length > 0 ? all[0] : null; }
        /// Objects of the type on active GameObjects.
        public static Object[] FindObjectsOfType(Type type) { return Engine.FindAll(type, false); }

        internal virtual Object CloneAsset() { Object c = (Object)MemberwiseClone(); c.destroyed = false; return c; }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly Transform m_transform;
        internal readonly List<Component> components = new List<Component>();
        internal bool m_activeSelf = true, persistent, asset;

        /// <summary>
        /// Any string is accepted as a tag here, unlike Unity, whose tag setter throws for a tag
        /// that is not defined in the tag manager.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is stored as the layer here, while Unity only takes 0 to 31 and logs an error
        /// for any other value.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform { go = this, awoken = true };
            components.Add(m_transform);
            Engine.Register(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy { get { return m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.go.activeInHierarchy); } }
        /// The Unity 3 flag: reads activeInHierarchy, writes SetActive.
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
        public void SetActive(bool value)
        {
            if (m_activeSelf != value) Engine.ChangeActivity(this, () => m_activeSelf = value);
        }
        /// Sets activeSelf on the object and every descendant.
        public void SetActiveRecursively(bool state)
        {
            Engine.ChangeActivity(this, () => { foreach (GameObject g in Subtree()) g.m_activeSelf = state; });
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }

        public T AddComponent<T>() where T : Component { return (T)Engine.AddComponent(this, typeof(T)); }
        public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType); }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default(T);
        }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in components) if (c.GetType().Name == type || c.GetType().FullName == type) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var res = new List<T>();
            foreach (Component c in components) if (c is T t) res.Add(t);
            return res.ToArray();
        }
        public Component[] GetComponents(Type type)
        {
            var res = new List<Component>();
            foreach (Component c in components) if (type.IsInstanceOfType(c)) res.Add(c);
            return res.ToArray();
        }
        /// Depth first, self included, active objects only.
        public T GetComponentInChildren<T>()
        {
            foreach (GameObject g in Subtree())
                if (g.activeInHierarchy) foreach (Component c in g.components) if (c is T t) return t;
            return default(T);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var res = new List<T>();
            foreach (GameObject g in Subtree())
                if (includeInactive || g.activeInHierarchy) foreach (Component c in g.components) if (c is T t) res.Add(t);
            return res.ToArray();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Engine.Send(new[] { this }, methodName, value, options);
        }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        /// This object, then each parent up to the root.
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            var chain = new List<GameObject>();
            for (Transform t = m_transform; t != null; t = t.m_parent) chain.Add(t.go);
            Engine.Send(chain, methodName, value, options);
        }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
        /// This object and all its descendants.
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Engine.Send(Subtree(), methodName, value, options);
        }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }

        /// An active object by name, or by path "/root/child" or "parent/child".
        public static GameObject Find(string name) { return Engine.Find(name); }
        public static GameObject FindGameObjectWithTag(string tag) { return Engine.FindWithTag(tag); }

        /// This object and its descendants, depth first.
        internal List<GameObject> Subtree()
        {
            var res = new List<GameObject>();
            AddSubtree(res);
            return res;
        }
        private void AddSubtree(List<GameObject> res)
        {
            res.Add(this);
            foreach (Transform c in m_transform.children) c.go.AddSubtree(res);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        [NonSerialized] internal bool awoken, deferred;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go?.m_transform; } }
        public override string name { get { return go != null ? go.name : base.name; } set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get { return go.tag; } set { go.tag = value; } }
        /// The Unity 3 flag of the GameObject.
        public bool active { get { return go.active; } set { go.active = value; } }
        public Renderer renderer { get { return go.renderer; } }
        public Collider collider { get { return go.collider; } }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return go.GetComponent(type); }
        public Component GetComponent(string type) { return go.GetComponent(type); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return go.GetComponents(type); }
        public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.SendMessage(methodName, value, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, null, options); }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.SendMessageUpwards(methodName, value, options); }
        public void SendMessageUpwards(string methodName, SendMessageOptions options) { go.SendMessageUpwards(methodName, null, options); }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { go.BroadcastMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { go.BroadcastMessage(methodName, null, options); }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;
        /// Turning it on or off sends OnEnable/OnDisable to a MonoBehaviour of an active object.
        public bool enabled
        {
            get { return m_enabled; }
            set { if (m_enabled != value) { m_enabled = value; Engine.EnabledChanged(this); } }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool started;

        /// Runs the routine up to its first yield now; the engine resumes it in later frames.
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
        /// Starts the method of that name (private too), which must return IEnumerator.
        public Coroutine StartCoroutine(string methodName, object value = null) { return Engine.StartCoroutine(this, methodName, value); }
        public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, co => co.routine == routine); }
        public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, co => co == routine); }
        public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, co => co.methodName == methodName); }
        public void StopAllCoroutines() { Engine.StopCoroutines(this, co => true); }
        /// Calls the method of that name (private too) after time seconds of game time.
        public void Invoke(string methodName, float time) { Engine.Invoke(this, methodName, time); }
    }

    /// <summary>
    /// There is no CreateInstance here, so these objects are made with new, which Unity warns
    /// against in favour of ScriptableObject.CreateInstance.
    /// </summary>
    public class ScriptableObject : Object { }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        private Vector3 m_localPosition;
        private Quaternion m_localRotation = Quaternion.identity;
        private Vector3 m_localScale = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

        /// World position, through the parents' position, rotation and scale.
        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// Product of the scales up the hierarchy (rotation ignored).
        public Vector3 lossyScale { get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
            return m_parent == null ? q : m_parent.TransformPoint(q);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_parent != null) p = m_parent.InverseTransformPoint(p);
            Vector3 q = Quaternion.Inverse(m_localRotation) * (p - m_localPosition);
            return new Vector3(Div(q.x, m_localScale.x), Div(q.y, m_localScale.y), Div(q.z, m_localScale.z));
        }
        private static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        /// Moves along the object's own axes.
        public void Translate(Vector3 translation) { position += TransformDirection(translation); }

        /// Keeps the world position, rotation and scale, as the parent setter does in Unity.
        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public void SetParent(Transform parent) { SetParent(parent, true); }
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if ((object)parent == m_parent) return;
            for (Transform t = parent; t != null; t = t.m_parent)
                if (t == this) { Debug.LogError("Cannot make " + name + " a child of its own descendant."); return; }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            Engine.ChangeActivity(go, () =>
            {
                m_parent?.children.Remove(this);
                m_parent = parent;
                parent?.children.Add(this);
                if (worldPositionStays)
                {
                    position = wp;
                    rotation = wr;
                    Vector3 ps = parent == null ? Vector3.one : parent.lossyScale;
                    m_localScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                }
            });
        }
        public Transform root { get { Transform t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount { get { return children.Count; } }
        /// <summary>
        /// An index out of range throws List's ArgumentOutOfRangeException here, where Unity throws
        /// a UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }
        /// A child by name, or a descendant by path "a/b"; inactive ones too.
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.children) if (c.go.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string name) { return Find(name); }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        /// Game time (Time.time), so Time.timeScale stretches it.
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// Returned by StartCoroutine; yielding it waits until that routine ends.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal Engine.Wait wait;
        internal int frame;
        internal float time;
        internal Coroutine child;
        internal List<Coroutine> waiters = new List<Coroutine>();
        internal Coroutine() { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { componentMenu = menuName; }
        public string componentMenu { get; }
    }

    /// AddComponent also adds the required components that are missing.
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// Only the one-type constructor and m_Type0 exist here, while Unity's attribute also has
        /// two- and three-type constructors filling m_Type1 and m_Type2.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public Type m_Type0;
    }
}
