// Stand-in for the Unity engine (see README.md): the object model. Objects are plain C# objects;
// game objects hold their components and behaviours get their messages (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy) from the frame loop, as in the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string _name;

        /// <summary>
        /// Set once the object is destroyed: from then on it compares equal to null.
        /// </summary>
        internal bool _destroyed;

        /// <summary>
        /// Destroy was called; the object goes at the end of the frame.
        /// </summary>
        internal bool _destroyQueued;

        public string name
        {
            get => GetName();
            set => SetName(value);
        }

        internal virtual string GetName() => _name;
        internal virtual void SetName(string value) => _name = value;

        private static bool IsAlive(Object o) => o is not null && !o._destroyed;

        /// <summary>
        /// A destroyed object is equal to null, as in the engine.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null) return !IsAlive(b);
            if (b is null) return !IsAlive(a);
            return false;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => IsAlive(o);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && !IsAlive(this);
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>
        /// Destroys the object at the end of the frame: a game object with its components and
        /// children, or one component (not the Transform), or an asset.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!IsAlive(obj) || obj._destroyQueued) return;
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component. Destroy the GameObject instead.");
                return;
            }
            obj._destroyQueued = true;
            Lifecycle.QueueDestroy(obj);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, true);

        private static int _lastEntityId;
        private int _entityId;

        /// <summary>
        /// The object's id, the same for its whole life and different from every other object's.
        /// </summary>
        public EntityId GetEntityId()
        {
            if (_entityId == 0) _entityId = System.Threading.Interlocked.Increment(ref _lastEntityId);
            return new EntityId(_entityId);
        }

        /// <summary>
        /// The copy keeps its local position, rotation and scale under the new parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false);
    }

    /// <summary>
    /// Names one object (see Object.GetEntityId).
    /// </summary>
    public readonly struct EntityId : IEquatable<EntityId>
    {
        private readonly int _id;

        internal EntityId(int id) => _id = id;

        public bool Equals(EntityId other) => _id == other._id;
        public override bool Equals(object obj) => obj is EntityId other && Equals(other);
        public override int GetHashCode() => _id;
        public static bool operator ==(EntityId a, EntityId b) => a._id == b._id;
        public static bool operator !=(EntityId a, EntityId b) => a._id != b._id;
        public override string ToString() => _id.ToString();
    }

    /// <summary>
    /// A data asset (created with new in the stand-in; no messages are sent to it).
    /// </summary>
    public class ScriptableObject : Object
    {
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform();
            t._gameObject = this;
            _components.Add(t);
        }

        public Transform transform => (Transform)_components[0];

        /// <summary>
        /// A game object with a mesh filter holding the built-in mesh of the shape, a mesh renderer
        /// with the built-in default material and the shape's collider (a capsule for the
        /// cylinder). The built-in assets are blank placeholders (see Resources).
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Resources.GetBuiltinResource<Mesh>(type + ".fbx");
            go.AddComponent<MeshRenderer>().sharedMaterial = Resources.GetBuiltinResource<Material>("Default-Material.mat");
            go.AddComponent(type switch
            {
                PrimitiveType.Sphere => typeof(SphereCollider),
                PrimitiveType.Cylinder => typeof(CapsuleCollider),
                _ => typeof(BoxCollider),
            });
            return go;
        }

        public int layer { get; set; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t._parent)
                    if (!t._gameObject._activeSelf) return false;
                return true;
            }
        }

        /// <summary>
        /// Activating wakes (Awake, once) and enables (OnEnable) the behaviours of this object and
        /// of its active children; deactivating disables them (OnDisable).
        /// </summary>
        public void SetActive(bool value)
        {
            if (_destroyed || _activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy)
                Lifecycle.RefreshTree(this);
        }

        internal void SetActiveSilently(bool value) => _activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Adds the components named by [RequireComponent] first. On an active object the new
        /// behaviour gets Awake and OnEnable at once.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (_destroyed) throw new InvalidOperationException("The GameObject has been destroyed.");
            if (componentType == typeof(Transform)) return transform;
            if (componentType == typeof(RectTransform)) return EnsureRectTransform();
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
                throw new ArgumentException($"{componentType} is not a component type that can be added.");

            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var type in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (type != null && GetComponent(type) == null && !type.IsAbstract)
                        AddComponent(type);
                }
            }

            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            if (component is Behaviour behaviour)
                Lifecycle.Refresh(behaviour);
            return component;
        }

        internal void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
            if (component is Behaviour behaviour)
                Lifecycle.Register(behaviour);
        }

        /// <summary>
        /// UI objects have a RectTransform in place of the Transform.
        /// </summary>
        internal RectTransform EnsureRectTransform()
        {
            if (transform is RectTransform existing) return existing;
            var old = transform;
            var rt = new RectTransform();
            rt._gameObject = this;
            rt.CopyLocalFrom(old);
            rt._parent = old._parent;
            if (old._parent != null)
                old._parent._children[old._parent._children.IndexOf(old)] = rt;
            foreach (var child in old._children)
            {
                child._parent = rt;
                rt._children.Add(child);
            }
            old._children.Clear();
            old._parent = null;
            old._destroyed = true;
            _components[0] = rt;
            return rt;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in _components)
                if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() => GetComponent(typeof(T)) is T c ? c : default;

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => _components.Where(c => !c._destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            foreach (var c in Lifecycle.Walk(this, includeInactive))
                if (c is T t) return t;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
            => Lifecycle.Walk(this, includeInactive).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject?.transform;

        internal override string GetName() => _gameObject?.name;

        internal override void SetName(string value)
        {
            if (_gameObject != null) _gameObject.name = value;
        }

        public Component GetComponent(Type type) => _gameObject.GetComponent(type);
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        /// <summary>
        /// Fills the list (cleared first) instead of returning an array.
        /// </summary>
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            result.AddRange(_gameObject.GetComponentsInChildren<T>(includeInactive));
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        internal bool _awoken;
        internal bool _onEnableCalled;
        internal bool _started;

        /// <summary>
        /// Turning it off sends OnDisable, turning it on sends OnEnable (on an active object).
        /// </summary>
        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                Lifecycle.Refresh(this);
            }
        }

        public bool isActiveAndEnabled => !_destroyed && _enabled && _gameObject != null && _gameObject.activeInHierarchy;

        internal void SetEnabledSilently(bool value) => _enabled = value;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    /// <summary>
    /// The behaviours' messages and the end-of-frame destruction, driven by FrameLoop.
    /// </summary>
    internal static class Lifecycle
    {
        private static readonly List<Behaviour> _live = new List<Behaviour>();
        private static readonly List<Object> _toDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new();

        static Lifecycle()
        {
            FrameLoop.Updating += Update;
            FrameLoop.Ending += EndOfFrame;
        }

        internal static void Register(Behaviour b) => _live.Add(b);

        /// <summary>
        /// Brings the behaviour's state in line with its object: Awake on the first activation,
        /// then OnEnable or OnDisable as it becomes enabled or not.
        /// </summary>
        internal static void Refresh(Behaviour b)
        {
            if (b._destroyed || b._gameObject == null) return;
            bool active = b._gameObject.activeInHierarchy;
            if (active && !b._awoken)
            {
                b._awoken = true;
                Send(b, "Awake");
                active = !b._destroyed && b._gameObject.activeInHierarchy;
            }
            bool shouldBeEnabled = active && b.enabled && !b._destroyed;
            if (shouldBeEnabled && !b._onEnableCalled)
            {
                b._onEnableCalled = true;
                Send(b, "OnEnable");
            }
            else if (!shouldBeEnabled)
            {
                Disable(b);
            }
        }

        /// <summary>
        /// Sends OnDisable to a behaviour that had OnEnable.
        /// </summary>
        private static void Disable(Behaviour b)
        {
            if (!b._onEnableCalled) return;
            b._onEnableCalled = false;
            Send(b, "OnDisable");
        }

        internal static void RefreshTree(GameObject go)
        {
            foreach (var c in go._components.ToArray())
                if (c is Behaviour b) Refresh(b);
            foreach (var child in go.transform._children.ToArray())
                RefreshTree(child._gameObject);
        }

        /// <summary>
        /// The components of the object and its descendants, depth first, self first.
        /// </summary>
        internal static IEnumerable<Component> Walk(GameObject go, bool includeInactive)
        {
            if (go._destroyed || (!includeInactive && !go.activeInHierarchy)) yield break;
            foreach (var c in go._components.ToArray())
                if (!c._destroyed) yield return c;
            foreach (var child in go.transform._children.ToArray())
                foreach (var c in Walk(child._gameObject, includeInactive))
                    yield return c;
        }

        private static void Update()
        {
            var behaviours = _live.ToArray();
            foreach (var b in behaviours)
            {
                if (b._onEnableCalled && !b._started && !b._destroyed)
                {
                    b._started = true;
                    Send(b, "Start");
                }
            }
            foreach (var b in behaviours)
                if (b._onEnableCalled && b._started && !b._destroyed) Send(b, "Update");
            foreach (var b in behaviours)
                if (b._onEnableCalled && b._started && !b._destroyed) Send(b, "LateUpdate");
        }

        internal static void QueueDestroy(Object obj) => _toDestroy.Add(obj);

        private static void EndOfFrame()
        {
            while (_toDestroy.Count > 0)
            {
                var due = _toDestroy.ToArray();
                _toDestroy.Clear();
                foreach (var obj in due)
                    if (!obj._destroyed) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Component c:
                    DestroyComponent(c);
                    c._gameObject?._components.Remove(c);
                    break;
                default:
                    obj._destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            var all = Walk(go, true).ToList();
            foreach (var c in all)
                if (c is Behaviour b) Disable(b);
            foreach (var c in all)
                if (c is not Transform) DestroyComponent(c);
            var t = go.transform;
            t._parent?._children.Remove(t);
            t._parent = null;
            MarkTree(t);
        }

        private static void MarkTree(Transform t)
        {
            t._gameObject._destroyed = true;
            t._destroyed = true;
            foreach (var child in t._children)
                MarkTree(child);
        }

        private static void DestroyComponent(Component c)
        {
            if (c._destroyed) return;
            if (c is Behaviour b)
            {
                Disable(b);
                if (b._awoken) Send(b, "OnDestroy");
                _live.Remove(b);
            }
            c._destroyed = true;
        }

        /// <summary>
        /// Sends the message to every live, active and enabled behaviour (OnApplicationQuit).
        /// </summary>
        internal static void Broadcast(string message)
        {
            foreach (var b in _live.ToArray())
                if (b._onEnableCalled && !b._destroyed) Send(b, message);
        }

        /// <summary>
        /// Calls the named method without parameters, public or not, declared on the object's class
        /// or a base class; an exception is logged.
        /// </summary>
        internal static void Send(Object target, string message)
        {
            var method = Find(target.GetType(), message);
            if (method == null) return;
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static MethodInfo Find(Type type, string name)
        {
            lock (_methods)
            {
                if (_methods.TryGetValue((type, name), out var cached)) return cached;
                MethodInfo found = null;
                for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition);
                    if (found != null) break;
                }
                _methods[(type, name)] = found;
                return found;
            }
        }
    }

    /// <summary>
    /// Instantiate: a game object is copied with its children and components; references inside
    /// the copied hierarchy are pointed at the copies.
    /// </summary>
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original is null || original._destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");

            if (original is GameObject || original is Component)
            {
                var sourceObject = original is Component oc ? oc.gameObject : (GameObject)original;
                var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                var copy = CloneTree(sourceObject, map);
                copy.name = sourceObject.name + "(Clone)";
                foreach (var pair in map)
                    if (pair.Value is Component c && c is not Transform) CopyFields(pair.Key, c, map);
                copy.transform.SetParent(parent, worldPositionStays);
                if (copy.activeInHierarchy) Lifecycle.RefreshTree(copy);
                return map[original];
            }

            var asset = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, asset, new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance));
            asset.name = original.name + "(Clone)";
            return asset;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy.layer = source.layer;
            copy.SetActiveSilently(source.activeSelf);
            map[source] = copy;
            var sourceTransform = source.transform;
            var t = sourceTransform is RectTransform ? copy.EnsureRectTransform() : copy.transform;
            t.CopyLocalFrom(sourceTransform);
            map[sourceTransform] = t;
            foreach (var c in source._components)
            {
                if (c is Transform || c._destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)cc).SetEnabledSilently(b.enabled);
                copy.Attach(cc);
                map[c] = cc;
            }
            foreach (var child in sourceTransform._children)
            {
                if (child._destroyed) continue;
                var childCopy = CloneTree(child._gameObject, map);
                childCopy.transform._parent = t;
                t._children.Add(childCopy.transform);
            }
            return copy;
        }

        /// <summary>
        /// Copies the fields the engine would serialize (public or [SerializeField] fields of
        /// serializable types in the game's classes; every field of the engine's own classes).
        /// </summary>
        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (var type = source.GetType(); type != null && type != typeof(Component) && type != typeof(Object)
                 && type != typeof(Behaviour) && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                bool engineType = type.Assembly == typeof(Object).Assembly;
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (NotSerialized(f) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!engineType && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serializable(f.FieldType)))
                        continue;
                    f.SetValue(target, CopyValue(f.GetValue(source), map, 0));
                }
            }
        }

        private static bool NotSerialized(FieldInfo f) => f.IsDefined(typeof(NonSerializedAttribute), false);

        private static bool IsSerializableClass(Type t) => t.IsDefined(typeof(SerializableAttribute), false);

        private static bool Serializable(Type t)
        {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t))
                return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsClass && !t.IsAbstract && IsSerializableClass(t) && t.Assembly != typeof(object).Assembly;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string:
                    return value;
                case Events.UnityEventBase e:
                    // Listeners added from code are not copied, as in the engine.
                    return Activator.CreateInstance(e.GetType(), true);
                case Array array:
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                        copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                    return copy;
                }
            }
            var type = value.GetType();
            if (type.IsValueType) return value;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                    copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                return Activator.CreateInstance(type, value);
            if (depth < 8 && IsSerializableClass(type) && type.Assembly != typeof(object).Assembly
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                var copy = Activator.CreateInstance(type, true);
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!NotSerialized(f) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                            f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1));
                return copy;
            }
            return value;
        }
    }

    /// <summary>
    /// An image asset. The stand-in has no art: sprites are blank placeholders.
    /// </summary>
    public class Sprite : Object
    {
    }

    /// <summary>
    /// No assets ship with the stand-in: a load gives a blank placeholder of the asked type, named
    /// after the path (a component comes on a new game object of its own).
    /// </summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            Object asset = typeof(Component).IsAssignableFrom(typeof(T))
                ? new GameObject(path).AddComponent(typeof(T))
                : (Object)Activator.CreateInstance(typeof(T), nonPublic: true);
            asset.name = path;
            // A loaded asset has been through serialization: its collections exist, empty.
            for (var type = asset.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField));
                    if (serialized && field.GetValue(asset) == null && typeof(IList).IsAssignableFrom(field.FieldType))
                        field.SetValue(asset, field.FieldType.IsArray ? Array.CreateInstance(field.FieldType.GetElementType(), 0) : Activator.CreateInstance(field.FieldType));
                }
            }
            return (T)asset;
        }

        private static readonly Dictionary<(Type, string), Object> _builtin = new Dictionary<(Type, string), Object>();

        /// <summary>
        /// A built-in asset: a blank placeholder of the asked type named after the path, the same
        /// object for every call with the same type and path.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            lock (_builtin)
            {
                if (!_builtin.TryGetValue((typeof(T), path), out var asset) || asset == null)
                {
                    asset = (Object)Activator.CreateInstance(typeof(T), nonPublic: true);
                    asset.name = path;
                    _builtin[(typeof(T), path)] = asset;
                }
                return (T)asset;
            }
        }
    }
}
