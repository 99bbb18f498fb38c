// Stand-in for Unity's scene graph (UnityEngine.Object, GameObject, Component, Transform, MonoBehaviour):
// objects and components in memory, no renderer, no physics. Only the members UIScrollViewSystem and
// the NGUI stand-ins call, written from those calls; not Unity's code. As in Unity, the scene is static.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string mName;

        public virtual string name
        {
            get { return mName; }
            set { mName = value; }
        }

        // A deep copy of a GameObject (children, components and their field values, active state),
        // at the original's world position, with no parent.
        public static Object Instantiate(Object original)
        {
            // Unlike Unity, the clone's behaviours get no Awake, since components are attached
            // without it, and the member-wise copy is shallow: a field referring to an object
            // inside the original still refers to that original object, where Unity points it at
            // the clone's counterpart.
            GameObject source = (GameObject)original;
            GameObject copy = GameObject.Copy(source, null);
            copy.transform.localPosition = source.transform.position;
            copy.name = source.name + "(Clone)";
            return copy;
        }

        // Runs OnDestroy of the object's behaviours and its children's; they get no more Update.
        public static void Destroy(Object obj)
        {
            // Unity delays destruction to the end of the frame, calls OnDisable first, and
            // afterwards makes the object compare equal to null; this stub runs OnDestroy at once,
            // sends no OnDisable, and the object stays usable.
            GameObject go = (GameObject)obj;
            go.transform.parent = null;
            go.DestroyTree();
        }
    }

    public sealed class GameObject : Object
    {
        private static readonly MethodInfo sClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
        private readonly List<Component> mComponents = new List<Component>();
        private bool mActive = true;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return (Transform)mComponents[0]; } }

        public bool activeInHierarchy
        {
            get { return mActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only the flag changes: Unity also sends OnEnable or OnDisable to the object's
        /// behaviours, which this stub never does.
        /// </summary>
        public void SetActive(bool value)
        {
            mActive = value;
        }

        /// <summary>
        /// Sends Awake only; Unity also sends OnEnable and, before the behaviour's first Update,
        /// Start, neither of which this stub ever sends.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            return (T)Attach((Component)Activator.CreateInstance(typeof(T), true), true);
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (Component component in mComponents)
            {
                if (component is T)
                    return (T)component;
            }
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component component in mComponents)
            {
                if (component.GetType().Name == type)
                    return component;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive) where T : Component
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            T component = GetComponent<T>();
            if (component != null)
                found.Add(component);
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        private Component Attach(Component component, bool awake)
        {
            component.gameObject = this;
            mComponents.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                MonoBehaviour.live.Add(behaviour);
                if (awake)
                    behaviour.Send("Awake");
            }
            return component;
        }

        internal static GameObject Copy(GameObject source, Transform parent)
        {
            GameObject copy = new GameObject(source.name);
            copy.mActive = source.mActive;
            copy.transform.parent = parent;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.localRotation = source.transform.localRotation;
            for (int i = 1; i < source.mComponents.Count; i++)
            {
                copy.Attach((Component)sClone.Invoke(source.mComponents[i], null), false);
            }
            foreach (Transform child in source.transform.children)
            {
                Copy(child.gameObject, copy.transform);
            }
            return copy;
        }

        internal void DestroyTree()
        {
            foreach (Component component in mComponents)
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null && MonoBehaviour.live.Remove(behaviour))
                    behaviour.Send("OnDestroy");
            }
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyTree();
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }
    }

    // Rotation is stored but never applied: positions and scales only.
    public class Transform : Component
    {
        private Transform mParent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; }

        // Setting the parent keeps the world position and the world scale.
        public Transform parent
        {
            get { return mParent; }
            set
            {
                Vector3 worldPosition = position;
                Vector3 worldScale = lossyScale;
                if (mParent != null)
                    mParent.children.Remove(this);
                mParent = value;
                if (mParent != null)
                    mParent.children.Add(this);
                position = worldPosition;
                Vector3 parentScale = mParent == null ? Vector3.one : mParent.lossyScale;
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
        }

        public Vector3 position
        {
            get { return mParent == null ? localPosition : mParent.TransformPoint(localPosition); }
            set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }

        private Vector3 lossyScale
        {
            get
            {
                if (mParent == null)
                    return localScale;
                Vector3 scale = mParent.lossyScale;
                return new Vector3(scale.x * localScale.x, scale.y * localScale.y, scale.z * localScale.z);
            }
        }

        internal Vector3 TransformPoint(Vector3 point)
        {
            Vector3 scale = lossyScale;
            return position + new Vector3(point.x * scale.x, point.y * scale.y, point.z * scale.z);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 scale = lossyScale;
            Vector3 offset = point - position;
            return new Vector3(offset.x / scale.x, offset.y / scale.y, offset.z / scale.z);
        }
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();

        // Plays Unity's part for one frame: Update of each live behaviour whose object is active in the
        // hierarchy, in creation order. Only the example and the tests call it.
        public static void RunFrame()
        {
            foreach (MonoBehaviour behaviour in live.ToArray())
            {
                if (live.Contains(behaviour) && behaviour.gameObject.activeInHierarchy)
                    behaviour.Send("Update");
            }
        }

        internal void Send(string message)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
                method.Invoke(this, null);
        }
    }
}
