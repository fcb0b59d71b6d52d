// Stand-in for the Unity engine: objects, game objects, components and Instantiate/Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string m_Name = "";
        internal bool destroyed;

        public virtual string name { get => m_Name; set => m_Name = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object
        {
            return Clone(original, null, null, null, true);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Clone(original, parent, null, null, false);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Clone(original, null, position, rotation, true);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Clone(original, parent, position, rotation, true);
        }

        /// <summary>
        /// Destroys the object at the end of the frame, or t seconds from now.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj)
            {
                Engine.QueueDestroy(obj, Time.time + t);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // For an object under a parent, this stub marks its root to be kept; Unity applies
            // DontDestroyOnLoad only to root objects, or components on them, and otherwise logs a
            // warning.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.keepOnLoad = true;
            }
        }

        private static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation, bool worldSpace) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Only a GameObject or a Component can be cloned in this stub; Unity's Instantiate
            // also copies other objects, such as a ScriptableObject.
            if (source == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null or not a GameObject or Component.");
            }
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneHierarchy(source, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    Serialization.CopyFields(from, (Component)pair.Value, map);
                }
            }
            copy.name = source.name + "(Clone)";
            Transform t = copy.transform;
            if (parent != null)
            {
                t.SetParent(parent, false);
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (worldSpace && parent == null)
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }
            Engine.Awaken(copy);
            return (T)map[original];
        }

        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform.localPosition, source.transform.localRotation, source.transform.localScale);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.activeFlag = source.activeFlag;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.components)
            {
                if (!(component is Transform))
                {
                    var clone = (Component)Activator.CreateInstance(component.GetType(), true);
                    copy.Attach(clone);
                    map[component] = clone;
                }
            }
            foreach (var child in source.transform.children)
            {
                CloneHierarchy(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true;
        internal bool isPrefab;
        internal bool keepOnLoad;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Vector3.zero, Quaternion.identity, Vector3.one)
        {
        }

        internal GameObject(string name, Vector3 position, Quaternion rotation, Vector3 scale)
        {
            this.name = name;
            transform = new Transform(position, rotation, scale);
            Attach(transform);
            Engine.objects.Add(this);
        }

        /// <summary>
        /// Stand-in only: a prefab asset, kept out of the scene. Its children, parented under it, are part of it.
        /// </summary>
        public static GameObject CreatePrefab(string name)
        {
            return new GameObject(name) { isPrefab = true };
        }

        public Transform transform { get; }
        /// <summary>
        /// Any string is accepted as a tag in this stub; Unity throws when a tag that is not
        /// defined in the project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => activeFlag;
        public bool activeInHierarchy => activeFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public GameObject gameObject => this;

        internal bool inScene => !destroyed && !transform.root.gameObject.isPrefab;

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.m_Type0) == null)
                {
                    AddComponent(required.m_Type0);
                }
            }
            var component = (Component)Activator.CreateInstance(type, true);
            Serialization.InitDefaults(component);
            Attach(component);
            if (inScene && activeInHierarchy && component is MonoBehaviour behaviour)
            {
                Engine.Awaken(behaviour);
            }
            return component;
        }

        internal void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.behaviours.Add(behaviour);
            }
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public void SetActive(bool value)
        {
            if (value == activeFlag)
            {
                return;
            }
            var before = Engine.Hierarchy(this).Where(go => go.activeInHierarchy).ToList();
            activeFlag = value;
            if (inScene)
            {
                Engine.ActiveChanged(before, Engine.Hierarchy(this).Where(go => go.activeInHierarchy).ToList());
            }
        }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.objects.Where(go => go.inScene && go.activeInHierarchy && go.tag == tag).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (value == enabledFlag)
                {
                    return;
                }
                enabledFlag = value;
                if (this is MonoBehaviour behaviour && behaviour.awoken && gameObject.inScene && gameObject.activeInHierarchy)
                {
                    Engine.Send(behaviour, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this);

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var instance = (T)Activator.CreateInstance(typeof(T), true);
            Serialization.InitDefaults(instance);
            return instance;
        }
    }

    public class Transform : Component, IEnumerable
    {
        private Vector3 m_LocalPosition;
        private Quaternion m_LocalRotation;
        private Vector3 m_LocalScale;
        private Transform m_Parent;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            m_LocalPosition = position;
            m_LocalRotation = rotation;
            m_LocalScale = scale;
        }

        public Transform parent { get => m_Parent; set => SetParent(value); }
        public Transform root => m_Parent == null ? this : m_Parent.root;
        public int childCount => children.Count;

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale);

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, point);
            return m_Parent == null ? local : m_Parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 inParent = m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
            Vector3 unrotated = Quaternion.Inverse(m_LocalRotation) * (inParent - m_LocalPosition);
            return new Vector3(unrotated.x / m_LocalScale.x, unrotated.y / m_LocalScale.y, unrotated.z / m_LocalScale.z);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        /// <summary>
        /// Moves in the transform's own axes, as Unity's default Space.Self.
        /// </summary>
        public void Translate(Vector3 translation) => position += rotation * translation;

        public void Rotate(Vector3 eulers) => m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers);

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            m_Parent?.children.Remove(this);
            m_Parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                m_LocalScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
        }

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Every root transform gives 0 in this stub; Unity gives its place among the root objects
        /// of its scene.
        /// </summary>
        public int GetSiblingIndex() => m_Parent == null ? 0 : m_Parent.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is in this stub; Unity moves it among the root
            // objects of its scene.
            if (m_Parent == null)
            {
                return;
            }
            m_Parent.children.Remove(this);
            m_Parent.children.Insert(Math.Clamp(index, 0, m_Parent.children.Count), this);
        }

        /// <summary>
        /// Finds a child by name, or by a path of names separated by '/'.
        /// </summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeReference : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min;
        public readonly float max;

        public RangeAttribute(float min, float max)
        {
            this.min = min;
            this.max = max;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    /// <summary>
    /// Stand-in only: what the editor's inspector does, setting a serialized field (or a serialized
    /// auto-property) by name on a scene object or an asset.
    /// </summary>
    public static class Inspector
    {
        public static T Set<T>(this T target, string fieldName, object value) where T : class
        {
            Serialization.FindField(target.GetType(), fieldName).SetValue(target, value);
            return target;
        }
    }

    internal static class Serialization
    {
        private static readonly Assembly engine = typeof(Object).Assembly;

        internal static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo field = t.GetField(name, flags) ?? t.GetField("<" + name + ">k__BackingField", flags);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(type.Name, name);
        }

        /// <summary>
        /// The fields Unity serializes: the engine's own component state, and the public or
        /// [SerializeField] fields of a script.
        /// </summary>
        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = t.Assembly == engine || (!field.IsInitOnly && !field.Attributes.HasFlag(FieldAttributes.NotSerialized)
                        && (field.IsPublic || field.IsDefined(typeof(SerializeField)) || field.IsDefined(typeof(SerializeReference))));
                    if (serialized)
                    {
                        yield return field;
                    }
                }
            }
        }

        /// <summary>
        /// Unity never leaves a serialized string, list, array or [Serializable] class null.
        /// </summary>
        internal static void InitDefaults(object target)
        {
            foreach (var field in SerializedFields(target.GetType()))
            {
                if (field.GetValue(target) != null)
                {
                    continue;
                }
                Type type = field.FieldType;
                if (type == typeof(string))
                {
                    field.SetValue(target, "");
                }
                else if (type.IsArray)
                {
                    field.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    field.SetValue(target, Activator.CreateInstance(type));
                }
                else if (type.IsClass && type.Attributes.HasFlag(TypeAttributes.Serializable) && !typeof(Object).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    field.SetValue(target, Activator.CreateInstance(type));
                }
            }
        }

        internal static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour behaviour)
            {
                ((Behaviour)to).enabledFlag = behaviour.enabledFlag;
            }
            foreach (var field in SerializedFields(from.GetType()))
            {
                field.SetValue(to, Remap(field.GetValue(from), map));
            }
        }

        /// <summary>
        /// References into the cloned hierarchy point at the clones; lists and arrays are copied.
        /// </summary>
        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out var mapped) ? mapped : o;
            }
            if (value is Array array)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                {
                    copy.Add(Remap(item, map));
                }
                return copy;
            }
            return value;
        }
    }
}
