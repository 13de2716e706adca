// Stand-in for the Unity engine: objects, components, the transform hierarchy and Instantiate.
// Destroyed objects compare equal to null, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int lastId;
        internal readonly int id = ++lastId;
        internal bool destroyed;

        public virtual string name { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
        public override int GetHashCode() => id;

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, Quaternion.identity);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null, Quaternion.identity);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, position, rotation);

        /// <summary>
        /// Removes the object at the end of the frame; a GameObject goes with its children.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj)
                Engine.destroyQueue.Add(obj);
        }

        /// <summary>
        /// Removes the object at the end of the first frame that is t seconds of scaled time away.
        /// </summary>
        public static void Destroy(Object obj, float t) => Engine.destroyLater.Add((obj, Time.time + t));

        /// <summary>
        /// Active objects only: GameObjects when asked for them, otherwise the components of that type.
        /// </summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var active = Engine.objects.Where(o => o.activeInHierarchy);
            if (type == typeof(GameObject))
                return active.ToArray();
            return active.SelectMany(o => o.components).Where(type.IsInstanceOfType).ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectsOfType(typeof(T)).FirstOrDefault();

        private static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion rotation) where T : Object
        {
            // Only GameObjects and components can be cloned here, and any other Object type fails
            // the cast, whereas Unity also copies assets such as materials.
            var source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            if (parent)
                copy.transform.SetParentRaw(parent);
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation;
            }
            foreach (var pair in map.Where(p => p.Key is Component))
                CopyFields(pair.Key, pair.Value, map);
            if (copy.activeInHierarchy)
                Engine.Wake(copy);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, active = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.rotation = source.transform.rotation;
            foreach (var component in source.components.Skip(1))
            {
                var added = (Component)Activator.CreateInstance(component.GetType());
                added.gameObject = copy;
                copy.components.Add(added);
                map[component] = added;
            }
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParentRaw(copy.transform);
            return copy;
        }

        /// <summary>
        /// Copies what Unity serializes: for the game's scripts, public and [SerializeField] fields;
        /// for the engine's own components, their plain state. References into the cloned
        /// hierarchy are pointed at the clones.
        /// </summary>
        private static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b)
                ((Behaviour)to).enabled = b.enabled;
            for (var type = from.GetType(); type != typeof(Behaviour) && type != typeof(Component) && type != typeof(Transform); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(field))
                        field.SetValue(to, Remap(field.GetValue(from), map));
        }

        private static bool Serialized(FieldInfo field)
        {
            var type = field.FieldType;
            // Fields of List<T> type or of [Serializable] class type keep the copy's constructed
            // values here, although Unity clones them. Here a struct field needs no
            // [Serializable], and readonly fields are copied too.
            bool plain = type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || type.IsArray;
            if (field.DeclaringType.Assembly == typeof(Object).Assembly)
                return plain;
            return plain && !field.IsNotSerialized && (field.IsPublic || field.IsDefined(typeof(SerializeField)));
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var clone) ? clone : o;
                case Array array:
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++)
                        copy.SetValue(Remap(copy.GetValue(i), map), i);
                    return copy;
                case ValueType when value.GetType().Assembly != typeof(Object).Assembly && !value.GetType().IsPrimitive && !value.GetType().IsEnum:
                    foreach (var field in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
                        field.SetValue(value, Remap(field.GetValue(value), map));
                    return value;
                default:
                    return value;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal string scene;

        public string tag { get; set; } = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            scene = Engine.sceneForNewObjects;
            components.Add(new RectTransform { gameObject = this });
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            if (value && activeInHierarchy)
                Engine.Wake(this);
        }

        public bool CompareTag(string other) => tag == other;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (!Engine.building && activeInHierarchy)
                Engine.Wake(this);
            return component;
        }

        /// <summary>
        /// The first active object with this name.
        /// </summary>
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool CompareTag(string other) => gameObject.CompareTag(other);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    /// <summary>
    /// Keeps the local position and scale; the world position adds the parents' (rotation is not
    /// composed down the hierarchy).
    /// </summary>
    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 lossyScale => parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.position + Vector3.Scale(parentTransform.lossyScale, localPosition);
            set
            {
                if (parentTransform is null)
                {
                    localPosition = value;
                    return;
                }
                var scale = parentTransform.lossyScale;
                var offset = value - parentTransform.position;
                localPosition = new Vector3(offset.x / scale.x, offset.y / scale.y, offset.z / scale.z);
            }
        }

        /// <summary>
        /// Setting the parent keeps the world position.
        /// </summary>
        public Transform parent
        {
            get => parentTransform;
            set
            {
                var world = position;
                SetParentRaw(value);
                position = world;
            }
        }

        internal void SetParentRaw(Transform value)
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Matches only a direct child's exact name, while Unity also accepts a path such as "a/b".
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c.name == childName);
        /// <summary>
        /// Only subtracts the world position, while Unity also undoes rotation and scale.
        /// </summary>
        public Vector3 InverseTransformPoint(Vector3 point) => point - position;
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        /// <summary>
        /// Equal to the local x and y here, while in Unity it is the pivot's offset from the
        /// anchors.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }
}
