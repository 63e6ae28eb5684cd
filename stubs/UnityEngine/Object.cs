// Stand-in for Unity's UnityEngine (not Unity itself): the object model the scripts use, with
// GameObjects, components and the transform hierarchy, run by Engine.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        // A destroyed object compares equal to null and is false as a bool, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : base.Equals(other); }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>Clones a prefab: its components with their fields, then Awake on the clone.</summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            // Only a GameObject can be cloned here; a component passed in fails the cast. Only the
            // root's own components are copied and children are not, unlike Unity, which accepts
            // components and clones the whole hierarchy.
            GameObject source = (GameObject)original;
            GameObject copy = new GameObject(source.name + "(Clone)");
            copy.tag = source.tag;
            copy.layer = source.layer;
            // The rotation is ignored here, unlike Unity, which applies it to the clone.
            copy.transform.localPosition = position;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                Component clone = Engine.Construct(c.GetType());
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(clone, f.GetValue(c));
                }
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.AwakeTree();
            return copy;
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object o)
        {
            // Only GameObjects are queued, so destroying a component does nothing here, unlike
            // Unity, which removes that component.
            GameObject go = o as GameObject;
            if (go != null) Engine.destroyQueue.Add(go);
        }

        public static void DontDestroyOnLoad(Object o)
        {
            ((GameObject)o).keepOnLoad = true;
        }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        internal bool keepOnLoad;
        internal readonly bool isPrefab;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool prefab)
        {
            this.name = name;
            isPrefab = prefab;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            if (!prefab) Engine.objects.Add(this);
        }

        public bool activeInHierarchy
        {
            get { return activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) AwakeTree();
        }

        /// <summary>Awake for every component of this object and its children not yet awake.</summary>
        internal void AwakeTree()
        {
            if (isPrefab || !activeInHierarchy) return;
            foreach (Component c in components.ToArray()) c.AwakeOnce();
            foreach (Transform child in transform.children.ToArray()) child.gameObject.AwakeTree();
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            // Components named by [RequireComponent] come first.
            foreach (RequireComponent r in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(r.type) == null) AddComponent(r.type);
            }
            Component c = Engine.Construct(type);
            c.gameObject = this;
            components.Add(c);
            if (!isPrefab && activeInHierarchy) c.AwakeOnce();
            return c;
        }

        internal Component GetComponent(Type type)
        {
            return components.FirstOrDefault(c => type.IsInstanceOfType(c));
        }

        public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }

        /// <summary>This object's components of the type, then its active children's, depth first.</summary>
        public T[] GetComponentsInChildren<T>() where T : class
        {
            List<T> found = new List<T>(components.OfType<T>());
            foreach (Transform child in transform.children)
            {
                if (child.gameObject.activeInHierarchy) found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            }
            return found.ToArray();
        }

        public bool CompareTag(string value) { return tag == value; }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        /// <summary>By name, or by an "A/B/C" path of names up the parents; active objects only.</summary>
        public static GameObject Find(string path)
        {
            string[] names = path.Split('/');
            foreach (GameObject go in Engine.Active())
            {
                Transform t = go.transform;
                int i = names.Length - 1;
                while (i >= 0 && t != null && t.name == names[i]) { t = t.parent; i--; }
                if (i < 0) return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindGameObjectsWithTag(tag).FirstOrDefault(); }
        /// <summary>
        /// A tag that is not defined simply finds nothing here, while Unity throws for it.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.Active().Where(go => go.tag == tag).ToArray(); }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool awoken;
        internal bool started;

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public Transform transform { get { return gameObject.transform; } }
        public Renderer renderer { get { return gameObject.renderer; } }
        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
        public bool CompareTag(string value) { return gameObject.CompareTag(value); }

        internal void AwakeOnce()
        {
            if (awoken) return;
            awoken = true;
            Engine.Invoke(this, "Awake");
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (parentTransform != null) parentTransform.children.Remove(this);
                // The local position is kept, so the world position shifts with the new parent;
                // assigning parent in Unity keeps the world position instead.
                parentTransform = value;
                if (value != null) value.children.Add(this);
            }
        }

        public Vector3 position
        {
            // Sums local positions up the parents and ignores their localScale and rotation,
            // unlike Unity, which scales and rotates each offset by its parent.
            get { return parent == null ? localPosition : parent.position + localPosition; }
        }

        public void Translate(Vector3 translation) { localPosition = localPosition + translation; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public sealed class HideInInspector : Attribute { }
}
