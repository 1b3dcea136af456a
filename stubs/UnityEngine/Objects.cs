/*
 * Engine stand-in (UnityEngine): game objects in a hierarchy, their components, copies of them,
 * and a frame loop. A plain stand-in that lets the plug-in's code run without the engine: there
 * is no world space, physics or rendering here, only the state that the code reads and writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>A deep copy of the object, its children and their components, under parent.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            Transform from = original.transform, to = copy.transform;
            to.SetParent(parent, false);
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            foreach (Component c in original.components) copy.Add(c.Clone());
            foreach (Transform child in from.children.ToArray()) Instantiate(child.gameObject, to);
            return copy;
        }

        public override string ToString() => name;
    }

    public sealed class GameObject : Object
    {
        /// <summary>Every game object made, for the frame loop.</summary>
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            All.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>Creates the component and, as the engine does, calls its Awake at once.</summary>
        public T AddComponent<T>() where T : Component => (T)Add((Component)Activator.CreateInstance(typeof(T), true));

        internal Component Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            (c as MonoBehaviour)?.Message("Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeSelf) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>The component's copy for Instantiate; a component that holds mutable objects copies them.</summary>
        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Calls the script's own method of that name (Awake, LateUpdate), if it has one.</summary>
        internal void Message(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
    }

    public class ScriptableObject : Object { }

    /// <summary>A plain stand-in: it keeps the hierarchy and the local placement, with no world space.</summary>
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }
    }

    public static class Time
    {
        public static float time { get; private set; }

        /// <summary>
        /// Stand-in only: runs one frame of deltaTime seconds as the engine's loop does: the clock
        /// moves on, every enabled animator on an active object advances, then every enabled script
        /// on an active object gets its LateUpdate.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            time += deltaTime;
            foreach (Animator a in Live<Animator>()) a.Update(deltaTime);
            foreach (MonoBehaviour m in Live<MonoBehaviour>())
                if (m.enabled && m.gameObject.activeInHierarchy) m.Message("LateUpdate");
        }

        private static T[] Live<T>() where T : Behaviour =>
            GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).Where(b => b.enabled).ToArray();
    }
}
