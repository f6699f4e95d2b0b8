// Stand-in for the Unity engine's Object and ScriptableObject (UnityEngine): only the members this project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        static int nextId;
        int id = ++nextId;
        string objectName = "";
        internal bool destroyed;

        public string name
        {
            get { return this is Component c && c.gameObject is not null ? c.gameObject.name : objectName; }
            set
            {
                if (this is Component c && c.gameObject is not null) c.gameObject.name = value;
                else objectName = value;
            }
        }

        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
        public override int GetHashCode() => id;

        public static implicit operator bool(Object o) => o != null;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj)
        {
            if (obj is not null) EngineHost.pendingDestroys.Add(obj);
        }

        /// <summary>
        /// The allowDestroyingAssets flag is ignored here, so any object is destroyed at once.
        /// Unity refuses to destroy an asset unless that flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => EngineHost.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null) return;
            if (go.transform.parent is not null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go.sceneData = SceneManagement.SceneManager.dontDestroyScene;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in EngineHost.AllObjects)
            {
                T c = go.activeInHierarchy ? go.GetComponent<T>() : null;
                if (c is not null) return c;
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
            => Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Clone(original, null, false, position, rotation);

        static T Clone<T>(T original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src is null)
            {
                // An object that is neither a GameObject nor a Component is copied shallowly here,
                // so its lists and other reference fields stay shared with the original. Unity's
                // Instantiate copies serialized data such as lists into the new object.
                Object copy = (Object)original.MemberwiseClone();
                copy.id = ++nextId;
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<Object, Object>();
            var added = new List<Component>();
            GameObject root = CopyTree(src, map, added);
            root.name = src.name + "(Clone)";
            if (src.isTemplate) root.activeSelf = src.templateActive;
            foreach (Component c in added)
            {
                if (c is Transform) continue;
                // Every declared field of each copied component is carried over here, including
                // private fields that are not serialized. Unity's Instantiate copies only
                // serialized fields and leaves the others at their initial values.
                for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(c, CopyValue(f.GetValue(c), map, 0));
                }
            }
            Transform rt = root.transform, st = src.transform;
            bool local = parent is not null && !worldStays;
            rt.localPosition = position ?? (local ? st.localPosition : st.position);
            rt.localRotation = rotation ?? (local ? st.localRotation : st.rotation);
            rt.localScale = st.localScale;
            if (parent is not null) rt.SetParent(parent, worldStays);
            foreach (Component c in added) EngineHost.Added(c, false);
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<Component> added)
        {
            var go = new GameObject(src.name) { layer = src.layer };
            go.activeSelf = src.activeSelf;
            go.transform.CopyLocal(src.transform);
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                var copy = (Component)c.MemberwiseClone();
                copy.ResetClone(go);
                go.components.Add(copy);
                map[c] = copy;
                added.Add(copy);
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject cc = CopyTree(child.gameObject, map, added);
                cc.transform.Attach(go.transform);
            }
            return go;
        }

        internal virtual void ResetClone(GameObject owner)
        {
            id = ++nextId;
            destroyed = false;
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        // Values of cloned fields: references into the original hierarchy go to their copies; lists, arrays
        // and serializable/engine helper objects (events, ...) are copied so the copy shares none of them.
        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v is null || v is string || v is Delegate || v is YieldInstruction || depth > 6) return v;
            if (v is Object o) return map.TryGetValue(o, out Object n) ? n : o;
            Type t = v.GetType();
            if (v is Array a && a.Rank == 1)
            {
                var copy = (Array)a.Clone();
                Type et = t.GetElementType();
                if (!et.IsPrimitive && !et.IsEnum)
                    for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            bool copyable = t.IsClass && (t.Assembly == typeof(Object).Assembly
                || t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace?.StartsWith("System") != true);
            if (!copyable) return v;
            object clone = memberwiseClone.Invoke(v, null);
            for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
            {
                foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(clone, CopyValue(f.GetValue(clone), map, depth + 1));
            }
            return clone;
        }
    }

    public partial class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs here. Unity's CreateInstance also calls Awake and OnEnable on
        /// the new object.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }
}
