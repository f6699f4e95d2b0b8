// Stand-in for the Unity engine's player loop (UnityEngine): the host's handle to run frames, scenes and lifecycle messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal const double Epsilon = 1e-6;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, double at, int frame)> invokes = new List<(MonoBehaviour, string, double, int)>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        internal static readonly List<Object> pendingDestroys = new List<Object>();
        internal static readonly List<Action> pendingLoads = new List<Action>();
        internal static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        internal static SceneData building;
        static List<Component> built;
        internal static bool inFrame;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly Assembly engineAssembly = typeof(Object).Assembly;

        public static float FrameStep { get; set; } = 1f / 30f;

        // Raised once a frame just before the OnGUI pass.
        public static event Action BeforeOnGUI;

        public static IEnumerable<GameObject> AllObjects => objects.Where(o => !o.destroyed && !Root(o).isTemplate).ToArray();
        public static IEnumerable<GameObject> RootObjects => objects.Where(o => !o.destroyed && o.transform.parent is null && !o.isTemplate).ToArray();

        static GameObject Root(GameObject o) => o.transform.parent is null ? o : Root(o.transform.parent.gameObject);

        public static void RegisterScene(string name, Action build) => sceneBuilders[name] = build;

        // A message from the device to the active object named objectName, as the phone's host sends
        // one: each behaviour on it with that method gets it, with arg when one is given.
        public static bool HostMessage(string objectName, string method, string arg)
        {
            GameObject go = GameObject.Find(objectName);
            if (go == null) return false;
            MonoBehaviour[] receivers = go.components.OfType<MonoBehaviour>().Where(mb => Method(mb.GetType(), method, arg) != null).ToArray();
            foreach (MonoBehaviour mb in receivers) Send(mb, method, arg);
            return receivers.Length > 0;
        }

        // A prefab asset for scene builders: an object outside every scene that gets no messages
        // and outlives scene loads; Instantiate copies it, active or not as the prefab is.
        public static GameObject Prefab(string name, bool active = true)
        {
            var go = new GameObject(name) { activeSelf = false, isTemplate = true, templateActive = active };
            go.sceneData = SceneManager.dontDestroyScene;
            return go;
        }

        public static void Frame()
        {
            inFrame = true;
            Time.Advance(FrameStep);
            Action[] loads = pendingLoads.ToArray();
            pendingLoads.Clear();
            foreach (Action load in loads) load();
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.onEnabled && !mb.started)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            Collide2D();
            EachStarted("Update");
            foreach (var inv in invokes.ToArray())
            {
                if (inv.frame >= Time.frameCount || Time.now < inv.at - Epsilon) continue;
                invokes.Remove(inv);
                if (!inv.owner.destroyed) Send(inv.owner, inv.method);
            }
            RunCoroutines(false);
            foreach (AsyncOperation op in operations.ToArray())
            {
                if (op.startFrame >= Time.frameCount) continue;
                op.Tick();
                if (!op.isDone) continue;
                operations.Remove(op);
                op.Fire();
            }
            EachStarted("LateUpdate");
            Canvas.ForceUpdateCanvases();
            BeforeOnGUI?.Invoke();
            EachStarted("OnGUI");
            RunCoroutines(true);
            Object[] doomed = pendingDestroys.ToArray();
            pendingDestroys.Clear();
            foreach (Object d in doomed) DestroyNow(d);
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
            inFrame = false;
        }

        public static void Run(float seconds)
        {
            double end = Time.now + seconds - Epsilon;
            while (Time.now < end) Step();
        }

        // A frame, then a moment of real time while requests are out, so that answers from this
        // machine arrive within the game time that a host waits.
        static void Step()
        {
            Frame();
            if (operations.Count > 0) System.Threading.Thread.Sleep(5);
        }

        public static bool RunUntil(Func<bool> condition, float maxSeconds)
        {
            double end = Time.now + maxSeconds - Epsilon;
            while (!condition())
            {
                if (Time.now >= end) return false;
                Step();
            }
            return true;
        }

        // For tests: destroys every object at once, unloads the scenes, drops coroutines and timers,
        // and sets the clock back to 0. Registered scene builders stay.
        public static void Reset()
        {
            foreach (GameObject go in RootObjects) DestroyNow(go);
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            operations.Clear();
            pendingDestroys.Clear();
            pendingLoads.Clear();
            touching.Clear();
            SceneManager.loadedScenes.Clear();
            SceneManager.activeScene = null;
            building = null;
            built = null;
            inFrame = false;
            Time.Reset();
        }

        static void EachStarted(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.onEnabled && mb.started) Send(mb, message);
            }
        }

        // A message takes no argument, or the one it is sent with (each message name has one form).
        static MethodInfo Method(Type type, string name, object arg)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            Type[] args = arg is null ? Type.EmptyTypes : new[] { arg.GetType() };
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
            }
            return methods[(type, name)] = m;
        }

        internal static void Send(MonoBehaviour mb, string message, object arg = null)
        {
            MethodInfo m = Method(mb.GetType(), message, arg);
            if (m == null) return;
            try
            {
                // A message method that is an iterator returning IEnumerator, such as IEnumerator
                // Start, is invoked and its result discarded, so its body never runs; Unity runs
                // such a Start as a coroutine.
                m.Invoke(mb, arg is null ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        // A new component (AddComponent or a copy): serialized engine references are filled, then Awake
        // and OnEnable run; while a scene builder runs, both wait until it returns.
        internal static void Added(Component c, bool fill)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                mb.deferred = true;
            }
            if (building != null)
            {
                built.Add(c);
                return;
            }
            if (fill) Fill(c);
            if (c is MonoBehaviour m)
            {
                m.deferred = false;
                Refresh(m);
            }
        }

        internal static void Build(SceneData scene, Action builder)
        {
            SceneData outerScene = building;
            List<Component> outerBuilt = built;
            building = scene;
            built = new List<Component>();
            try
            {
                builder();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            for (int i = 0; i < built.Count; i++) Fill(built[i]);
            List<Component> list = built;
            building = outerScene;
            built = outerBuilt;
            foreach (Component c in list)
            {
                if (c is MonoBehaviour mb) mb.deferred = false;
            }
            foreach (Component c in list)
            {
                if (c is MonoBehaviour mb) Refresh(mb);
            }
        }

        // Every still-null public or [SerializeField] field of an engine type, declared on a project
        // class, gets a blank placeholder named after the field (a curve gets an empty curve).
        static void Fill(Component c)
        {
            for (Type t = c.GetType(); t != null && t.Assembly != engineAssembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type ft = f.FieldType;
                    bool curve = ft == typeof(AnimationCurve);
                    if (f.IsInitOnly || ft.Assembly != engineAssembly || !(curve || typeof(Object).IsAssignableFrom(ft))) continue;
                    if (!(f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false)) && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (f.GetValue(c) is not null) continue;
                    // A curve the scene didn't set is the plain ramp, as the engine always has one.
                    if (curve) { f.SetValue(c, new AnimationCurve()); continue; }
                    // Unity leaves an unassigned reference field null. Here it gets a fresh
                    // object, such as a new child GameObject named after the field for a
                    // GameObject or component field, so null checks on such fields find a value.
                    Object placeholder = Placeholder(ft, f.Name, c.gameObject);
                    if (placeholder is not null) f.SetValue(c, placeholder);
                }
            }
        }

        static Object Placeholder(Type type, string name, GameObject owner)
        {
            if (type.IsAbstract || type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour))
                return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name);
                go.transform.SetParent(owner.transform, false);
                return type == typeof(GameObject) ? go : go.AddComponent(type);
            }
            if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                return null;
            var asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }

        // Brings the messages of a behaviour in line with its state: Awake the first time its object is
        // active, OnEnable/OnDisable as it turns on/off; coroutines end when the object goes inactive.
        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb.deferred || mb.destroyed) return;
            bool live = !mb.dying && mb.gameObject.activeInHierarchy;
            if (!live)
            {
                foreach (Coroutine c in coroutines)
                {
                    if (ReferenceEquals(c.owner, mb)) c.done = true;
                }
            }
            if (live && !mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
                live = !mb.dying && !mb.destroyed && mb.gameObject.activeInHierarchy;
            }
            bool on = live && mb.enabled;
            if (on && !mb.onEnabled)
            {
                mb.onEnabled = true;
                Send(mb, "OnEnable");
            }
            else if (!on && mb.onEnabled)
            {
                mb.onEnabled = false;
                Send(mb, "OnDisable");
            }
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray()) Refresh(mb);
            foreach (Transform child in go.transform.children.ToArray()) RefreshTree(child.gameObject);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                var tree = new List<GameObject>();
                Collect(go, tree);
                List<MonoBehaviour> mbs = tree.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
                foreach (MonoBehaviour mb in mbs) mb.dying = true;
                foreach (MonoBehaviour mb in mbs) Refresh(mb);
                foreach (MonoBehaviour mb in mbs)
                {
                    if (mb.awoken && !mb.destroyed) Send(mb, "OnDestroy");
                }
                foreach (GameObject g in tree)
                {
                    g.destroyed = true;
                    foreach (Component c in g.components) c.destroyed = true;
                }
                go.transform.Attach(null);
            }
            else if (obj is Component c)
            {
                // A Transform is skipped without any message, where Unity refuses to destroy it
                // and logs an error.
                if (c is Transform) return;
                if (c is MonoBehaviour mb)
                {
                    mb.dying = true;
                    Refresh(mb);
                    if (mb.awoken) Send(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> tree)
        {
            tree.Add(go);
            foreach (Transform child in go.transform.children) Collect(child.gameObject, tree);
        }

        internal static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count > 0) continue;
                    c.done = true;
                    foreach (Coroutine waiter in coroutines.ToArray())
                    {
                        if (waiter.wait != c || waiter.done) continue;
                        waiter.wait = null;
                        Step(waiter);
                    }
                    return;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.wait = y;
                c.frame = Time.frameCount;
                if (y is WaitForSeconds w) c.until = Time.now + w.seconds;
                return;
            }
        }

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || c.owner.dying || !c.owner.gameObject.activeInHierarchy)
                {
                    c.done = true;
                    continue;
                }
                bool ready = endOfFrame ? c.wait is WaitForEndOfFrame
                    : !(c.wait is WaitForEndOfFrame) && c.frame < Time.frameCount && c.wait switch
                    {
                        WaitForSeconds _ => Time.now >= c.until - Epsilon,
                        Coroutine k => k.done,
                        AsyncOperation op => op.isDone,
                        _ => true
                    };
                if (!ready) continue;
                c.wait = null;
                Step(c);
            }
        }
    }
}
