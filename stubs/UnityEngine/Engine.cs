// Stand-in for the Unity engine: the player loop. It keeps the live objects, runs the lifecycle
// messages, coroutines, invokes, deferred destroys and scene loads, and offers the host the editor's
// part: registering scene builders, loading the first scene, running frames and pressing input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly object NextFrame = new object();
        static readonly List<Component> pendingAwake = new List<Component>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static string pendingScene;
        static int building;
        internal static bool buildingPrefab;

        internal class PendingInvoke { public MonoBehaviour target; public string method; public float at; }

        /// <summary>Every line the game printed (log and speaker), for tests and the host.</summary>
        public static readonly List<string> Output = new List<string>();
        public static string ActiveScene { get; private set; } = "";
        public static bool QuitRequested { get; internal set; }
        public static float FrameTime = 0.02f;

        internal static void Print(string line) { lock (Output) { Output.Add(line); Console.WriteLine(line); } }

        // ---------- host part ----------
        public static void RegisterScene(string name, Action builder) => scenes[name] = builder;

        /// <summary>Builds a scene at once; fields set by the builder are in place before Awake runs.</summary>
        public static void LoadNow(string name)
        {
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null && go.sceneName != "DontDestroyOnLoad") DestroyNow(go);
            ActiveScene = name;
            Print($"[scene] {name}");
            // With an unknown name the current scene's objects are already destroyed before the
            // error. Unity's LoadScene logs an error and leaves the current scene loaded.
            Build(scenes.TryGetValue(name, out var b) ? b : () => Debug.LogError($"Scene '{name}' couldn't be loaded"));
        }

        /// <summary>Runs a builder with Awake held back until it returns, as a scene loads its fields first.</summary>
        public static void Build(Action builder)
        {
            building++;
            try { builder(); }
            finally { building--; }
            if (building == 0) FlushAwake();
        }

        /// <summary>Creates a prefab asset: not in any scene, never updated, only cloned.</summary>
        public static GameObject Prefab(string name, params Type[] components)
        {
            buildingPrefab = true;
            try { return new GameObject(name, components); }
            finally { buildingPrefab = false; }
        }

        public static void RequestScene(string name) => pendingScene = name;

        /// <summary>Forgets every object, input and output; for tests that start again.</summary>
        public static void Reset()
        {
            // OnDestroy may create objects (a singleton looked up on the way out); they go too.
            for (int i = 0; i < 10 && objects.Count > 0; i++)
                foreach (var go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); pendingAwake.Clear(); destroyQueue.Clear(); invokes.Clear(); Output.Clear();
            pendingScene = null; QuitRequested = false; ActiveScene = "";
            Input.Clear();
            Time.Reset();
            Screen.width = 1920; Screen.height = 1080;
        }

        public static void RunFrames(int n) { for (int i = 0; i < n && !QuitRequested; i++) Frame(); }
        public static void RunSeconds(float s) => RunFrames(Math.Max(1, (int)Math.Ceiling(s / FrameTime - 1e-3)));

        public static void Frame()
        {
            Time.Advance(FrameTime);
            var live = Behaviours();
            foreach (var b in live) if (!b.started && Runs(b)) { b.started = true; Call(b, "Start"); }
            // FixedUpdate runs exactly once per frame with the same delta as Update. Unity runs it
            // at its fixed timestep, zero or more times per frame.
            foreach (var b in live) if (Runs(b) && b.started) Call(b, "FixedUpdate");
            foreach (var b in live) if (Runs(b) && b.started) Call(b, "Update");
            foreach (var b in live)
            {
                if (!Runs(b)) continue;
                foreach (var c in b.routines.ToArray())
                    if (!c.done) c.Step();
                b.routines.RemoveAll(c => c.done);
            }
            foreach (var i in invokes.ToArray())
            {
                if (i.at > Time.time + 1e-4f || !invokes.Contains(i)) continue;
                invokes.Remove(i);
                if (i.target && i.target.isActiveAndEnabled) Invoke(i.target, i.method);
            }
            foreach (var b in live) if (Runs(b) && b.started) Call(b, "LateUpdate");
            foreach (var d in destroyQueue.ToArray())
                if (d.at <= Time.time + 1e-4f) { destroyQueue.Remove(d); DestroyNow(d.obj); }
            Input.EndFrame();
            if (pendingScene != null) { var s = pendingScene; pendingScene = null; LoadNow(s); }
        }

        static List<MonoBehaviour> Behaviours() =>
            objects.Where(g => !g.destroyed).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        static bool Runs(MonoBehaviour b) => !b.destroyed && b.awoken && b.enabled && b.go.activeInHierarchy;

        // ---------- lifecycle ----------
        internal static bool NeedsRect(Type t) =>
            t.Namespace == "UnityEngine.UI" || t.Namespace == "TMPro" || t == typeof(Canvas) || t == typeof(CanvasGroup);

        internal static void Added(Component c)
        {
            if (c.go.IsAsset) return;
            if (building > 0) { pendingAwake.Add(c); return; }
            if (c.go.activeInHierarchy) Awaken(c);
        }

        static void FlushAwake()
        {
            var list = pendingAwake.ToList();
            pendingAwake.Clear();
            foreach (var c in list) if (!c.destroyed && c.go.activeInHierarchy) Awaken(c);
        }

        static void Awaken(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            if (!(c is MonoBehaviour b)) return;
            Call(b, "Awake");
            if (!b.destroyed && b.enabled && b.go.activeInHierarchy) Call(b, "OnEnable");
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
            {
                if (t != go.transform && !t.gameObject.activeSelf) continue;
                foreach (var c in t.gameObject.components.ToArray())
                {
                    if (go.IsAsset || (building > 0 && pendingAwake.Contains(c))) continue;
                    if (nowActive) { if (!c.awoken) Awaken(c); else if (c is MonoBehaviour b && b.enabled) Call(b, "OnEnable"); }
                    else if (c is MonoBehaviour b && b.awoken)
                    {
                        if (b.enabled) Call(b, "OnDisable");
                        b.StopAllCoroutines();
                    }
                }
            }
        }

        internal static void Destroy(Object obj, float t)
        {
            if (ReferenceEquals(obj, null)) return;
            destroyQueue.Add((obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var ch in go.transform.children.ToArray()) DestroyNow(ch.gameObject);
                bool wasActive = go.activeInHierarchy;
                foreach (var c in go.components.ToArray()) DestroyComponent(c, wasActive);
                go.destroyed = true;
                go.transform.parentT?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform here destroys its whole GameObject. Unity refuses and
                // logs an error that a Transform can't be destroyed.
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                DestroyComponent(c, c.go.activeInHierarchy);
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c, bool wasActive)
        {
            if (c is MonoBehaviour b && b.awoken)
            {
                if (wasActive && b.enabled) Call(b, "OnDisable");
                b.StopAllCoroutines();
                Call(b, "OnDestroy");
            }
            c.destroyed = true;
            invokes.RemoveAll(i => ReferenceEquals(i.target, c));
        }

        // ---------- messages ----------
        static MethodInfo Method(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (var k = t; k != null && m == null; k = k.BaseType)
                m = k.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(t, name)] = m;
        }

        internal static void Call(Component c, string name)
        {
            if (Method(c.GetType(), name) == null) return;
            Invoke(c, name);
        }

        internal static object Invoke(Component c, string name)
        {
            var m = Method(c.GetType(), name);
            if (m == null) { Debug.LogError($"Trying to Invoke method: {c.GetType().Name}.{name} couldn't be called."); return null; }
            try
            {
                var r = m.Invoke(c, null);
                if (r is System.Collections.IEnumerator e && c is MonoBehaviour mb && name == "Start") mb.StartCoroutine(e);
                return r;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        internal static void SendMessage(GameObject go, string name)
        {
            foreach (var c in go.components.ToArray()) if (c is MonoBehaviour) Call(c, name);
        }

        // ---------- queries ----------
        internal static IEnumerable<T> Find<T>(bool includeInactive) where T : Object => Find(typeof(T), includeInactive).Cast<T>();
        internal static IEnumerable<Object> Find(Type t, bool includeInactive)
        {
            foreach (var go in objects.ToArray())
            {
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (t == typeof(GameObject)) { yield return go; continue; }
                foreach (var c in go.components)
                    if (t.IsInstanceOfType(c) && !c.destroyed) yield return c;
            }
        }

        // ---------- cloning ----------
        internal static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot, bool worldStays)
        {
            // These assets come back as the same object here. Unity's Instantiate copies any
            // Object, ScriptableObjects included, and appends "(Clone)" to the copy's name.
            if (original is ScriptableObject || original is Sprite || original is AudioClip || original is TextAsset)
                return original;
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>();
            building++;
            GameObject copy;
            try
            {
                copy = CloneTree(srcGo, null, map);
                copy.name = srcGo.name + "(Clone)";
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
                if (parent != null) copy.transform.SetParent(parent, false);
                if (pos.HasValue) copy.transform.position = pos.Value;
                if (rot.HasValue) copy.transform.rotation = rot.Value;
            }
            finally { building--; }
            var mine = pendingAwake.Where(c => c.go.transform.root == copy.transform.root).ToList();
            if (building == 0)
            {
                pendingAwake.RemoveAll(mine.Contains);
                foreach (var c in mine) if (!c.destroyed && c.go.activeInHierarchy) Awaken(c);
            }
            return original is Component oc ? (Object)map[oc] : copy;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, active = src.active };
            map[src] = go;
            if (src.transform is RectTransform) go.EnsureRect();
            map[src.transform] = go.transform;
            var st = src.transform; var dt = go.transform;
            if (parent != null) { dt.parentT = parent; parent.children.Add(dt); }
            dt.localPosition = st.localPosition; dt.localRotation = st.localRotation; dt.localScale = st.localScale;
            if (st is RectTransform sr && dt is RectTransform dr) dr.CopyRect(sr);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = go;
                go.components.Add(n);
                map[c] = n;
                Added(n);
            }
            foreach (var ch in src.transform.children.ToArray()) CloneTree(ch.gameObject, dt, map);
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            bool engineType = src.GetType().Assembly == typeof(Engine).Assembly;
            for (var t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                    // For game types, every public or [SerializeField] field is copied whatever
                    // its type. Unity copies only the types its serializer supports, so a
                    // Dictionary or a class without [Serializable] would not carry over there.
                    if (!engineType && (!serialized || f.IsDefined(typeof(NonSerializedAttribute), true))) continue;
                    if (f.IsInitOnly) continue;
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
            if (src is Behaviour sb) ((Behaviour)dst).enabled = sb.enabled;
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var m)) return m;
            // Only one-dimensional arrays are copied. A List or a [Serializable] class instance is
            // shared by reference between original and clone, whereas Unity gives the clone its
            // own deep copy.
            if (v is Array a && a.Rank == 1 && !(v is byte[]))
            {
                var copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            return v;
        }
    }
}
