// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Transform, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52 }

    public class Object
    {
        private string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object => Scene.Copy(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Scene.Copy(original, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T copy = Scene.Copy(original, null);
            Transform t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (obj != null) Scene.pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj) => Scene.DestroyNow(obj);

        public static T FindObjectOfType<T>() where T : Object =>
            Scene.LiveComponents().Where(c => c.gameObject.activeInHierarchy).OfType<T>().FirstOrDefault();

        internal virtual void OnDestroyed() { }
    }

    public class GameObject : Object
    {
        private bool activeSelfFlag = true;
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;

        /// <summary>
        /// Any string is accepted as a tag in this stub, while Unity throws when the tag is not
        /// defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            Scene.objects.Add(this);
        }

        public bool activeSelf => activeSelfFlag;
        internal void SetActiveSilently(bool value) => activeSelfFlag = value;
        public bool activeInHierarchy => activeSelfFlag && !isAsset && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool InAsset => isAsset || (transform.parent != null && transform.parent.gameObject.InAsset);

        /// <summary>
        /// Turning an object off only clears the flag in this stub, while Unity also calls
        /// OnDisable on the enabled behaviours of the object and of its children that go inactive
        /// with it.
        /// </summary>
        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            activeSelfFlag = value;
            if (value) Scene.Activate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (activeInHierarchy) Scene.Awake(component);
            return component;
        }

        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => transform.GetComponentsInChildren<T>();

        /// <summary>
        /// The name is compared whole here, so a '/' in it only matches an object with exactly that
        /// name, while Unity reads '/' as a path down the hierarchy.
        /// </summary>
        public static GameObject Find(string name) =>
            Scene.objects.FirstOrDefault(o => !o.destroyed && o.name == name && o.activeInHierarchy);

        /// <summary>
        /// A tag that is not defined simply finds nothing and gives null in this stub, where Unity
        /// throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) =>
            Scene.objects.FirstOrDefault(o => !o.destroyed && o.tag == tag && o.activeInHierarchy);

        internal override void OnDestroyed()
        {
            foreach (Transform child in transform.children.ToList()) Scene.DestroyNow(child.gameObject);
            foreach (Component component in components.Where(c => !(c is Transform)).ToList()) Scene.DestroyNow(component);
            transform.destroyed = true;
            transform.SetParent(null);
            Scene.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, List<T> found)
        {
            if (!t.gameObject.activeInHierarchy && !t.gameObject.InAsset) return;
            found.AddRange(t.gameObject.components.Where(c => !c.destroyed).OfType<T>());
            foreach (Transform child in t.children) Collect(child, found);
        }

        internal Component CloneComponent() => (Component)MemberwiseClone();

        internal override void OnDestroyed()
        {
            gameObject.components.Remove(this);
            if (this is MonoBehaviour behaviour)
            {
                if (behaviour.awoken) Scene.Invoke(behaviour, "OnDestroy");
                behaviour.coroutines.Clear();
            }
        }
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        /// <summary>
        /// The setter only stores the flag in this stub, while in Unity enabling or disabling a
        /// MonoBehaviour on an active object also calls its OnEnable or OnDisable.
        /// </summary>
        public bool enabled
        {
            get => enabledFlag;
            set => enabledFlag = value;
        }
    }

    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> routine = new Stack<IEnumerator>();
        internal object waitingFor;
        internal int lastFrame = -1;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal List<Coroutine> coroutines = new List<Coroutine>();

        internal void ResetCoroutines() => coroutines = new List<Coroutine>();

        /// <summary>
        /// This stub makes no check that the object is active, while Unity logs an error and starts
        /// no coroutine when the game object is inactive.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine();
            coroutine.routine.Push(routine);
            coroutines.Add(coroutine);
            Scene.Resume(this, coroutine);
            return coroutine;
        }

        public static void print(object message) => Debug.Log(message);
    }

    public class ScriptableObject : Object { }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Only direct children whose name equals n match here, while Unity's Transform.Find also
        /// takes a '/'-separated path to deeper descendants.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentTransform && !(newParent is null)) return;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
            if (gameObject.activeInHierarchy) Scene.Activate(gameObject);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
            }
        }

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.localToWorldMatrix.MultiplyPoint(localPosition);
            set
            {
                if (parentTransform == null) { localPosition = value; return; }
                Vector3 offset = Quaternion.Inverse(parentTransform.rotation) * (value - parentTransform.position);
                Vector3 s = parentTransform.lossyScale;
                localPosition = new Vector3(offset.x / s.x, offset.y / s.y, offset.z / s.z);
            }
        }

        /// <summary>
        /// Private here, while Unity's Transform.lossyScale is public.
        /// </summary>
        private Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp) => rotation = Quaternion.LookRotation(worldPosition - position, worldUp);

        public void Translate(Vector3 translation) => position += rotation * translation;
    }
}
