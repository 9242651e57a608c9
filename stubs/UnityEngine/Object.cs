// Stand-in for the Unity engine: objects, components and transforms that keep state in memory.
// Nothing is drawn; see README.md.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Every object joins a shared live list that Resources and Physics scan, and a destroyed
    /// object compares equal to null as in Unity. Destroy acts at once, sending OnDestroy and
    /// removing children and components in the same call, while Unity waits until the end of the
    /// frame. DontDestroyOnLoad does nothing here.
    /// </summary>
    public class Object
    {
        internal static readonly List<Object> s_live = new List<Object>();

        internal bool m_destroyed;

        public string name { get; set; }

        public Object()
        {
            s_live.Add(this);
        }

        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            obj.DestroyNow();
        }

        internal virtual void DestroyNow()
        {
            m_destroyed = true;
            s_live.Remove(this);
        }

        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>
        /// The clone keeps the original's name, while Unity adds a (Clone) suffix.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject clone = original.CloneTree();
            clone.transform.SetParent(parent, false);
            clone.RunAwake();
            return clone;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.m_destroyed;
            bool bNull = ReferenceEquals(b, null) || b.m_destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();

        public Transform transform { get; private set; }
        public int layer { get; set; }

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transform = rect ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            component.name = name;
            m_components.Add(component);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (component is ParticleSystem && GetComponent<ParticleSystemRenderer>() == null)
            {
                AddComponent<ParticleSystemRenderer>();
            }
            Messages.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
            {
                if (c is T found) return found;
            }
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(true);
            return all.Length > 0 ? all[0] : default;
        }

        /// <summary>
        /// includeInactive is ignored because this stub has no active state, so the whole subtree
        /// is always searched.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(transform, result);
            return result.ToArray();
        }

        private static void Collect<T>(Transform t, List<T> result)
        {
            foreach (Component c in t.gameObject.m_components)
            {
                if (c is T found) result.Add(found);
            }
            for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), result);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            for (int i = transform.childCount - 1; i >= 0; i--) transform.GetChild(i).gameObject.DestroyNow();
            foreach (Component c in m_components.ToArray())
            {
                if (!(c is Transform)) c.DestroyNow();
            }
            transform.SetParent(null, true);
            transform.DestroyNow();
            base.DestroyNow();
        }

        internal GameObject CloneTree()
        {
            var clone = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            clone.layer = layer;
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localRotation = transform.localRotation;
            foreach (Component c in m_components)
            {
                if (c is Transform) continue;
                Component copy = c.Copy();
                s_live.Add(copy);
                clone.Attach(copy);
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.CloneTree().transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        internal void RunAwake()
        {
            foreach (Component c in m_components.ToArray()) Messages.Send(c, "Awake");
            for (int i = 0; i < transform.childCount; i++) transform.GetChild(i).gameObject.RunAwake();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            Messages.Send(this, "OnDestroy");
            gameObject?.m_components.Remove(this);
            base.DestroyNow();
        }

        /// <summary>
        /// MemberwiseClone copies every field as it stands, so a reference to another object in the
        /// original tree still points there. Unity instead copies serialized fields and remaps
        /// references within the cloned hierarchy.
        /// </summary>
        internal Component Copy()
        {
            var copy = (Component)MemberwiseClone();
            copy.m_destroyed = false;
            if (copy is MonoBehaviour mb) mb.m_started = false;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled only changes the flag; OnEnable and OnDisable are not sent as in Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_started;
    }

    public class Transform : Component
    {
        private readonly List<Transform> m_children = new List<Transform>();
        private Transform m_parent;

        /// <summary>
        /// These transforms have no scale, so position and rotation combine only parent rotation
        /// and offset.
        /// </summary>
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent => m_parent;

        public Transform root => m_parent == null ? this : m_parent.root;
        public int childCount => m_children.Count;

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.position + m_parent.rotation * localPosition;
            set => localPosition = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Transform GetChild(int index) => m_children[index];

        public int GetSiblingIndex() => m_parent == null ? 0 : m_parent.m_children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (m_parent == null) return;
            m_parent.m_children.Remove(this);
            m_parent.m_children.Insert(Math.Min(Math.Max(index, 0), m_parent.m_children.Count), this);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            m_parent?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }
    }

    public class RectTransform : Transform
    {
    }
}
