// Stand-in for UnityEngine's object model: Object (null after Destroy), GameObject, Component, Behaviour,
// MonoBehaviour (lifecycle messages called by name, coroutines, Invoke) and ScriptableObject. The frame loop
// that drives them is EngineLoop (CoreLoop.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Objects count as null once destroyed, because the == operator, Equals and the bool
    /// conversion check the destroyed flag and not only the reference. Destroy hands the object to
    /// the frame loop, either at once or after a delay, while DestroyImmediate tears it down
    /// straight away; a GameObject takes its children with it, then its own components in reverse
    /// order. Each GameObject keeps its components in a list whose first entry is its Transform,
    /// and lookups, messages and searches walk that list and the transform's children. Instantiate
    /// builds a fresh hierarchy, copies serialized script fields deep and then points references
    /// inside the copy at the cloned objects. Coroutines are stacks of enumerators that the loop
    /// steps in phases until the top one's yield is ready.
    /// </summary>
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
    public enum Space { World = 0, Self = 1 }

    public partial class Object
    {
        private static int s_nextId = 1;
        private int m_instanceId = s_nextId++;
        internal bool m_destroyed;
        internal bool m_pendingDestroy;
        private string m_name;

        public virtual string name { get { return m_name; } set { m_name = value; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return m_instanceId; }

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
        public static bool operator ==(Object a, Object b) { bool an = IsNull(a), bn = IsNull(b); if (an || bn) return an && bn; return ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o) { return o is Object obj ? this == obj : (o == null && IsNull(this)); }
        public override int GetHashCode() { return m_instanceId; }
        public override string ToString() { return (name ?? "") + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (t > 0f) EngineLoop.ScheduleDestroy(obj, t);
            else if (!obj.m_pendingDestroy) { obj.m_pendingDestroy = true; EngineLoop.QueueDestroy(obj); }
        }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) obj.DestroyNow(); }
        /// <summary>
        /// The allowDestroyingAssets flag is ignored in this stub, so an asset is destroyed like
        /// any other object; Unity refuses to destroy an asset unless this flag is true and logs an
        /// error instead.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyImmediate(obj); }
        internal virtual void DestroyNow() { m_destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
                foreach (Component c in go.m_components)
                {
                    if (type.IsInstanceOfType(c) && !(c is Behaviour b && !b.enabled)) found.Add(c);
                }
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            T clone = Instantiate(original);
            Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            if (t != null) t.SetParent(parent, worldPositionStays);
            return clone;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            T clone = Instantiate(original);
            Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return clone;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T clone = Instantiate(original, parent, false);
            Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return clone;
        }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Instantiate<Object>(original, position, rotation); }
        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return GameObject.Clone(go);
            if (original is Component c)
            {
                GameObject clone = GameObject.Clone(c.gameObject);
                return clone.m_components[c.gameObject.m_components.IndexOf(c)];
            }
            Object copy = original.ShallowCopy();
            copy.ResetIdentity();
            copy.name = original.name + "(Clone)";
            return copy;
        }
        internal Object ShallowCopy() { return (Object)MemberwiseClone(); }
        internal void ResetIdentity() { m_instanceId = s_nextId++; m_destroyed = false; m_pendingDestroy = false; }
    }

    public partial class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_dontDestroyOnLoad;
        internal int m_sceneHandle;
        private Transform m_transform;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tag = "Untagged";
            m_sceneHandle = SceneManagement.SceneManager.LoadingSceneHandle;
            m_transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            m_transform.Attach(this);
            m_components.Add(m_transform);
            EngineLoop.Register(this);
            foreach (Type t in components)
            {
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
            }
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is stored in this stub; Unity only accepts layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is stored in this stub; Unity throws when a tag that is not defined in the
        /// project is assigned.
        /// </summary>
        public string tag { get; set; }
        public bool activeSelf { get { return m_activeSelf; } }
        public bool activeInHierarchy { get { return m_activeSelf && !m_destroyed && (m_transform.parent == null || m_transform.parent.gameObject.activeInHierarchy); } }
        public bool isStatic { get; set; }
        public SceneManagement.Scene scene { get { return SceneManagement.SceneManager.GetSceneByHandle(transform.root.gameObject.m_sceneHandle); } }
        public bool CompareTag(string in_tag) { return tag == in_tag; }

        public void SetActive(bool value)
        {
            if (value == m_activeSelf) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now) EngineLoop.ActiveChanged(this, now);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        private readonly System.Collections.Generic.HashSet<Type> m_adding = new System.Collections.Generic.HashSet<Type>();
        /// <summary>
        /// This stub checks neither DisallowMultipleComponent nor whether a Transform is already
        /// present, so a duplicate component gets added; in both cases Unity logs an error and
        /// returns null without adding anything.
        /// </summary>
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) && !(m_transform is RectTransform))
            {
                RectTransform rt = new RectTransform();
                rt.Attach(this);
                rt.CopyFrom(m_transform);
                m_components[0] = rt;
                m_transform = rt;
                return rt;
            }
            // Types whose requirements are being added, so that two components requiring each other are both added once.
            m_adding.Add(type);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && !m_adding.Contains(needed) && GetComponent(needed) == null) AddComponent(needed);
                }
            }
            m_adding.Remove(type);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.name = name;
            c.Attach(this);
            m_components.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type) { foreach (Component c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c; return null; }
        public Component GetComponent(string type) { foreach (Component c in m_components) if (c.GetType().Name == type && !c.m_destroyed) return c; return null; }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { return m_components.Where(c => c is T && !c.m_destroyed).Cast<T>().ToArray(); }
        public Component[] GetComponents(Type type) { return m_components.Where(c => type.IsInstanceOfType(c) && !c.m_destroyed).ToArray(); }
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return GetComponentsInChildren(type, includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> found = new List<Component>();
            CollectInChildren(type, includeInactive, found);
            return found.ToArray();
        }
        private void CollectInChildren(Type type, bool includeInactive, List<Component> found)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(GetComponents(type));
            foreach (Transform child in transform.m_children.ToArray()) child.gameObject.CollectInChildren(type, includeInactive, found);
        }
        public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
        public T GetComponentInParent<T>(bool includeInactive) { return GetComponentsInParent<T>(includeInactive).FirstOrDefault(); }
        public Component GetComponentInParent(Type type) { return GetComponentsInParent(type, false).FirstOrDefault(); }
        public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return GetComponentsInParent(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            List<Component> found = new List<Component>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) found.AddRange(t.gameObject.GetComponents(type));
            }
            return found.ToArray();
        }

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in m_components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb.m_destroyed) received |= EngineLoop.CallMessage(mb, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // The options argument is dropped and every level is sent DontRequireReceiver, so no
            // error is logged when nothing receives the message; Unity logs one when
            // RequireReceiver is given and no receiver is found.
            SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
            foreach (Transform child in transform.m_children.ToArray()) child.gameObject.BroadcastMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // As in BroadcastMessage, options is ignored here, so a missing receiver is never
            // reported; Unity reports it under RequireReceiver.
            for (Transform t = transform; t != null; t = t.parent) t.gameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }

        public static GameObject Find(string in_name)
        {
            if (in_name.Contains("/"))
            {
                string[] parts = in_name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in EngineLoop.AllGameObjects().Where(g => g.transform.parent == null && g.name == parts[0] && g.activeInHierarchy))
                {
                    Transform t = root.transform.Find(parts[1]);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return EngineLoop.AllGameObjects().FirstOrDefault(g => g.name == in_name && g.activeInHierarchy);
        }
        public static GameObject FindWithTag(string in_tag) { return FindGameObjectWithTag(in_tag); }
        public static GameObject FindGameObjectWithTag(string in_tag) { return FindGameObjectsWithTag(in_tag).FirstOrDefault(); }
        public static GameObject[] FindGameObjectsWithTag(string in_tag) { return EngineLoop.AllGameObjects().Where(g => g.tag == in_tag && g.activeInHierarchy).ToArray(); }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            foreach (Transform child in transform.m_children.ToArray()) child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (Component c in m_components.ToArray().Reverse()) c.DestroyComponent(wasActive);
            m_destroyed = true;
            if (transform.parent != null) transform.parent.m_children.Remove(transform);
            EngineLoop.Unregister(this);
        }

        /// <summary>Deep copy of a hierarchy, with references inside it pointed at the copies, as Instantiate does.</summary>
        internal static GameObject Clone(GameObject original)
        {
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(original, null, map);
            clone.name = original.name + "(Clone)";
            foreach (object copy in map.Values)
            {
                if (copy is Component c && !(c is Transform)) RemapFields(c, map);
            }
            foreach (object copy in map.Values)
            {
                if (copy is GameObject g && g.activeInHierarchy) EngineLoop.ActiveChanged(g, true, false);
            }
            return clone;
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            go.m_activeSelf = source.m_activeSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            go.transform.CopyFrom(source.transform);
            if (parent != null) go.transform.SetParentRaw(parent);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (Component c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component copy = (Component)c.ShallowCopy();
                copy.ResetIdentity();
                copy.Attach(go);
                copy.ResetRuntimeState();
                CopyScriptFields(copy);
                go.m_components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.m_children) CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        /// <summary>
        /// As the engine's serializer copies a script: its serialized fields are copied deep (the references to
        /// objects are mapped after), the others start as a new instance has them.
        /// </summary>
        private static void CopyScriptFields(Component copy)
        {
            object fresh = null;
            for (Type t = copy.GetType(); t.Assembly != typeof(Object).Assembly; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic && !f.IsNotSerialized || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType);
                    f.SetValue(copy, serialized ? DeepCopy(f.GetValue(copy)) : f.GetValue(fresh ??= Activator.CreateInstance(copy.GetType(), true)));
                }
            }
        }

        private static bool IsSerializable(Type in_type)
        {
            Type element = in_type.IsArray ? in_type.GetElementType() : in_type.IsGenericType && in_type.GetGenericTypeDefinition() == typeof(List<>) ? in_type.GetGenericArguments()[0] : in_type;
            return element.IsPrimitive || element.IsEnum || element == typeof(string) || element.Assembly == typeof(Object).Assembly || typeof(Object).IsAssignableFrom(element) || element.IsSerializable && !typeof(Delegate).IsAssignableFrom(element) && element.Assembly != typeof(string).Assembly;
        }

        private static object DeepCopy(object in_value)
        {
            if (in_value is Array array)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(DeepCopy(copy.GetValue(i)), i);
                return copy;
            }
            if (in_value is IList list && in_value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(in_value.GetType());
                foreach (object item in list) copy.Add(DeepCopy(item));
                return copy;
            }
            Type type = in_value?.GetType();
            if (type == null || in_value is Object || type.IsValueType || !type.IsSerializable || type.Assembly == typeof(Object).Assembly || type.Assembly == typeof(string).Assembly) return in_value;
            object clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(in_value, null);
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) f.SetValue(clone, DeepCopy(f.GetValue(clone)));
            return clone;
        }

        private static void RemapFields(Component c, Dictionary<object, object> map)
        {
            for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(c);
                    if (value == null) continue;
                    if (value is Object && map.TryGetValue(value, out object mapped)) f.SetValue(c, mapped);
                    else if (value is UnityEngine.Events.UnityEvent ev) f.SetValue(c, ev.CopyFor(map));
                    else if (value is Array arr && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
                    {
                        Array copy = (Array)arr.Clone();
                        for (int i = 0; i < copy.Length; i++) if (copy.GetValue(i) != null && map.TryGetValue(copy.GetValue(i), out object m)) copy.SetValue(m, i);
                        f.SetValue(c, copy);
                    }
                    else if (value is IList list && value.GetType().IsGenericType && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
                    {
                        IList copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list) copy.Add(item != null && map.TryGetValue(item, out object m) ? m : item);
                        f.SetValue(c, copy);
                    }
                }
            }
        }
    }

    public partial class Component : Object
    {
        private GameObject m_gameObject;

        internal virtual void Attach(GameObject go) { m_gameObject = go; }
        internal virtual void ResetRuntimeState() { }
        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject?.transform; } }
        public override string name { get { return m_gameObject != null ? m_gameObject.name : base.name; } set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; } }
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
        public bool CompareTag(string in_tag) { return m_gameObject.CompareTag(in_tag); }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return m_gameObject.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public Component[] GetComponents(Type type) { return m_gameObject.GetComponents(type); }
        public void GetComponents<T>(List<T> results) { m_gameObject.GetComponents(results); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public Component GetComponentInChildren(Type type) { return m_gameObject.GetComponentInChildren(type); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { m_gameObject.GetComponentsInChildren(includeInactive, results); }
        public void GetComponentsInChildren<T>(List<T> results) { m_gameObject.GetComponentsInChildren(results); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_gameObject.GetComponentsInChildren(type, includeInactive); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
        public Component GetComponentInParent(Type type) { return m_gameObject.GetComponentInParent(type); }
        public T[] GetComponentsInParent<T>() { return m_gameObject.GetComponentsInParent<T>(); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return m_gameObject.GetComponentsInParent<T>(includeInactive); }

        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_gameObject.BroadcastMessage(methodName, value, options); }
        public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_gameObject.SendMessageUpwards(methodName, value, options); }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            // Destroying a Transform in this stub destroys its whole GameObject; Unity refuses to
            // destroy a Transform component, logs an error and leaves the object in place.
            if (this is Transform) { m_gameObject.DestroyNow(); return; }
            DestroyComponent(m_gameObject.activeInHierarchy);
            m_gameObject.m_components.Remove(this);
        }

        internal virtual void DestroyComponent(bool in_wasActive) { m_destroyed = true; }
    }

    public partial class Behaviour : Component
    {
        private bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && gameObject != null && gameObject.activeInHierarchy && mb.m_awoken)
                {
                    EngineLoop.CallMessage(mb, value ? "OnEnable" : "OnDisable", null);
                }
            }
        }
        public bool isActiveAndEnabled { get { return m_enabled && gameObject != null && gameObject.activeInHierarchy; } }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;
        internal List<Coroutine> m_coroutines = new List<Coroutine>();
        internal List<EngineLoop.PendingInvoke> m_invokes = new List<EngineLoop.PendingInvoke>();

        public bool useGUILayout { get; set; }

        internal override void ResetRuntimeState()
        {
            m_awoken = false;
            m_started = false;
            m_coroutines = new List<Coroutine>();
            m_invokes = new List<EngineLoop.PendingInvoke>();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            m_coroutines.Add(c);
            c.Step(EngineLoop.Phase.Immediate);
            return c;
        }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = EngineLoop.FindMethod(GetType(), methodName);
            IEnumerator routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value });
            Coroutine c = StartCoroutine(routine);
            if (c != null) c.m_methodName = methodName;
            return c;
        }
        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.Stop(); }
        public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in m_coroutines.ToArray()) if (c.m_root == routine) c.Stop(); }
        public void StopCoroutine(string methodName) { foreach (Coroutine c in m_coroutines.ToArray()) if (c.m_methodName == methodName) c.Stop(); }
        public void StopAllCoroutines() { foreach (Coroutine c in m_coroutines.ToArray()) c.Stop(); }

        public void Invoke(string methodName, float time) { m_invokes.Add(new EngineLoop.PendingInvoke(methodName, Time.time + time, -1f)); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { m_invokes.Add(new EngineLoop.PendingInvoke(methodName, Time.time + time, repeatRate)); }
        public void CancelInvoke() { m_invokes.Clear(); }
        public void CancelInvoke(string methodName) { m_invokes.RemoveAll(i => i.m_method == methodName); }
        public bool IsInvoking() { return m_invokes.Count > 0; }
        public bool IsInvoking(string methodName) { return m_invokes.Any(i => i.m_method == methodName); }

        public static void print(object message) { Debug.Log(message); }

        internal override void DestroyComponent(bool in_wasActive)
        {
            if (in_wasActive && enabled && m_awoken) EngineLoop.CallMessage(this, "OnDisable", null);
            if (m_awoken) EngineLoop.CallMessage(this, "OnDestroy", null);
            m_coroutines.Clear();
            m_invokes.Clear();
            base.DestroyComponent(in_wasActive);
        }
    }

    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            EngineLoop.CallMessage(so, "Awake", null);
            EngineLoop.CallMessage(so, "OnEnable", null);
            return so;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_until;
        public WaitForSecondsRealtime(float time) { m_until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting { get { return Time.realtimeSinceStartup < m_until; } }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return !m_predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;
        public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
        public override bool keepWaiting { get { return m_predicate(); } }
    }

    /// <summary>A running coroutine: a stack of nested enumerators and what the top one waits on.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_root;
        internal string m_methodName;
        private readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        private object m_waitingOn;
        private float m_resumeTime;
        private int m_yieldFrame;
        internal bool m_done;
        /// <summary>The coroutine that waits on this one: as the engine does, it goes on in the step where this one ends.</summary>
        private Coroutine m_waiter;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_root = routine;
            m_stack.Push(routine);
        }

        internal void Stop() { m_done = true; m_owner.m_coroutines.Remove(this); }

        private bool Ready(EngineLoop.Phase phase)
        {
            switch (m_waitingOn)
            {
                case null: return phase == EngineLoop.Phase.Immediate || (phase == EngineLoop.Phase.Update && Time.frameCount > m_yieldFrame);
                case WaitForSeconds _: return phase == EngineLoop.Phase.Update && Time.time >= m_resumeTime;
                case WaitForEndOfFrame _: return phase == EngineLoop.Phase.EndOfFrame;
                // In this stub a WaitForFixedUpdate resumes in the Update phase of the next frame,
                // not after the next physics step as it does in Unity.
                case WaitForFixedUpdate _: return phase == EngineLoop.Phase.Update && Time.frameCount > m_yieldFrame;
                case Coroutine c: return phase == EngineLoop.Phase.Update && c.m_done;
                case AsyncOperation op: return phase == EngineLoop.Phase.Update && op.isDone;
                default: return phase == EngineLoop.Phase.Update && Time.frameCount > m_yieldFrame;
            }
        }

        internal void Step(EngineLoop.Phase phase)
        {
            if (m_done || !Ready(phase)) return;
            while (m_stack.Count > 0)
            {
                IEnumerator top = m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (m_done) return;
                if (!more)
                {
                    m_stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    m_stack.Push(nested);
                    continue;
                }
                m_waitingOn = current;
                if (current is Coroutine inner) inner.m_waiter = this;
                m_yieldFrame = Time.frameCount;
                if (current is WaitForSeconds wait) m_resumeTime = Time.time + wait.m_seconds;
                return;
            }
            m_done = true;
            m_owner.m_coroutines.Remove(this);
            if (m_waiter != null && phase == EngineLoop.Phase.Update) m_waiter.Step(phase);
        }
    }

    /// <summary>A scene load or resource load in progress; done when the frame loop has carried it out.</summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        public bool isDone { get { return m_isDone; } }
        /// <summary>
        /// Progress in this stub only jumps from 0 to 1 on completion; Unity reports intermediate
        /// values while the operation runs.
        /// </summary>
        public float progress { get { return m_isDone ? 1f : 0f; } }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;
        internal void Complete() { m_isDone = true; completed?.Invoke(this); }
    }
}
