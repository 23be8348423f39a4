// Stands in for UnityEngine.GameObject: named, tagged, layered holder of components with
// active state and component lookup.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity reports an error when CompareTag or FindGameObjectWithTag is given a tag that is not
    /// defined in its tag list; this stub has no tag list, so CompareTag just gives false and
    /// FindGameObjectWithTag gives null.
    /// </summary>
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal Transform tr;
        /// <summary>Set on prefab handles returned by Resources.Load: Instantiate calls it.</summary>
        [NonSerialized] internal Func<GameObject> builder;
        [NonSerialized] internal bool isAsset;
        /// <summary>Made inside Instantiate: its Awake/OnEnable wait until the whole copy exists.</summary>
        [NonSerialized] internal bool pending;
        [NonSerialized] bool active = true;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            Engine.Register(this);
            tr = new Transform();
            Attach(tr);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(string name, Func<GameObject> builder)
        {
            this.name = name;
            this.builder = builder;
            isAsset = true;
        }

        public Transform transform { get { return tr; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get { return active && !isAsset && (tr.parentT == null || tr.parentT.go.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            Engine.ActiveChanged(this, was);
        }

        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (tr.GetType() == type) return tr;
                var rt = (Transform)Activator.CreateInstance(type, true);
                rt.CopyFrom(tr);
                components[components.IndexOf(tr)] = rt;
                rt.go = this;
                tr.destroyed = true;
                tr = rt;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }

        void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            Engine.ComponentAdded(c);
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject g, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            foreach (var c in g.components) if (c is T t) list.Add(t);
            foreach (var child in g.tr.children) Collect(child.go, includeInactive, list);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = tr; t != null; t = t.parentT)
            {
                if (!t.go.activeInHierarchy) continue;
                var c = t.go.GetComponent<T>();
                if (c != null) return c;
            }
            return default(T);
        }

        /// <summary>Calls the named method on every MonoBehaviour here, enabled or not.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            bool found = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed)
                    found |= value == null ? Engine.Send(mb, methodName) : Engine.Send(mb, methodName, value);
            if (!found) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var g in Engine.LiveObjects()) if (g.tag == tag && g.activeInHierarchy) return g;
            return null;
        }
    }
}
