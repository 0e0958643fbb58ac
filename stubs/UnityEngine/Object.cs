// Stand-in for UnityEngine's core objects: Object, GameObject, Component and MonoBehaviour, with
// Unity's null check on destroyed objects, Instantiate, Destroy and the Find functions. There is
// no engine loop: the host advances Time and calls the mods.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    /// <summary>
    /// A Unity object. Every live one is kept in Live, which the Find functions read; a destroyed one
    /// compares equal to null, as in Unity.
    /// </summary>
    public class Object : Il2CppObjectBase
    {
        internal static readonly List<Object> Live = new List<Object>();
        private string _name = "";

        public Object() { Live.Add(this); }

        public virtual string name { get => _name; set => _name = value; }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aGone = a is null || a.WasCollected, bGone = b is null || b.WasCollected;
            return aGone || bGone ? aGone && bGone : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        internal static List<T> Alive<T>()
        {
            Live.RemoveAll(o => o.WasCollected);
            return Live.OfType<T>().ToList();
        }

        /// <summary>The live components of type T on active objects.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Alive<T>().Where(o => o is Component c && c.gameObject.activeInHierarchy).ToArray();

        /// <summary>A copy of original, its components' field values and its children, under parent.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
        {
            GameObject copy = original.Copy();
            copy.transform.SetParent(parent, instantiateInWorldSpace);
            return copy;
        }

        /// <summary>Unity waits for the end of the frame; here it is at once.</summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);

        /// <summary>Takes obj off its parent or object and marks it, and all under it, collected.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                go.transform.SetParent(null, false);
                go.Collect();
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                component.WasCollected = true;
            }
            else obj.WasCollected = true;
        }

        internal Object CloneObject()
        {
            var clone = (Object)MemberwiseClone();
            clone.Pointer = NewPointer();
            Live.Add(clone);
            return clone;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        private GameObject() { }

        /// <summary>The first component, a Transform or a RectTransform.</summary>
        public Transform transform => (Transform)components[0];
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        private Component AddComponent(Type type)
        {
            foreach (RequireComponent need in type.GetCustomAttributes<RequireComponent>(true))
                if (GetComponent(need.type) == null) AddComponent(need.type);
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            // A RectTransform takes the plain Transform's place, as in Unity.
            if (component is Transform added && components.Count > 0) added.Replace(transform);
            else components.Add(component);
            return component;
        }

        private Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        internal void CollectComponents<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children) child.gameObject.CollectComponents(found, includeInactive);
        }

        internal GameObject Copy()
        {
            var copy = new GameObject { name = name, _active = _active };
            foreach (Component component in components)
            {
                var clone = (Component)component.CloneObject();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.transform.Detach();
            foreach (Transform child in transform.children)
                child.gameObject.Copy().transform.SetParent(copy.transform, false);
            return copy;
        }

        internal void Collect()
        {
            WasCollected = true;
            foreach (Component component in components) component.WasCollected = true;
            foreach (Transform child in transform.children) child.gameObject.Collect();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        /// <summary>The components of type T on this object and every object under it.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            gameObject.CollectComponents(found, includeInactive);
            return found.ToArray();
        }

        /// <summary>The first component of type T on this object or one above it.</summary>
        public T GetComponentInParent<T>() where T : Component
        {
            for (Transform at = transform; at != null; at = at.parent)
                if (at.GetComponent<T>() is T found) return found;
            return null;
        }
    }

    public class MonoBehaviour : Component { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type type) { this.type = type; }
    }
}
