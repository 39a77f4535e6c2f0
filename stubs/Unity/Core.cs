// Unity stand-in: the engine's scene objects (Object, GameObject, Component, Transform,
// RectTransform, MonoBehaviour) without rendering. Only the members the project calls are here.
// Transform.Find makes a missing node, as a scene would hold it, except under a transform whose
// children Instantiate made: there it returns null, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName = string.Empty;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Scene.Clone(original, parent, null);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Scene.Clone(original, parent, position);
        }
        public static void Destroy(Object obj) { Scene.Destroy(obj); }
    }

    [AttributeUsage(AttributeTargets.Field)] public class HideInInspectorAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        readonly RectTransform rectTransform;
        bool active = true;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool root)
        {
            this.name = name;
            rectTransform = new RectTransform();
            rectTransform.Attach(this);
            components.Add(rectTransform);
            if (root) Scene.roots.Add(this);
        }

        public Transform transform { get { return rectTransform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        public void SetActive(bool value) { active = value; }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        /// <summary>The component of that type, or a new one: the scene holds every component a script looks up.</summary>
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            if (type.IsInterface) type = Scene.Implementation(type);
            // Unity's GetComponent returns null when nothing matches; here the lookup always
            // yields a component, with an interface resolved through Scene.Implementation.
            return AddComponent(type);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            Component c = (Component)Activator.CreateInstance(type);
            c.Attach(this);
            components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) Scene.Register(mb, true);
            return c;
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject root in Scene.roots.ToArray())
            {
                if (!root.activeInHierarchy) continue;
                GameObject found = Scene.FindActive(root.transform, name);
                if (found != null) return found;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that no object carries gives null here; Unity throws for a tag that is not
            // defined.
            return Scene.AllObjects().FirstOrDefault(o => o.tag == tag && o.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        GameObject owner;
        internal void Attach(GameObject go) { owner = go; }

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }

        /// <summary>What the player's `show` prints for this component; null for nothing.</summary>
        internal virtual string Describe() { return null; }

        /// <summary>Copies the state Instantiate keeps: public and serialized fields of scripts, every
        /// field of the stand-in's own components; events start empty, object references are remapped.</summary>
        internal virtual void CopyTo(Component copy, Dictionary<Object, Object> map)
        {
            bool builtIn = GetType().Assembly == typeof(Component).Assembly;
            for (Type t = GetType(); t != typeof(Component) && t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!builtIn && !f.IsPublic && f.GetCustomAttributes(typeof(SerializeField), false).Length == 0) continue;
                    if (f.IsNotSerialized || typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                    object value = f.GetValue(this);
                    Object unityObject = value as Object;
                    if (!ReferenceEquals(unityObject, null))
                    {
                        Object mapped;
                        f.SetValue(copy, map.TryGetValue(unityObject, out mapped) ? mapped : unityObject);
                    }
                    else if (f.FieldType.IsValueType || f.FieldType == typeof(string) || (f.FieldType.IsArray && typeof(Object).IsAssignableFrom(f.FieldType.GetElementType())))
                    {
                        f.SetValue(copy, value);
                    }
                }
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
        public bool isActiveAndEnabled { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class Collider : Component { }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        /// <summary>Set on a transform that Instantiate put copies under: the lists the scripts fill.</summary>
        internal bool filledByInstantiate;

        public Vector3 localScale = Vector3.one;
        public Vector3 position;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                if (parentTransform != null) parentTransform.children.Remove(this);
                else Scene.roots.Remove(gameObject);
                parentTransform = value;
                if (value != null) value.children.Add(this);
                else Scene.roots.Add(gameObject);
            }
        }

        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// A root always gives 0 here, where Unity gives its place among the scene's roots.
        /// </summary>
        public int GetSiblingIndex() { return parentTransform == null ? 0 : parentTransform.children.IndexOf(this); }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = current.children.FirstOrDefault(c => c.name == part);
                if (next == null)
                {
                    if (current.filledByInstantiate) return null;
                    next = new GameObject(part, false).transform;
                    next.parent = current;
                }
                current = next;
            }
            return current;
        }

        /// <summary>The node at path if it is there; nothing is made (the player's commands use it).</summary>
        internal Transform Lookup(string path)
        {
            Transform current = this;
            foreach (string part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                current = current.children.FirstOrDefault(c => c.name == part);
                if (current == null) return null;
            }
            return current;
        }
    }

    public class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public enum Axis { Horizontal, Vertical }

        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector3 anchoredPosition3D;

        /// <summary>
        /// The size comes from sizeDelta alone; Unity also adds the parent's size scaled by the
        /// anchor spread, so the two agree only when the anchors meet at one point.
        /// </summary>
        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            // sizeDelta takes the size directly; Unity first subtracts the parent's anchor span,
            // which gives the same value only when the anchors coincide.
            if (axis == Axis.Horizontal) sizeDelta = new Vector2(size, sizeDelta.y);
            else sizeDelta = new Vector2(sizeDelta.x, size);
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            // The edge only picks the axis, and inset is ignored; Unity also moves the anchors to
            // that edge and places the rect inset from it.
            SetSizeWithCurrentAnchors(edge == Edge.Left || edge == Edge.Right ? Axis.Horizontal : Axis.Vertical, size);
        }
    }

    public class Coroutine
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal object waitingOn;
        internal float resumeAt;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }
    }

    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine c = new Coroutine(this, routine);
            Scene.coroutines.Add(c);
            Scene.Step(c);
            return c;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in Scene.coroutines.Where(c => c.owner == this && c.routine == routine)) c.done = true;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Scene.coroutines.Where(c => c.owner == this)) c.done = true;
        }

        public void Invoke(string methodName, float time)
        {
            Scene.invokes.Add(new KeyValuePair<float, Action>(Time.time + time, () => Scene.Send(this, methodName)));
        }
    }
}
