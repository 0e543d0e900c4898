// Stand-in for the Unity engine (UnityEngine): the driver a host program uses, and the engine's inner workings.
//
// How a host drives it:
//   Engine.SceneBuilder = name => { ... };        builds the GameObjects of a scene; asked at every level load
//   Resources.Register("Prefabs/PrefCard", () => { ... return prefab; });   what Resources.Load returns
//   Application.LoadLevel("bootstrap");           the first scene is built at the end of the next Step
//   Engine.SetInput(touches, keysDown, keysUp);   input for the next Step only (Engine.SetMouse for the mouse)
//   Engine.Step(1f / 30f);                        one frame
//   Engine.AllObjects()                           every live GameObject, to print the screen
//   Engine.Keyboard                               the last TouchScreenKeyboard opened; set its text, done, active
//   Engine.QuitRequested                          set by Application.Quit
//   Engine.Reset()                                destroys everything and clears the state (keeps the scene builder,
//                                                 the prefab builders, the scene list and the screen size)
//
// A frame (Step), in Unity's order: Start for components not yet started (before their first Update); Update;
// coroutines (yield null: next frame; WaitForSeconds: game time; a nested routine or Coroutine: when it ends);
// Invokes that are due; LateUpdate; coroutines waiting for WaitForEndOfFrame; objects passed to Destroy;
// then pending level loads (the scene is cleared except DontDestroyOnLoad objects, unless additive; the scene
// builder runs; OnLevelWasLoaded goes to every active MonoBehaviour, unless additive).
// Awake and OnEnable run when a component is added to an active object, or when its object becomes active.
// While the scene builder or Instantiate runs, they wait until it is done, so the fields it sets are in place
// for Awake, as in Unity. GameObjects made while a prefab builder runs are assets: they are outside the scene,
// never get messages and are only copied by Instantiate.
// Exceptions thrown by messages and coroutines are printed to standard error and the frame goes on, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Engine
    {
        /// Builds the scene of that name: create GameObjects, add components, set their fields.
        public static Action<string> SceneBuilder;
        /// Scene names in build order; gives Application.loadedLevel and LoadLevel(int). Unknown names are appended.
        public static readonly List<string> Scenes = new List<string>();
        public static bool QuitRequested { get; internal set; }
        /// The last keyboard opened by TouchScreenKeyboard.Open, or null.
        public static TouchScreenKeyboard Keyboard { get; internal set; }

        /// Every live GameObject of the scene (not prefabs), in creation order.
        public static GameObject[] AllObjects() { return objects.ToArray(); }

        /// Input for the next Step only.
        public static void SetInput(Touch[] touches = null, KeyCode[] keysDown = null, KeyCode[] keysUp = null)
        {
            Input.m_touches = touches ?? new Touch[0];
            Input.down = new HashSet<KeyCode>(keysDown ?? new KeyCode[0]);
            Input.up = new HashSet<KeyCode>(keysUp ?? new KeyCode[0]);
        }
        /// Mouse position (pixels, origin bottom left) and left button; kept until changed.
        public static void SetMouse(Vector3 position, bool leftButton) { Input.m_mouse = position; Input.mouseHeld = leftButton; }
        public static void SetScreen(int width, int height, float dpi) { Screen.width = width; Screen.height = height; Screen.dpi = dpi; }

        public static void Step(float deltaSeconds)
        {
            if (deltaSeconds < 0f) deltaSeconds = 0f;
            Time.frameCount++;
            // realtimeSinceStartup follows the deltas passed to Step, not the wall clock as in
            // Unity, so the same sequence of steps always gives the same values.
            Time.realtimeSinceStartup += deltaSeconds;
            Time.deltaTime = deltaSeconds * Time.timeScale;
            Time.time += Time.deltaTime;

            RunStarts();
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.started && Runs(mb)) Message(mb, "Update");
            RunCoroutines(false);
            RunInvokes();
            foreach (AudioSource a in playingAudio.ToArray()) a.Advance(deltaSeconds);
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.started && Runs(mb)) Message(mb, "LateUpdate");
            RunCoroutines(true);
            RunDestroys();
            RunLoads();

            Input.m_touches = new Touch[0];
            Input.down.Clear();
            Input.up.Clear();
            Input.mousePrev = Input.mouseHeld;
        }

        public static void Reset()
        {
            foreach (GameObject g in objects)
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
            objects.Clear(); behaviours.Clear(); coroutines.Clear(); invokes.Clear();
            destroyQueue.Clear(); loads.Clear(); pending.Clear(); playingAudio.Clear();
            assetDepth = deferDepth = 0;
            Resources.ClearCache();
            Time.time = Time.deltaTime = Time.realtimeSinceStartup = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            SetInput();
            Input.m_mouse = Vector3.zero;
            Input.mouseHeld = Input.mousePrev = false;
            Keyboard = null;
            QuitRequested = false;
            Application.loadedLevel = -1;
            Application.loadedLevelName = "";
        }

        // ---- inner state ----

        internal enum Wait { Frame, Seconds, EndOfFrame, Child }

        private struct InvokeEntry { public MonoBehaviour owner; public string method; public float time; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        internal static readonly List<KeyValuePair<string, bool>> loads = new List<KeyValuePair<string, bool>>();
        internal static readonly HashSet<AudioSource> playingAudio = new HashSet<AudioSource>();
        private static List<Component> pending = new List<Component>();
        internal static int assetDepth, deferDepth;
        private static bool inEndOfFrame;
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Register(GameObject g)
        {
            if (assetDepth > 0) g.asset = true;
            else objects.Add(g);
        }

        private static bool Runs(MonoBehaviour mb) { return !mb.destroyed && mb.awoken && mb.m_enabled && mb.go.activeInHierarchy; }

        // ---- messages ----

        /// The method Unity would call by that name: most derived first, any visibility, at most one parameter.
        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters) { found = m; break; }
            methods[(type, name)] = found;
            return found;
        }

        /// Calls the method (the value goes to its parameter, if it has one); exceptions are logged.
        internal static object Call(MonoBehaviour mb, MethodInfo m, object value)
        {
            object[] args = null;
            if (m.GetParameters().Length == 1)
            {
                Type p = m.GetParameters()[0].ParameterType;
                args = new[] { value == null && p.IsValueType ? Activator.CreateInstance(p) : value };
            }
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            catch (ArgumentException e) { Debug.LogError("Failed to call " + mb.GetType().Name + "." + m.Name + ": " + e.Message); }
            return null;
        }

        internal static object Message(MonoBehaviour mb, string name, object value = null)
        {
            MethodInfo m = FindMethod(mb.GetType(), name);
            return m == null ? null : Call(mb, m, value);
        }

        internal static void Send(IEnumerable<GameObject> targets, string name, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject g in targets.ToArray())
            {
                if (g.destroyed || g.asset || !g.activeInHierarchy) continue;
                foreach (Component c in g.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                    MethodInfo m = FindMethod(mb.GetType(), name);
                    if (m == null) continue;
                    received = true;
                    Call(mb, m, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        // ---- components and activity ----

        internal static Component AddComponent(GameObject g, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: " + type + " is not a component type.");
                return null;
            }
            if (type == typeof(Transform)) return g.transform;
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && g.GetComponent(rc.m_Type0) == null) AddComponent(g, rc.m_Type0);
            Component c = Create(g, type);
            if (!g.asset)
            {
                if (deferDepth > 0) { c.deferred = true; pending.Add(c); }
                else if (g.activeInHierarchy) Wake(c);
            }
            return c;
        }

        private static Component Create(GameObject g, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = g;
            g.components.Add(c);
            if (c is MonoBehaviour mb && !g.asset) behaviours.Add(mb);
            return c;
        }

        /// Awake, then OnEnable if enabled.
        private static void Wake(Component c)
        {
            c.awoken = true;
            if (!(c is MonoBehaviour mb)) return;
            Message(mb, "Awake");
            if (!mb.destroyed && mb.m_enabled && mb.go.activeInHierarchy) Message(mb, "OnEnable");
        }

        /// Awake/OnEnable for the components made while the scene builder or Instantiate ran.
        private static void Flush()
        {
            List<Component> list = pending;
            pending = new List<Component>();
            foreach (Component c in list) c.deferred = false;
            foreach (Component c in list)
                if (!c.destroyed && !c.awoken && c.go.activeInHierarchy) Wake(c);
        }

        /// Runs change (which may alter activeSelf or parents), then sends OnEnable/OnDisable (and a first Awake)
        /// to the components whose object became active or inactive; deactivation stops their coroutines.
        internal static void ChangeActivity(GameObject root, Action change)
        {
            if (root.asset || root.destroyed) { change(); return; }
            List<GameObject> tree = root.Subtree();
            bool[] before = tree.Select(g => g.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                GameObject g = tree[i];
                bool now = g.activeInHierarchy;
                if (now == before[i] || g.destroyed) continue;
                foreach (Component c in g.components.ToArray())
                {
                    if (c.destroyed || g.activeInHierarchy != now) continue;
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (now)
                    {
                        if (!c.awoken) { if (!c.deferred) Wake(c); }
                        else if (mb != null && mb.m_enabled) Message(mb, "OnEnable");
                    }
                    else if (mb != null)
                    {
                        if (mb.awoken && mb.m_enabled) Message(mb, "OnDisable");
                        StopCoroutines(mb, co => true);
                    }
                }
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b is MonoBehaviour mb && mb.awoken && !mb.destroyed && mb.go.activeInHierarchy)
                Message(mb, mb.m_enabled ? "OnEnable" : "OnDisable");
        }

        private static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                bool any = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (mb.started || !Runs(mb)) continue;
                    any = true;
                    mb.started = true;
                    if (Message(mb, "Start") is IEnumerator routine) StartCoroutine(mb, routine, "Start");
                }
                if (!any) break;
            }
        }

        // ---- finding ----

        internal static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.IndexOf('/') < 0)
                return objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
            string[] parts = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            string rest = string.Join("/", parts.Skip(1));
            foreach (GameObject g in objects.ToArray())
            {
                if (g.name != parts[0] || (name[0] == '/' && g.transform.m_parent != null)) continue;
                Transform t = g.transform.Find(rest);
                if (t != null && t.go.activeInHierarchy) return t.go;
            }
            return null;
        }

        internal static GameObject FindWithTag(string tag)
        {
            return objects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        }

        internal static Object[] FindAll(Type type, bool includeInactive)
        {
            var res = new List<Object>();
            foreach (GameObject g in objects)
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                if (type.IsInstanceOfType(g)) res.Add(g);
                foreach (Component c in g.components) if (type.IsInstanceOfType(c)) res.Add(c);
            }
            // as in Unity, an array of the type asked for, so that "as Transform[]" works
            if (!typeof(Object).IsAssignableFrom(type)) return res.ToArray();
            var typed = (Object[])Array.CreateInstance(type, res.Count);
            res.CopyTo(typed);
            return typed;
        }

        internal static Camera MainCamera()
        {
            foreach (GameObject g in objects)
            {
                if (g.tag != "MainCamera" || !g.activeInHierarchy) continue;
                Camera c = g.GetComponent<Camera>();
                if (c != null && c.enabled) return c;
            }
            return null;
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src == null)
            {
                if (original is ScriptableObject so)
                {
                    var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                    CopyFields(so, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), 0);
                    copy.name = so.name + "(Clone)";
                    return copy;
                }
                Object clone = original.CloneAsset();
                clone.name = original.name + "(Clone)";
                return clone;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            deferDepth++;
            try
            {
                GameObject copy = CopyTree(src, null, map);
                copy.name = src.name + "(Clone)";
                foreach (KeyValuePair<object, object> pair in map.ToArray())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
                copy.transform.localPosition = position ?? src.transform.position;
                copy.transform.localRotation = rotation ?? src.transform.rotation;
                copy.transform.localScale = src.transform.localScale;
            }
            finally
            {
                deferDepth--;
                if (deferDepth == 0) Flush();
            }
            return (Object)map[original];
        }

        private static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag, layer = src.layer };
            g.m_activeSelf = src.m_activeSelf;
            map[src] = g;
            map[src.transform] = g.transform;
            Transform t = g.transform, st = src.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (parent != null) { t.m_parent = parent; parent.children.Add(t); }
            foreach (Component c in src.components.ToArray())
            {
                if (c is Transform) continue;
                Component nc = Create(g, c.GetType());
                if (!g.asset) { nc.deferred = true; pending.Add(nc); }
                map[c] = nc;
            }
            foreach (Transform child in st.children.ToArray()) CopyTree(child.go, t, map);
            return g;
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(object);
        }

        /// Copies the fields Unity would keep: values, strings, Unity objects (remapped into the copy),
        /// arrays and List<T> (new containers), and [Serializable] classes of the project (copied deeply).
        /// Delegates, readonly and [NonSerialized] fields, and other containers keep the copy's own initial value.
        private static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (Type t = src.GetType(); !IsEngineBase(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every instance field that is not readonly, [NonSerialized] or a delegate is
                    // copied, private fields without [SerializeField] included, while Unity's
                    // Instantiate copies only public fields and fields marked [SerializeField].
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (CopyValue(f.GetValue(src), map, depth, out object v)) f.SetValue(dst, v);
                }
            if (src is Behaviour b) ((Behaviour)dst).m_enabled = b.m_enabled;
        }

        private static bool CopyValue(object v, Dictionary<object, object> map, int depth, out object result)
        {
            result = v;
            if (v == null || v is string || v.GetType().IsValueType) return true;
            if (v is Object u) { if (map.TryGetValue(u, out object m)) result = m; return true; }
            if (depth > 8) return false;
            Type t = v.GetType();
            if (v is Array a && a.Rank == 1)
            {
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1, out object e) ? e : a.GetValue(i), i);
                result = na;
                return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object x in (IList)v) nl.Add(CopyValue(x, map, depth + 1, out object e) ? e : x);
                result = nl;
                return true;
            }
            if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"))
            {
                object n;
                try { n = Activator.CreateInstance(t, true); }
                catch (MissingMethodException) { n = RuntimeHelpers.GetUninitializedObject(t); }
                CopyFields(v, n, map, depth + 1);
                result = n;
                return true;
            }
            return false;
        }

        // ---- Destroy ----

        internal static void Destroy(Object obj, float delay)
        {
            if (Object.IsNull(obj)) return;
            if ((obj as GameObject ?? (obj as Component)?.go)?.asset == true)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject g) DestroyObject(g);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not allowed.");
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        private static void DestroyObject(GameObject g)
        {
            List<GameObject> tree = g.Subtree();
            if (!g.asset)
            {
                foreach (GameObject x in tree)
                    if (x.activeInHierarchy)
                        foreach (MonoBehaviour mb in x.components.OfType<MonoBehaviour>().ToArray())
                            if (mb.awoken && mb.m_enabled && !mb.destroyed) Message(mb, "OnDisable");
                foreach (GameObject x in tree)
                    foreach (MonoBehaviour mb in x.components.OfType<MonoBehaviour>().ToArray())
                        if (mb.awoken && !mb.destroyed) Message(mb, "OnDestroy");
            }
            foreach (GameObject x in tree)
            {
                foreach (Component c in x.components) { c.destroyed = true; Forget(c); }
                x.destroyed = true;
                objects.Remove(x);
            }
            Transform t = g.transform;
            t.m_parent?.children.Remove(t);
            t.m_parent = null;
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken)
            {
                if (mb.m_enabled && mb.go.activeInHierarchy) Message(mb, "OnDisable");
                Message(mb, "OnDestroy");
            }
            c.destroyed = true;
            c.go.components.Remove(c);
            Forget(c);
        }

        private static void Forget(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Remove(mb);
                StopCoroutines(mb, co => true);
                invokes.RemoveAll(i => i.owner == (object)mb);
            }
            else if (c is AudioSource a) playingAudio.Remove(a);
        }

        private static void RunDestroys()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                var due = destroyQueue.Where(d => d.Value <= Time.time).ToList();
                if (due.Count == 0) break;
                destroyQueue.RemoveAll(d => d.Value <= Time.time);
                foreach (var d in due) DestroyNow(d.Key);
            }
        }

        // ---- level loading ----

        internal static void QueueLoad(string name, bool additive)
        {
            if (name == null) { Debug.LogError("LoadLevel: no such level."); return; }
            loads.Add(new KeyValuePair<string, bool>(name, additive));
        }

        internal static int SceneIndex(string name)
        {
            int i = Scenes.IndexOf(name);
            if (i < 0) { Scenes.Add(name); i = Scenes.Count - 1; }
            return i;
        }

        private static void RunLoads()
        {
            var todo = loads.ToList();
            loads.Clear();
            foreach (var load in todo) LoadNow(load.Key, load.Value);
        }

        private static void LoadNow(string name, bool additive)
        {
            int index = SceneIndex(name);
            if (!additive)
            {
                foreach (GameObject g in objects.ToArray())
                    if (!g.destroyed && g.transform.m_parent == null && !g.persistent) DestroyObject(g);
                Application.loadedLevel = index;
                Application.loadedLevelName = name;
            }
            deferDepth++;
            try
            {
                if (SceneBuilder == null) Debug.LogWarning("No scene builder: level '" + name + "' is empty.");
                else SceneBuilder(name);
            }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                deferDepth--;
                if (deferDepth == 0) Flush();
            }
            if (!additive)
                foreach (MonoBehaviour mb in behaviours.ToArray())
                    if (mb.awoken && !mb.destroyed && mb.go.activeInHierarchy) Message(mb, "OnLevelWasLoaded", index);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: the routine is null."); return null; }
            if (owner.destroyed || owner.go == null || owner.go.asset || !owner.go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, string methodName, object value)
        {
            MethodInfo m = FindMethod(owner.GetType(), methodName);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            return StartCoroutine(owner, Call(owner, m, value) as IEnumerator, methodName);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (Coroutine co in coroutines.ToArray())
                if (co.owner == (object)owner && which(co)) { co.done = true; coroutines.Remove(co); }
        }

        /// Runs the routine to its next yield and decides when it resumes.
        private static void Advance(Coroutine co)
        {
            if (co.done) return;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e, co.owner); more = false; }
            if (co.done) return;
            if (!more) { Finish(co); return; }
            object y = co.routine.Current;
            // Any yielded value not handled below, such as an AsyncOperation, resumes on the next
            // frame; Unity waits until such an operation finishes, but in this stub operations are
            // always already done.
            co.wait = Wait.Frame;
            co.frame = Time.frameCount + 1;
            co.child = null;
            if (y is WaitForSeconds w) { co.wait = Wait.Seconds; co.time = Time.time + w.seconds; }
            else if (y is WaitForEndOfFrame) { co.wait = Wait.EndOfFrame; co.frame = inEndOfFrame ? Time.frameCount + 1 : Time.frameCount; }
            else if (y is Coroutine c) Await(co, c);
            else if (y is IEnumerator e) Await(co, StartCoroutine(co.owner, e, null));
        }

        private static void Await(Coroutine co, Coroutine child)
        {
            if (child == null || child.done) return;
            co.wait = Wait.Child;
            co.child = child;
            child.waiters.Add(co);
        }

        /// The routine ended: the routines that yielded it go on at once.
        private static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
            foreach (Coroutine w in co.waiters.ToArray())
                if (!w.done && w.child == co) Advance(w);
            co.waiters.Clear();
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || Time.frameCount < co.frame) continue;
                if (endOfFrame ? co.wait == Wait.EndOfFrame
                               : co.wait == Wait.Frame || (co.wait == Wait.Seconds && Time.time >= co.time))
                    Advance(co);
            }
            inEndOfFrame = false;
        }

        // ---- Invoke ----

        internal static void Invoke(MonoBehaviour owner, string method, float delay)
        {
            invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + delay });
        }

        private static void RunInvokes()
        {
            var due = invokes.Where(i => i.time <= Time.time).OrderBy(i => i.time).ToList();
            invokes.RemoveAll(i => i.time <= Time.time);
            foreach (InvokeEntry i in due)
            {
                if (i.owner.destroyed) continue;
                MethodInfo m = FindMethod(i.owner.GetType(), i.method);
                if (m == null || m.GetParameters().Length != 0)
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
                else Call(i.owner, m, null);
            }
        }
    }
}
