// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour). It keeps the rules the game's scripts rely on (active state, messages, destroy at
// the end of the frame, copies of object trees) and draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId = 1;
        private readonly int id = nextId++;
        private string objectName;
        internal bool destroyed;

        // A component's name is its object's name.
        public string name
        {
            get { return this is Component c && c.gameObjectValue != null ? c.gameObjectValue.name : objectName ?? string.Empty; }
            set
            {
                if (this is Component c && c.gameObjectValue != null)
                {
                    c.gameObjectValue.name = value;
                }
                else
                {
                    objectName = value;
                }
            }
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && !IsAlive(this);
        }

        public override int GetHashCode()
        {
            return id;
        }

        private static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (ReferenceEquals(b, null))
            {
                return !IsAlive(a);
            }
            if (ReferenceEquals(a, null))
            {
                return !IsAlive(b);
            }
            return false;
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object o)
        {
            return IsAlive(o);
        }

        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            typeof(Object).GetField("id", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, nextId++);
            return copy;
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (obj)
            {
                Player.DestroyLater(obj, t);
            }
        }

        [Obsolete("use Object.Destroy instead.")]
        public static void DestroyObject(Object obj)
        {
            Destroy(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.ownScene = SceneData.DontDestroy;
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            return FindObjectsOfType(type).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in SceneManager.AllObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                found.AddRange(go.components.Where(c => type.IsInstanceOfType(c) && (!(c is Behaviour b) || b.enabled)));
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Player.Copy(original, null, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Player.Copy(original, parent, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Player.Copy(original, parent, position, rotation);
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        // Objects a scene builder made (and the copies of them): Transform.Find and GetComponent
        // make the blank child or component they look for, since the scenes are not written.
        internal bool sceneMade;
        internal SceneData ownScene;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Unity gives a new GameObject a plain Transform. This stub always attaches a
            // RectTransform, so every object, even a non-UI one, has a RectTransform as its
            // transform.
            Attach(new RectTransform());
            ownScene = Player.SceneForNewObjects();
            Player.Objects.Add(this);
            foreach (Type c in components)
            {
                AddComponent(c);
            }
        }

        internal void Attach(Component c)
        {
            c.gameObjectValue = this;
            components.Add(c);
        }

        public Transform transform
        {
            get { return (Transform)components[0]; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        internal SceneData sceneData
        {
            get { return transform.root.gameObject.ownScene; }
        }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfValue || sceneData == null || !sceneData.Loaded)
                {
                    return false;
                }
                Transform p = transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (destroyed || value == activeSelfValue)
            {
                return;
            }
            bool before = activeInHierarchy;
            if (!value)
            {
                Player.Deactivating(this);
            }
            activeSelfValue = value;
            if (!before && activeInHierarchy)
            {
                Player.Activated(this);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                {
                    if (needed != null && GetComponentHere(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            Player.Added(c);
            return c;
        }

        internal Component GetComponentHere(Type type)
        {
            return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        // An Animator is not made: with one, a UIToggler waits for animation events that nothing
        // plays, so a scene adds one only where the code needs it.
        public Component GetComponent(Type type)
        {
            Component c = GetComponentHere(type);
            // Unity returns null for a component that is missing. On a scene-made object this stub
            // builds the component and wires it instead, so a lookup here never returns null for a
            // concrete, non-Animator component type.
            if (c == null && sceneMade && !destroyed && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Animator))
            {
                c = AddComponent(type);
                Player.Wire(c);
            }
            return c;
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            if (!includeInactive && !activeInHierarchy && sceneData.Loaded)
            {
                return found.ToArray();
            }
            found.AddRange(GetComponents<T>());
            foreach (Transform child in transform)
            {
                found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            }
            return found.ToArray();
        }

        public void SendMessage(string methodName)
        {
            SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (c is MonoBehaviour)
                {
                    received |= Messages.Send(c, methodName, value);
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject root in SceneManager.Roots())
            {
                if (!root.activeInHierarchy)
                {
                    continue;
                }
                if (name.Contains("/"))
                {
                    string first = name.Split('/')[0];
                    if (root.name == first)
                    {
                        Transform t = root.transform.Find(name.Substring(first.Length + 1));
                        if (t != null && t.gameObject.activeInHierarchy)
                        {
                            return t.gameObject;
                        }
                    }
                    continue;
                }
                GameObject found = FindActive(root, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static GameObject FindActive(GameObject go, string name)
        {
            if (!go.activeSelf)
            {
                return null;
            }
            if (go.name == name)
            {
                return go;
            }
            foreach (Transform child in go.transform)
            {
                GameObject found = FindActive(child.gameObject, name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // Unity throws for a tag that is not defined. This stub has no tag list, so an unknown
            // tag only finds no objects.
            return SceneManager.AllObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectValue;
        internal bool awoken;
        internal bool started;
        internal bool enableSent;

        public GameObject gameObject
        {
            get { return gameObjectValue; }
        }

        public Transform transform
        {
            get { return gameObjectValue?.transform; }
        }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public bool CompareTag(string t)
        {
            return gameObject.tag == t;
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void SendMessage(string methodName, object value)
        {
            gameObject.SendMessage(methodName, value);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            gameObject.SendMessage(methodName, value, options);
        }
    }

    public class Behaviour : Component
    {
        private bool enabledValue = true;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                {
                    return;
                }
                enabledValue = value;
                Player.EnabledChanged(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledValue && gameObject != null && gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Player.StartCoroutine(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            return StartCoroutine(methodName, null);
        }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, value == null ? 0 : 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)m.Invoke(this, value == null ? null : new[] { value });
            return Player.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Player.StopCoroutines(this, c => c == routine);
        }

        public void StopCoroutine(string methodName)
        {
            Player.StopCoroutines(this, c => c.MethodName == methodName);
        }

        public void StopAllCoroutines()
        {
            Player.StopCoroutines(this, c => true);
        }
    }

    // Finds the message methods (Awake, Start, Update, ...) of a script by name, whatever their
    // access, as the engine does.
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        public static MethodInfo Find(Type type, string name, int parameters)
        {
            lock (cache)
            {
                if (cache.TryGetValue((type, name, parameters), out MethodInfo found))
                {
                    return found;
                }
                for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition);
                    if (found != null)
                    {
                        break;
                    }
                }
                cache[(type, name, parameters)] = found;
                return found;
            }
        }

        public static bool Send(Component target, string name, object value)
        {
            MethodInfo m = Find(target.GetType(), name, 1) is MethodInfo one && value != null ? one : Find(target.GetType(), name, 0);
            if (m == null)
            {
                m = Find(target.GetType(), name, 1);
                if (m == null)
                {
                    return false;
                }
            }
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            object result = Invoke(target, m, args);
            if (result is IEnumerator routine && target is MonoBehaviour mb)
            {
                Player.StartCoroutine(mb, routine, name);
            }
            return true;
        }

        public static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }
    }
}
