// Stand-in for UnityEngine's object model (Object, GameObject, Component, Transform, Behaviour,
// MonoBehaviour, scenes). Unity can't be had here; this does the same work in plain .NET. A new
// GameObject is a prefab asset outside any scene; Instantiate puts its copy in the loaded scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }

    public class Object
    {
        /// <summary>Roots of the loaded scene.</summary>
        private static readonly List<GameObject> SceneRoots = new();
        private bool _destroyed;

        public virtual string name { get; set; } = "";

        public static implicit operator bool(Object? target) => target is not null && !target._destroyed;
        public static bool operator ==(Object? a, Object? b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object? a, Object? b) => !(a == b);
        public override bool Equals(object? other) => ReferenceEquals(this, other);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public static void Destroy(Object target)
        {
            // Destruction happens at once here: OnDestroy runs and the object is detached before
            // Destroy returns. Unity defers it to the end of the current frame.
            if (target) target.OnDestroyed();
        }

        private protected virtual void OnDestroyed() => _destroyed = true;

        /// <summary>Copies the hierarchy into the loaded scene, named "X(Clone)", and runs Awake.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var copy = GameObject.Copy(original as GameObject ?? ((Component)(Object)original).gameObject);
            copy.name += "(Clone)";
            SceneRoots.Add(copy);
            foreach (var behaviour in copy.GetComponentsInChildren<MonoBehaviour>()) behaviour.SendMessage("Awake");
            return original is GameObject ? (T)(Object)copy : (T)(Object)copy.GetComponentOfType(original.GetType());
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => SceneRoots.ToArray().SelectMany(root => root.GetComponentsInChildren<T>(findObjectsInactive == FindObjectsInactive.Include)).ToArray();

        internal static bool InScene(GameObject root) => SceneRoots.Contains(root);
        internal static void EnterScene(GameObject root) => SceneRoots.Add(root);
        internal static void LeaveScene(GameObject root) => SceneRoots.Remove(root);
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new();

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public Transform transform => (Transform)_components[0];
        public bool activeSelf { get; private set; } = true;
        public Scene scene => new(InScene(Root()));

        /// <summary>
        /// Only the flag changes here; Unity also runs Awake and OnEnable on first activation and
        /// OnDisable on deactivation.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = Attach((Component)Activator.CreateInstance(type, true)!);
            // Prefab assets don't wake; live objects do.
            if (component is MonoBehaviour behaviour && scene.IsValid()) behaviour.SendMessage("Awake");
            return component;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault()!;
        internal Component GetComponentOfType(Type type) => _components.First(type.IsInstanceOfType);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>Self first, then depth first; inactive objects only with includeInactive.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            void Walk(GameObject node)
            {
                if (!includeInactive && !node.activeSelf) return;
                found.AddRange(node._components.OfType<T>());
                foreach (var child in node.transform.children) Walk(child.gameObject);
            }
            Walk(this);
            return found.ToArray();
        }

        private Component Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
            return component;
        }

        private GameObject Root()
        {
            var node = transform;
            while (node.parent is not null) node = node.parent;
            return node.gameObject;
        }

        internal static GameObject Copy(GameObject source)
        {
            var copy = new GameObject(source.name) { activeSelf = source.activeSelf };
            foreach (var component in source._components.Skip(1)) copy.Attach(component.Clone());
            foreach (var child in source.transform.children) Copy(child.gameObject).transform.SetParent(copy.transform);
            return copy;
        }

        private protected override void OnDestroyed()
        {
            base.OnDestroyed();
            foreach (var component in _components) Destroy(component);
            foreach (var child in transform.children.ToArray()) Destroy(child.gameObject);
            transform.SetParent(null);
            LeaveScene(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; } = null!;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        internal Component Clone() => (Component)MemberwiseClone();
    }

    public sealed class Transform : Component
    {
        private Transform? _parent;
        internal readonly List<Transform> children = new();

        public Transform parent => _parent!;

        public void SetParent(Transform? parent)
        {
            _parent?.children.Remove(this);
            _parent = parent;
            // Unparenting here leaves the object out of the scene roots, so FindObjectsByType
            // stops finding it; in Unity it becomes a root of its scene.
            if (parent is null) return;
            parent.children.Add(this);
            LeaveScene(gameObject);
        }

        /// <summary>
        /// Matches only a direct child's name; Unity's Transform.Find also accepts a path such as
        /// "attach/Point Light".
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(child => child.name == name)!;
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private protected override void OnDestroyed()
        {
            SendMessage("OnDestroy");
            base.OnDestroyed();
        }

        /// <summary>Calls a Unity message such as Awake or OnDestroy, public or not, if the class declares it.</summary>
        public void SendMessage(string methodName)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType!)
                if (type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes) is { } method)
                {
                    method.Invoke(this, null);
                    return;
                }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public readonly struct Scene
    {
        private readonly bool _loaded;

        public Scene(bool loaded) => _loaded = loaded;

        /// <summary>False for prefab assets, true in the loaded scene.</summary>
        public bool IsValid() => _loaded;
    }
}
