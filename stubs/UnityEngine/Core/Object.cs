// Stand-in for Unity's UnityEngine.Object and ScriptableObject: identity, names, Unity's null rule
// (a destroyed object equals null), Destroy at end of frame, Instantiate as a deep copy of a GameObject tree.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        readonly int m_InstanceID = Interlocked.Increment(ref s_NextId);
        internal bool m_Destroyed;
        internal string m_Name = "";

        public virtual string name { get { return m_Name; } set { m_Name = value ?? ""; } }
        public int GetInstanceID() { return m_InstanceID; }
        public override int GetHashCode() { return m_InstanceID; }
        public override bool Equals(object other)
        {
            var o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return this == o;
        }
        public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        // ---- destruction ----
        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is Transform) { Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the GameObject instead."); return; }
            EngineLoop.QueueDestroy(obj);
        }
        /// Runs OnDisable/OnDestroy as needed and marks the object destroyed.
        internal virtual void DestroyNow() { m_Destroyed = true; }

        /// <summary>
        /// Here the root of the target's hierarchy is moved, whatever level the target sits at.
        /// Unity acts only on root GameObjects, or on components of root GameObjects, and warns for
        /// others.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            if (IsNull(go)) return;
            go.transform.root.gameObject.m_Scene = SceneManagement.SceneManager.DontDestroyScene;
        }

        // ---- instantiation (of a GameObject or a component on one) ----
        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays); }

        static Object Clone(Object original, Transform parent, bool worldSpace)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            // Only a GameObject or a Component can be copied here; any other Object, such as a
            // ScriptableObject, fails this cast. Unity copies those as well.
            GameObject srcGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            EngineLoop.Build(() =>
            {
                GameObject root = CloneTree(srcGo, null, map);
                foreach (var pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component && !(pair.Key is Transform))
                        CopyFields(pair.Key, pair.Value, map, 0);
                root.m_Name = srcGo.m_Name + "(Clone)";
                Transform st = srcGo.transform, rt = root.transform;
                if (worldSpace || parent == null) { rt.position = st.position; rt.rotation = st.rotation; }
                if (parent != null) rt.SetParent(parent, worldSpace);
            });
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(src.m_Name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            Transform st = src.transform, t = go.transform;
            map[st] = t;
            if (parent != null) t.SetParent(parent, false);
            t.CopyLocalFrom(st);
            foreach (var c in src.m_Components)
            {
                if (c is Transform || IsNull(c)) continue;
                // A GameObject holds one renderer: one that a required component already added is reused.
                var nc = c is MeshRenderer && go.GetComponent<MeshRenderer>() != null ? go.GetComponent<MeshRenderer>() : go.AddComponent(c.GetType());
                if (nc != null) map[c] = nc;
            }
            for (int i = 0; i < st.childCount; i++) CloneTree(st.GetChild(i).gameObject, t, map);
            return go;
        }

        // Serialization-like copy: engine stand-in types copy all their fields; project types copy public and
        // [SerializeField] fields, as Unity does. References into the copied tree are remapped.
        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(MonoBehaviour)) continue;
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!engine && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                    object v;
                    if (TryCopyValue(f.FieldType, f.GetValue(src), map, depth, out v)) f.SetValue(dst, v);
                }
            }
        }

        static bool TryCopyValue(Type type, object value, Dictionary<object, object> map, int depth, out object result)
        {
            result = value;
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(type))
            {
                object m;
                if (value != null && map.TryGetValue(value, out m)) result = m;
                return true;
            }
            if (typeof(Delegate).IsAssignableFrom(type) || depth > 7) return false;
            if (type.IsArray)
            {
                if (type.GetArrayRank() != 1) return false;
                Type et = type.GetElementType();
                if (!Copyable(et)) return false;
                if (value == null) return true;
                var a = (Array)value; var na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) { object e; TryCopyValue(et, a.GetValue(i), map, depth + 1, out e); na.SetValue(e, i); }
                result = na; return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = type.GetGenericArguments()[0];
                if (!Copyable(et)) return false;
                if (value == null) return true;
                var l = (IList)value; var nl = (IList)Activator.CreateInstance(type);
                foreach (var x in l) { object e; TryCopyValue(et, x, map, depth + 1, out e); nl.Add(e); }
                result = nl; return true;
            }
            if (!Copyable(type)) return false;
            // A null plain-class field stays null in the copy here. Unity's serializer does not
            // keep null for such fields and gives the copy a new default instance instead.
            if (value == null) return true;
            object copy;
            if (map.TryGetValue(value, out copy)) { result = copy; return true; }
            var vt = value.GetType();
            copy = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(vt, true) : RuntimeHelpers.GetUninitializedObject(vt);
            CopyFields(value, copy, map, depth + 1);
            result = copy; return true;
        }

        static bool Copyable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray || typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Copyable(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t);
        }
    }

    public class ScriptableObject : Object { }
}
