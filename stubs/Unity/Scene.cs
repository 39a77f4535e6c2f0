// Unity stand-in: the engine's bookkeeping behind the scene objects: live scripts and their
// messages (Awake, Start, Update, LateUpdate, OnDestroy), coroutines, Invoke, Instantiate and
// Destroy at the end of the frame. The player loop (Player.cs) drives one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Scene
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<KeyValuePair<float, Action>> invokes = new List<KeyValuePair<float, Action>>();
        static readonly List<Object> toDestroy = new List<Object>();

        internal static IEnumerable<GameObject> AllObjects()
        {
            foreach (GameObject root in roots.ToArray())
            {
                foreach (GameObject o in Tree(root)) yield return o;
            }
        }

        internal static IEnumerable<GameObject> Tree(GameObject o)
        {
            yield return o;
            foreach (Transform child in o.transform.children.ToArray())
            {
                foreach (GameObject c in Tree(child.gameObject)) yield return c;
            }
        }

        internal static GameObject FindActive(Transform t, string name)
        {
            if (t.name == name) return t.gameObject;
            foreach (Transform child in t.children.ToArray())
            {
                if (!child.gameObject.activeSelf) continue;
                GameObject found = FindActive(child, name);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>The loaded component type that implements an interface a script asks for.</summary>
        internal static Type Implementation(Type iface)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                Type found = types.FirstOrDefault(t => iface.IsAssignableFrom(t) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract);
                if (found != null) return found;
            }
            throw new ArgumentException("no component implements " + iface);
        }

        internal static void Register(MonoBehaviour mb, bool awake)
        {
            behaviours.Add(mb);
            // Only Awake is sent here; Unity follows Awake with OnEnable for a script that is
            // active and enabled, and this stub never sends OnEnable.
            if (awake) Send(mb, "Awake");
        }

        /// <summary>Calls a message method (any visibility, no parameters); an exception is logged, as the engine does.</summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            MethodInfo m = null;
            for (Type t = mb.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            if (m == null) return;
            try { m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static Object Clone(Object original, Transform parent, Vector3? position)
        {
            GameObject source = original is Component ? ((Component)original).gameObject : (GameObject)original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = CloneTree(source, map, pairs);
            copy.name = source.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> p in pairs) p.Key.CopyTo(p.Value, map);
            if (parent != null)
            {
                copy.transform.parent = parent;
                parent.filledByInstantiate = true;
            }
            else roots.Add(copy);
            if (position.HasValue) copy.transform.position = position.Value;
            foreach (KeyValuePair<Component, Component> p in pairs)
            {
                MonoBehaviour mb = p.Value as MonoBehaviour;
                // Every cloned script gets Awake, even one on an inactive object; Unity calls
                // Awake only once the object is active.
                if (mb != null) Register(mb, true);
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.SetActive(source.activeSelf);
            copy.tag = source.tag;
            map[source] = copy;
            pairs.Add(new KeyValuePair<Component, Component>(source.transform, copy.transform));
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                Component cc = (Component)Activator.CreateInstance(c.GetType());
                cc.Attach(copy);
                copy.components.Add(cc);
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, map, pairs).transform.parent = copy.transform;
            }
            copy.transform.filledByInstantiate = source.transform.filledByInstantiate;
            return copy;
        }

        internal static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null) && !toDestroy.Contains(obj)) toDestroy.Add(obj);
        }

        /// <summary>End of frame: what Destroy named goes, with OnDestroy on its scripts.</summary>
        internal static void FlushDestroyed()
        {
            while (toDestroy.Count > 0)
            {
                Object obj = toDestroy[0];
                toDestroy.RemoveAt(0);
                if (obj.destroyed) continue;
                GameObject go = obj as GameObject;
                if (go != null)
                {
                    foreach (GameObject o in Tree(go).ToList()) Kill(o);
                    if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                    roots.Remove(go);
                }
                else
                {
                    Component c = (Component)obj;
                    c.gameObject.components.Remove(c);
                    KillComponent(c);
                }
            }
        }

        static void Kill(GameObject o)
        {
            foreach (Component c in o.components.ToList()) KillComponent(c);
            o.destroyed = true;
        }

        static void KillComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                behaviours.Remove(mb);
                foreach (Coroutine co in coroutines.Where(co => co.owner == mb)) co.done = true;
                // Only OnDestroy is sent; Unity first sends OnDisable to a script that was active
                // and enabled.
                Send(mb, "OnDestroy");
            }
            c.destroyed = true;
        }

        /// <summary>At quit every script still alive gets OnDestroy.</summary>
        internal static void DestroyAll()
        {
            // At quit this stub sends only OnDestroy; Unity also sends OnApplicationQuit and
            // OnDisable before it.
            foreach (MonoBehaviour mb in behaviours.ToList()) Send(mb, "OnDestroy");
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
        }

        internal static void Frame()
        {
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (!mb.destroyed && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) Send(mb, "Update");
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.done && Ready(c)) Step(c);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (KeyValuePair<float, Action> call in invokes.Where(i => i.Key <= Time.time).ToList())
            {
                invokes.Remove(call);
                call.Value();
            }
            foreach (MonoBehaviour mb in behaviours.ToList())
            {
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled) Send(mb, "LateUpdate");
            }
            FlushDestroyed();
        }

        internal static bool Busy { get { return coroutines.Any(c => !c.done) || invokes.Count > 0; } }

        static bool Ready(Coroutine c)
        {
            object w = c.waitingOn;
            if (w == null) return true;
            if (w is WaitForSeconds) return Time.time >= c.resumeAt;
            if (w is WWW) return ((WWW)w).isDone;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is Coroutine) return ((Coroutine)w).done;
            return true;
        }

        /// <summary>Runs a coroutine on to its next yield; a nested IEnumerator runs inside it.</summary>
        internal static void Step(Coroutine c)
        {
            c.waitingOn = null;
            while (c.stack.Count > 0)
            {
                if (c.done) return;
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (!more)
                {
                    c.stack.Pop();
                    continue;
                }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null)
                {
                    c.stack.Push(nested);
                    continue;
                }
                c.waitingOn = y;
                WaitForSeconds wait = y as WaitForSeconds;
                if (wait != null) c.resumeAt = Time.time + wait.seconds;
                return;
            }
            c.done = true;
        }
    }
}
