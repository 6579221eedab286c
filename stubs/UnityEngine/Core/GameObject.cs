// Stand-in for Unity's UnityEngine.GameObject: components, hierarchy activation, layer/tag, scene membership.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal bool m_IsPrefab;
        internal SceneManagement.SceneData m_Scene;
        /// <summary>
        /// This is a plain field here, so any int is kept. Unity's layer property accepts only 0 to
        /// 31.
        /// </summary>
        public int layer;
        string m_Tag = "Untagged";

        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            m_Name = name ?? "";
            m_Scene = SceneManagement.SceneManager.SceneForNewObject();
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            AttachTransform(MakeTransform(rect ? typeof(RectTransform) : typeof(Transform)));
            EngineLoop.Register(this);
            foreach (var t in components) if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        internal Transform MakeTransform(Type t)
        {
            var prev = Component.s_Constructing;
            Component.s_Constructing = this;
            try { return (Transform)Activator.CreateInstance(t, true); }
            finally { Component.s_Constructing = prev; }
        }
        void AttachTransform(Transform t)
        {
            t.m_GameObject = this;
            m_Transform = t;
            if (m_Components.Count > 0 && m_Components[0] is Transform) m_Components[0] = t; else m_Components.Insert(0, t);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is accepted here. Unity throws when the tag is not defined in the project's
        /// tag list.
        /// </summary>
        public string tag { get { return m_Tag; } set { m_Tag = value; } }

        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                {
                    var g = t.m_GameObject;
                    if (!g.m_ActiveSelf || g.m_IsPrefab || g.m_Destroyed) return false;
                }
                return true;
            }
        }
        internal bool ActiveIgnoringPrefab
        {
            get { for (Transform t = m_Transform; t != null; t = t.m_Parent) if (!t.m_GameObject.m_ActiveSelf) return false; return true; }
        }

        public void SetActive(bool value)
        {
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) EngineLoop.Activate(this); else EngineLoop.Deactivate(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            if (m_Destroyed) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: cannot add component of type " + componentType.Name + " to " + name);
                return null;
            }
            if (componentType == typeof(Transform)) return null;
            if (componentType == typeof(RectTransform))
            {
                if (m_Transform is RectTransform) return null;
                var old = m_Transform;
                var rt = (RectTransform)MakeTransform(typeof(RectTransform));
                rt.TakeOver(old);
                AttachTransform(rt);
                old.m_Destroyed = true;
                return rt;
            }
            var prev = Component.s_Constructing;
            Component.s_Constructing = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(componentType, true); }
            finally { Component.s_Constructing = prev; }
            c.m_GameObject = this;
            m_Components.Add(c);
            if (activeInHierarchy) EngineLoop.ActivateComponent(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (!IsNull(c) && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() { var l = new List<T>(); CollectOwn(typeof(T), l); return l.ToArray(); }

        public T GetComponentInChildren<T>() { var l = new List<T>(); CollectTree(typeof(T), false, l, true); return l.Count > 0 ? l[0] : default(T); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); CollectTree(typeof(T), includeInactive, l, false); return l.ToArray(); }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!t.m_GameObject.ActiveIgnoringPrefab) continue;
                var c = t.m_GameObject.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }

        void CollectOwn<T>(Type type, List<T> into)
        {
            foreach (var c in m_Components) if (!IsNull(c) && type.IsInstanceOfType(c)) into.Add((T)(object)c);
        }
        void CollectTree<T>(Type type, bool includeInactive, List<T> into, bool firstOnly)
        {
            if (!includeInactive && !ActiveIgnoringPrefab) return;
            var stack = new Stack<Transform>();
            stack.Push(m_Transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                var g = t.m_GameObject;
                if (!includeInactive && !g.m_ActiveSelf) continue;
                g.CollectOwn(type, into);
                if (firstOnly && into.Count > 0) return;
                for (int i = t.m_Children.Count - 1; i >= 0; i--) stack.Push(t.m_Children[i]);
            }
        }

        internal override void DestroyNow() { EngineLoop.DestroyGameObject(this); }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }
}
