// A plain stand-in for the Unity engine that lets the game's scripts run here: objects, game objects,
// components, transforms and the MonoBehaviour lifecycle with coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        private string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        static bool Dead(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && Dead(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static void Destroy(Object obj) => EngineHost.Destroy(obj);
        public static T Instantiate<T>(T original) where T : Object => EngineHost.Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => EngineHost.Instantiate(original, parent);
        public static T FindObjectOfType<T>() where T : Object => EngineHost.Find<T>();
        public static T FindFirstObjectByType<T>() where T : Object => EngineHost.Find<T>();
        public static void DontDestroyOnLoad(Object target) => EngineHost.DontDestroyOnLoad(target);
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal SceneData sceneData;
        [NonSerialized] internal bool isPrefab;
        private bool activeFlag = true;

        public Transform transform { get; internal set; }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool placeInScene)
        {
            this.name = name;
            Attach(new Transform());
            if (placeInScene) EngineHost.PlaceRoot(this, null);
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            if (c is Transform t) transform = t;
        }

        public bool activeSelf => activeFlag;
        public bool activeInHierarchy => activeFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public SceneManagement.Scene scene => new SceneManagement.Scene(Root().sceneData);

        internal GameObject Root() => transform.parent == null ? this : transform.parent.gameObject.Root();

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            bool wasActive = activeInHierarchy;
            activeFlag = value;
            if (!EngineHost.IsLive(this)) return;
            if (value && activeInHierarchy) EngineHost.Activate(this);
            else if (!value && wasActive) EngineHost.Deactivate(this);
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }

        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var c in components) if (c is T t) found.Add(t);
            return found.ToArray();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.type == typeof(RectTransform) && !(transform is RectTransform)) EngineHost.MakeRect(this);
                else if (!components.Exists(c => req.type.IsInstanceOfType(c))) AddComponent(req.type);
            }
            if (type == typeof(RectTransform))
            {
                if (!(transform is RectTransform)) EngineHost.MakeRect(this);
                return transform;
            }
            var comp = (Component)Activator.CreateInstance(type, true);
            Attach(comp);
            if (EngineHost.IsLive(this) && activeInHierarchy && comp is Behaviour b) EngineHost.Wake(b);
            return comp;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }

        public T GetComponent<T>() => owner.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            var found = new List<T>();
            GetComponentsInChildren(false, found);
            return found.Count > 0 ? found[0] : default;
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            Collect(transform, includeInactive, result);
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.components) if (c is T found) result.Add(found);
            foreach (Transform child in t) Collect(child, includeInactive, result);
        }
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;
        [NonSerialized] internal bool awoken, running, started;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (!EngineHost.IsLive(gameObject) || !gameObject.activeInHierarchy) return;
                if (value) EngineHost.Wake(this);
                else EngineHost.Sleep(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => EngineHost.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time);
        public void CancelInvoke(string methodName) => EngineHost.CancelInvoke(this, methodName);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        internal float resumeAt;
        internal int yieldedFrame;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => parentTransform;
        public int childCount => children.Count;

        public Vector3 position
        {
            // World position here is the parent's world position plus localPosition, with no
            // parent rotation or scale applied, unlike Unity, which applies both; the setter
            // undoes only that sum.
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            if (parentTransform != null) parentTransform.children.Remove(this);
            else gameObject.sceneData?.roots.Remove(gameObject);
            parentTransform = newParent;
            if (newParent != null) { newParent.children.Add(this); gameObject.sceneData = null; }
            else EngineHost.PlaceRoot(gameObject, null);
            // When worldPositionStays is true, only position is kept, unlike Unity, which also
            // keeps world rotation and scale.
            if (worldPositionStays) position = world;
        }

        public void SetAsLastSibling()
        {
            var list = parentTransform != null ? parentTransform.children : null;
            // A root object is left where it is in this stub, unlike Unity, which moves it to the
            // end of its scene's root list.
            if (list == null) return;
            list.Remove(this);
            list.Add(this);
        }

        public IEnumerator GetEnumerator() => new List<Transform>(children).GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>
        /// In this stub anchoredPosition is just localPosition's x and y, unlike Unity, where it is
        /// measured from the anchors.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>
        /// The rect here is always centred and sized by sizeDelta alone, unlike Unity, where the
        /// pivot places it and the anchors also set its size.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);
    }
}
