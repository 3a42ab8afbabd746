// A stand-in for the Unity engine: objects, components and their hierarchy, with the members that
// the game's scripts and the example host call.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// This is only a flag: with no == of its own here, a destroyed object does not compare
        /// equal to null as it does in Unity.
        /// </summary>
        internal bool destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// Copies a whole object tree with its components' field values; references to objects
        /// inside the tree, and button listeners aimed at them, are pointed at the copies.
        /// </summary>
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            // Only a GameObject can be copied, and passing a component throws here; Unity clones a
            // component's object and gives back the component.
            GameObject copy = CopyTree((GameObject)original, copies);
            copy.name = original.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                if (pair.Key is Component component && !(component is Transform))
                {
                    CopyFields(component, (Component)pair.Value, copies);
                }
            }
            // The rotation argument is ignored, where Unity applies it.
            copy.transform.position = position;
            return copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            copies[source] = copy;
            copies[source.transform] = copy.transform;
            copy.SetActive(source.activeSelf);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.eulerAngles = source.transform.eulerAngles;
            copy.transform.localScale = source.transform.localScale;
            if (source.transform is RectTransform rect)
            {
                ((RectTransform)copy.transform).sizeDelta = rect.sizeDelta;
            }
            foreach (Component component in source.components)
            {
                if (!(component is Transform))
                {
                    copies[component] = copy.AddComponent(component.GetType());
                }
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, copies);
                childCopy.transform.parentTransform = copy.transform;
                copy.transform.children.Add(childCopy.transform);
            }
            return copy;
        }

        static void CopyFields(Component source, Component copy, Dictionary<Object, Object> copies)
        {
            for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
            {
                // Every field is copied, private and non-serialized ones included; Unity copies
                // only serialized fields.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(source);
                    if (value is Object reference && copies.TryGetValue(reference, out Object mapped))
                    {
                        value = mapped;
                    }
                    else if (value is UnityEvent unityEvent)
                    {
                        value = unityEvent.CopyFor(copies);
                    }
                    field.SetValue(copy, value);
                }
            }
        }

        /// <summary>
        /// Takes the object, with its children, out of its scene; any other object, a mesh say, is
        /// only marked destroyed.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!(obj is GameObject gameObject))
            {
                // A component stays in its object's list; Unity removes a destroyed component from
                // its GameObject.
                obj.destroyed = true;
                return;
            }
            Transform parent = gameObject.transform.parentTransform;
            if (parent != null)
            {
                parent.children.Remove(gameObject.transform);
                gameObject.transform.parentTransform = null;
            }
            // Removal happens at once, where Unity waits until the end of the current frame.
            Engine.Remove(gameObject);
            foreach (GameObject removed in gameObject.Tree())
            {
                removed.destroyed = true;
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;

        /// <summary>Active only when its parents are too.</summary>
        public bool activeInHierarchy =>
            activeSelf && (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy);

        /// <summary>Made in the current scene; with typeof(RectTransform) its transform is one.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.Add(this);
            transform = (Transform)AddComponent(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? typeof(RectTransform) : typeof(Transform));
            foreach (Type type in components)
            {
                if (type != typeof(RectTransform))
                {
                    AddComponent(type);
                }
            }
        }

        public void SetActive(bool value)
        {
            // Only the flag changes; Unity also calls OnEnable or OnDisable on the object's
            // behaviours.
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.Add(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>This object and all below it.</summary>
        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (Transform child in transform.children)
            {
                foreach (GameObject below in child.gameObject.Tree())
                {
                    yield return below;
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>Position only moves with the parent: parents are neither turned nor scaled.</summary>
    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 eulerAngles { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public Transform parent => parentTransform;

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        /// <summary>The object keeps its place in the world.</summary>
        public void SetParent(Transform newParent)
        {
            Vector3 keep = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            position = keep;
        }

        /// <summary>The first child of that name, or null.</summary>
        public Transform Find(string childName)
        {
            // Only a plain child name matches; Unity's Find also follows paths such as a/b down
            // the hierarchy.
            return children.Find(child => child.name == childName);
        }

        public Transform FindChild(string childName) => Find(childName);
    }

    /// <summary>
    /// A UI rectangle centred on its local position: offsetMin and offsetMax are its lower left
    /// and upper right corners relative to the parent, and setting one keeps the other.
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);

        public Vector2 offsetMin
        {
            get => (Vector2)localPosition - sizeDelta / 2f;
            set => SetCorners(value, offsetMax);
        }

        public Vector2 offsetMax
        {
            get => (Vector2)localPosition + sizeDelta / 2f;
            set => SetCorners(offsetMin, value);
        }

        void SetCorners(Vector2 min, Vector2 max)
        {
            sizeDelta = max - min;
            Vector2 centre = (min + max) / 2f;
            localPosition = new Vector3(centre.x, centre.y, localPosition.z);
        }
    }
}
