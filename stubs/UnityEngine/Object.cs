// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, RectTransform): the hierarchy, active state, components, tags, Find by name, destruction
// (a destroyed object equals null) and Instantiate copying an object with its children and components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name = "";
        internal bool _destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a._destroyed;
            bool bn = ReferenceEquals(b, null) || b._destroyed;
            if (an || bn)
                return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return o is Object obj ? this == obj : (o == null && _destroyed); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static void Destroy(Object obj) { Engine.Destroy(obj, 0.0f); }
        public static void Destroy(Object obj, float t) { Engine.Destroy(obj, t); }
        public static void DontDestroyOnLoad(Object obj) { Engine.KeepOnLoad(obj); }

        public static T Instantiate<T>(T original) where T : Object { return Engine.Clone(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Engine.Clone(original, parent); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Engine.Clone(original, null);
            Transform t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
            t?.SetPositionAndRotation(position, rotation);
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _active = true;
        internal bool _placeholder;
        internal bool _asset;
        internal bool _keep;
        public string tag = "Untagged";

        public GameObject() : this("GameObject") { }
        public GameObject(string name)
        {
            this.name = name;
            // Every object here gets a RectTransform as its transform, where Unity gives a plain
            // Transform. That is why adding a Transform subclass later returns this first
            // component.
            AddComponent<RectTransform>();
            Engine.Register(this);
        }

        public Transform transform { get { return (Transform)_components[0]; } }
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy { get { return _active && !_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public bool CompareTag(string t) { return tag == t; }

        public static GameObject Find(string name)
        {
            // A name containing slashes is matched as one whole name here. Unity treats it as a
            // path down the hierarchy.
            return Engine.AllObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (type.IsSubclassOf(typeof(Transform)) && _components.Count > 0 && _components[0] is RectTransform)
                return _components[0];
            Component c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            c.name = name;
            _components.Add(c);
            if (_placeholder)
                Engine.FillPlaceholders(c, 1);
            Engine.OnAdded(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
                if (c is T t && !c._destroyed)
                    return t;
            // On a placeholder, a missing component is created and returned. Unity would give
            // null.
            if (_placeholder && typeof(Component).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract)
                return (T)(object)AddComponent(typeof(T));
            return default(T);
        }

        // a blank placeholder stands for a hierarchy not here: a blank T is added to it
        public T GetComponentInChildren<T>()
        {
            T found = GetComponentsInChildren<T>().FirstOrDefault();
            if (found == null && _placeholder)
                return GetComponent<T>();
            return found;
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> list = new List<T>();
            Collect(this, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject g, List<T> list)
        {
            foreach (Component c in g._components)
                if (c is T t && !c._destroyed)
                    list.Add(t);
            // Inactive children are walked too. Unity's parameterless GetComponentsInChildren and
            // GetComponentInChildren skip inactive objects.
            foreach (Transform child in g.transform._children.ToList())
                Collect(child.gameObject, list);
        }

        public void SetActive(bool value)
        {
            if (_active == value)
                return;
            bool before = activeInHierarchy;
            _active = value;
            if (before != activeInHierarchy)
                Engine.ActiveChanged(this, value);
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject.transform; } }
        public bool CompareTag(string t) { return _gameObject.tag == t; }
        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }

        public T GetComponentInParent<T>()
        {
            // Inactive parents are searched as well, unlike Unity's default, which skips inactive
            // objects.
            for (Transform t = transform; t != null; t = t.parent)
                foreach (Component c in t.gameObject._components)
                    if (c is T found && !c._destroyed)
                        return found;
            return default(T);
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool _awoken;
        internal bool _started;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                if (_awoken && _gameObject.activeInHierarchy)
                    Engine.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal MonoBehaviour _owner;
        internal float _waitUntil;
        internal Coroutine _waitFor;
        internal bool _done;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
    }

    public class Transform : Component
    {
        Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value); }
        }

        internal Vector3 lossyScale
        {
            get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + _parent.rotation * Vector3.Scale(_parent.lossyScale, localPosition); }
            set
            {
                if (_parent == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 p = Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
                Vector3 s = _parent.lossyScale;
                localPosition = new Vector3(s.x != 0 ? p.x / s.x : 0, s.y != 0 ? p.y / s.y : 0, s.z != 0 ? p.z / s.z : 0);
            }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        // keeps the world position, rotation and scale, as Unity's SetParent does
        public void SetParent(Transform newParent)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            Vector3 s = lossyScale;
            _parent?._children.Remove(this);
            _parent = newParent;
            _parent?._children.Add(this);
            position = p;
            rotation = r;
            Vector3 ps = _parent == null ? Vector3.one : _parent.lossyScale;
            localScale = new Vector3(ps.x != 0 ? s.x / ps.x : s.x, ps.y != 0 ? s.y / ps.y : s.y, ps.z != 0 ? s.z / ps.z : s.z);
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            position = p;
            rotation = r;
        }

        public void LookAt(Transform target) { LookAt(target.position); }
        public void LookAt(Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }
        public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>
        /// The rect starts at 0,0 here. Unity's rect starts at minus the pivot times the size.
        /// </summary>
        public Rect rect { get { return new Rect { width = sizeDelta.x, height = sizeDelta.y }; } }

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        /// <summary>
        /// This is simply localPosition, with no anchors or pivot. Unity measures it from the
        /// anchor reference point.
        /// </summary>
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
    }

    public sealed class HideInInspector : Attribute
    {
    }
}
