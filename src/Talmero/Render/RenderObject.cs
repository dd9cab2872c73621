/*
 * Defines the base node of a render scene graph: each node holds a name, visibility, layer, a
 * local position, rotation and scale, an owned list of child nodes and a list of materials.
 * Setters store the new value and hand it to a per-property callback through EventDispatcher, so
 * code holding those callbacks can mirror each change. World transforms are not stored; they are
 * recomputed on demand by walking up the parent chain, and world setters convert back into local
 * values relative to the current parent. Reparenting, destruction and placeholder swapping keep
 * the parent's child list and the handler's root list consistent with each node's parent
 * reference.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using Talmero.Core;

namespace Talmero.Render;

public abstract class RenderObject
{
    /// <summary>
    /// Material list whose CollectionChanged event is exposed as MaterialChanged, so subscribers
    /// attach directly to the list's own change notifications.
    /// </summary>
    private readonly TalmeroObservableList<MaterialObject> _materials = new();

    /// <summary>
    /// Children in insertion order, owned by this node and changed only through AddChild,
    /// RemoveChild and Swap, while each child's _parent points back here.
    /// </summary>
    private readonly List<RenderObject> _children;

    /// <summary>
    /// Set by DisposeEventCall; searches and traversals skip nodes with this flag, and SetParent
    /// refuses a disposed parent.
    /// </summary>
    private bool _disposed;

    private RenderObject _parent;

    /// <summary>
    /// Invoked after a successful SetParent, unless withCb is false, with the new parent, the old
    /// parent, and the local position and rotation captured before the world pose was restored.
    /// </summary>
    public Action<RenderObject, RenderObject, Vector3d, Quaterniond> parentCb;

    /// <summary>
    /// Raised once when disposal completes and then cleared, so its handlers never fire twice.
    /// </summary>
    public event Action<RenderObject> disposeEvent;

    private string _name;

    private int _layer;

    private bool _visible = true;

    /// <summary>
    /// These three are called with the new value by SetProperty only when the value actually
    /// changes.
    /// </summary>
    internal Action<string> nameCb;

    internal Action<bool> visibleCb;

    internal Action<int> layerCb;

    private Vector3d _position;

    private Quaterniond _rotation;

    private Vector3d _scale;

    /// <summary>
    /// These three are called by the local transform setters on every assignment, including
    /// assignments made by the world-space setters after converting to local.
    /// </summary>
    internal Action<Vector3d> positionCb;

    internal Action<Quaterniond> rotationCb;

    internal Action<Vector3d> scaleCb;

    protected abstract void DisposeImpl();

    public int MaterialCount => _materials.Count;

    /// <summary>
    /// Forwards subscriptions to the material list, so no handler is stored on the node itself.
    /// </summary>
    public event EventHandler<CollectionChangedEventArgs<MaterialObject>> MaterialChanged
    {
        add
        {
            _materials.CollectionChanged += value;
        }
        remove
        {
            _materials.CollectionChanged -= value;
        }
    }

    public bool Disposed { get => _disposed; }

    /// <summary>
    /// Assigned only from inside the assembly; SetParent requires a parent with the same handler,
    /// and parentless nodes are tracked in this handler's rootList.
    /// </summary>
    public RenderHandler Handler { get; internal set; }

    public RenderObject Parent
    {
        get => _parent;
        set => SetParent(value);
    }

    /// <summary>
    /// Validates the new parent, detaches from the old one, attaches to the new one and, when
    /// stayWorldPosition is true, rewrites the local position and rotation so the world pose is
    /// unchanged; scale keeps its local value. A rejected parent logs a warning and leaves the node
    /// untouched. Example: a node at local (1,0,0) under a parent at (10,0,0) sits at world
    /// (11,0,0); moving it to the root sets its local position to (11,0,0).
    /// </summary>
    public void SetParent(RenderObject parent, bool stayWorldPosition = true, bool withCb = true)
    {
        if (parent == _parent)
        {
            return;
        }

        if (parent == this)
        {
            TalmeroDebug.LogWarning($"SetParent: Cannot set self as parent for node {Name}.");
            return;
        }

        if (parent != null)
        {
            if (Handler != parent.Handler)
            {
                TalmeroDebug.LogWarning($"SetParent: Cannot set parent {parent.Name} from different handler for node {Name}.");
                return;
            }

            if (parent._disposed)
            {
                TalmeroDebug.LogWarning($"SetParent: Cannot set disposed parent {parent.Name} for node {Name}.");
                return;
            }

            // Rejects a parent lying inside this node's own subtree; for A above B above C,
            // A.SetParent(C) would make A its own ancestor.
            if (IsAncestorOf(parent))
            {
                TalmeroDebug.LogWarning($"SetParent: Cannot set {parent.Name} as parent of {Name} - would create circular reference.");
                return;
            }
        }

        // Store world transform before reparenting
        Vector3d worldPosition = Vector3d.Zero;
        Quaterniond worldRotation = Quaterniond.Identity;
        // The world pose must be read now, while GetWorldPosition still walks through the old
        // parent chain.
        if (stayWorldPosition)
        {
            worldPosition = GetWorldPosition();
            worldRotation = GetWorldRotation();
        }

        // Remove from current parent
        if (_parent != null)
        {
            // Detaching first means the old parent's child list never holds a node whose _parent
            // points elsewhere.
            _parent.RemoveChild(this);
        }

        RenderObject oldParent = _parent;
        _parent = parent;
        // Add to new parent
        if (parent != null)
        {
            // AddChild fails only if the node is already listed; the old parent is then restored
            // and the node re-added at the end of its child list, and no callback fires.
            if (!parent.AddChild(this))
            {
                _parent = oldParent;
                if (oldParent != null)
                {
                    oldParent.AddChild(this);
                }
                return;
            }
        }

        // Captured before the world restore so parentCb receives the local values the node had
        // under the old parent.
        Vector3d oldPosition = _position;
        Quaterniond oldRotation = _rotation;
        // Restore world position by adjusting local position
        if (stayWorldPosition)
        {
            // With the new parent in place, these convert the saved world pose into local values,
            // firing positionCb and rotationCb.
            SetWorldPosition(worldPosition);
            SetWorldRotation(worldRotation);
        }

        if (Handler != null)
        {
            // The root list mirrors parentless nodes: a node losing its parent is added once, a
            // root gaining a parent is removed, and parent-to-parent moves leave it unchanged.
            if (oldParent != null && parent == null)
            {
                // Moving to root level - add to the handler's root list
                if (!Handler.rootList.Contains(this))
                {
                    Handler.rootList.Add(this);
                }
            }
            else if (oldParent == null && parent != null)
            {
                // Moving from root level - remove from the handler's root list
                Handler.rootList.Remove(this);
            }
        }

        if (withCb)
        {
            EventDispatcher.InvokeAction(parentCb, parent, oldParent, oldPosition, oldRotation);
        }
    }

    public string Name
    {
        get => _name;
        // Goes through SetProperty, so nameCb fires only on a real change; descendants' NodePath
        // values change too, since paths are built on demand.
        set => SetProperty(ref _name, value, nameCb);
    }

    public bool Visible
    {
        get => _visible;
        set => SetProperty(ref _visible, value, visibleCb);
    }

    public int Layer
    {
        get => _layer;
        set => SetLayer(value);
    }

    /// <summary>
    /// Returns early when the default equality comparer reports equal values, so callbacks never
    /// see redundant updates; for example, setting Visible to true on a new node does nothing
    /// because it starts true.
    /// </summary>
    private void SetProperty<T>(ref T field, T value, Action<T> callback)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return;
        }
        field = value;
        EventDispatcher.InvokeAction(callback, value);
    }

    /// <summary>
    /// Sets the layer of the node.
    /// </summary>
    public void SetLayer(int value)
    {
        // Throws for any value IsValidLayer rejects, leaving the node unchanged.
        if (!IsValidLayer(value))
        {
            throw new Exception("Layer must be 0 or a power of two.");
        }

        SetProperty(ref _layer, value, layerCb);
    }

    /// <summary>
    /// Sets the layer of the node and all its child nodes recursively.
    /// </summary>
    public void SetLayerRecursively(int value)
    {
        if (!IsValidLayer(value))
        {
            throw new Exception("Layer must be 0 or a power of two.");
        }

        SetProperty(ref _layer, value, layerCb);
        // Each child validates again and recurses depth-first; a child already on this layer gets
        // no callback, but its descendants are still visited.
        foreach (RenderObject child in _children)
        {
            child.SetLayerRecursively(value);
        }
    }

    private bool IsValidLayer(int layer)
    {
        // Accepts 0 through 31 inclusive.
        return layer >= 0 && layer < 32;
    }

    public string NodePath
    {
        get => FullPath();
    }

    private string FullPath()
    {
        // The capacity is only an initial size hint for the builder.
        StringBuilder stringBuilder = new(100);
        FullPath(stringBuilder);
        return stringBuilder.ToString();
    }

    /// <summary>
    /// Recurses to the root before appending, so names come out root-first, and the separator is
    /// written only once the builder is non-empty; for root A, child B and grandchild C the result
    /// is A/B/C.
    /// </summary>
    private void FullPath(StringBuilder sb)
    {
        if (_parent != null)
        {
            _parent.FullPath(sb);
        }

        if (sb.Length > 0)
        {
            sb.Append("/");
        }
        sb.Append(_name);
    }

    protected RenderObject()
    {
        _position = Vector3d.Zero;
        _rotation = Quaterniond.Identity;
        _scale = Vector3d.One;
        // The name stays null here, unlike the named constructor, which rejects null or empty
        // names.
        _children = new List<RenderObject>(50);
    }

    protected RenderObject(string name) : this()
    {
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentException("Node name cannot be null or empty.", nameof(name));
        }

        // Assigned through the property, so the value passes through SetProperty and nameCb.
        Name = name;
    }

    /// <summary>
    /// Detaches the node from its parent or from the handler's root list, destroys the whole
    /// subtree, then runs DisposeImpl and passes DisposeEventCall to EventDispatcher.
    /// </summary>
    public void DestroyNode()
    {
        if (_parent != null)
        {
            _parent.RemoveChild(this);
        }
        else if (Handler != null)
        {
            Handler.rootList.Remove(this);
        }

        // Walks backwards because each child's DestroyNode removes that child from this list; a
        // forward walk would skip entries as indices shift. With children [X, Y], Y goes first,
        // then X at index 0.
        int i = _children.Count - 1;
        while (i >= 0)
        {
            _children[i].DestroyNode();
            --i;
        }

        // Runs after all descendants have removed themselves, so DisposeImpl sees an empty child
        // list.
        DisposeImpl();
        EventDispatcher.InvokeAction(DisposeEventCall);
    }

    /// <summary>
    /// Drops every per-property callback and the material list's event subscriptions; disposeEvent
    /// is left in place and is cleared only when disposal runs.
    /// </summary>
    public void ClearCallbacks()
    {
        nameCb = null;
        visibleCb = null;
        layerCb = null;
        positionCb = null;
        rotationCb = null;
        scaleCb = null;
        parentCb = null;
        _materials.RemoveAllEvents();
    }

    /// <summary>
    /// Rejects a node already present by reference and returns false, which SetParent uses to roll
    /// back.
    /// </summary>
    private bool AddChild(RenderObject child)
    {
        if (_children.Find(item => item == child) == null)
        {
            _children.Add(child);
            return true;
        }
        else
        {
            TalmeroDebug.LogWarning($"AddChild: Child node {child.Name} already exists.");
            return false;
        }
    }

    /// <summary>
    /// A missing child only logs a warning; callers continue as if it had been removed.
    /// </summary>
    private void RemoveChild(RenderObject child)
    {
        if (!_children.Remove(child))
        {
            TalmeroDebug.LogWarning($"Child node {child.NodePath} not found in {NodePath}.");
        }
    }

    /// <summary>
    /// Puts this node into the tree slot held by a placeholder: it takes the placeholder's parent,
    /// replaces it at the same index in that parent's child list or the handler's root list so
    /// sibling order is kept, takes over its children and copies its local transform. No callbacks
    /// fire. When the placeholder is a root, Handler must be non-null.
    /// </summary>
    internal void Swap(EmptyObject emptyObject)
    {
        _parent = emptyObject._parent;
        if (_parent == null)
        {
            int index = Handler.rootList.FindIndex(item => item == emptyObject);
            if (index != -1)
                Handler.rootList[index] = this;
        }
        else
        {
            int childIndex = _parent._children.IndexOf(emptyObject);
            if (childIndex != -1)
                _parent._children[childIndex] = this;
        }

        _children.AddRange(emptyObject._children);
        // Leaves the placeholder childless, so destroying it later cannot reach the moved subtree.
        emptyObject._children.Clear();

        _position = emptyObject._position;
        _rotation = emptyObject._rotation;
        _scale = emptyObject._scale;

        // The moved children still point at the placeholder until their back-references are
        // rewritten here.
        foreach (RenderObject child in _children)
        {
            child._parent = this;
        }
    }

    /// <summary>
    /// Marks the node disposed before notifying, so handlers already see Disposed as true.
    /// Materials are offered for destruction through DestroyIfUnique and the list is emptied, the
    /// handler gets a Remove notification, and disposeEvent fires once and is then cleared.
    /// </summary>
    private void DisposeEventCall()
    {
        _disposed = true;

        foreach (MaterialObject material in _materials)
        {
            material.DestroyIfUnique();
        }
        _materials.Clear();

        Handler?.InvokeEvent(NodeNotification.Remove, this, null);

        disposeEvent?.Invoke(this);
        disposeEvent = null;
    }

    /// <summary>
    /// Returns a IEnumerable of child nodes.
    /// </summary>
    public IEnumerable<RenderObject> EnumerateChildren()
    {
        // Returns the live child list rather than a copy; reparenting or destroying a child while
        // enumerating it changes the list and invalidates the enumeration.
        return _children;
    }

    /// <summary>
    /// Searches depth-first, testing each child before its descendants and returning the first
    /// match; disposed children are skipped along with their subtrees. The child count is read once
    /// at the start.
    /// </summary>
    public T FindChild<T>(bool recursive = false) where T : RenderObject
    {
        int i = 0;
        var count = _children.Count;
        while (i < count)
        {
            var child = _children[i++];
            if (child.Disposed)
                continue;

            if (child is T result)
            {
                return result;
            }

            if (recursive)
            {
                T recursiveFind = child.FindChild<T>(recursive);
                if (recursiveFind != null)
                {
                    return recursiveFind;
                }
            }
        }

        return null;
    }

    public List<T> FindChilds<T>(bool recursive = false) where T : RenderObject
    {
        List<T> list = new List<T>();
        FindChildsInternal(list, recursive);
        return list;
    }

    /// <summary>
    /// Returns a child only when both name and type match; with recursive set, a child with the
    /// right name but another type is still searched below.
    /// </summary>
    public T FindChild<T>(string name, bool recursive = false) where T : RenderObject
    {
        int i = 0;
        var count = _children.Count;
        while (i < count)
        {
            var child = _children[i++];
            if (child.Disposed)
                continue;

            if (child.Name == name)
            {
                if (child is T result)
                {
                    return result;
                }
            }

            if (recursive)
            {
                T recursiveFind = child.FindChild<T>(name, true);
                if (recursiveFind != null)
                {
                    return recursiveFind;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Searches pre-order and depth-first: an earlier child's whole subtree is searched before a
    /// later sibling, so with recursive set a grandchild under the first child can be returned
    /// ahead of a matching second child.
    /// </summary>
    public RenderObject FindChild(string name, bool recursive = false)
    {
        int i = 0;
        var count = _children.Count;
        while (i < count)
        {
            var child = _children[i++];
            if (child.Disposed)
                continue;

            if (child.Name == name)
            {
                return child;
            }

            if (recursive)
            {
                RenderObject recursiveFind = child.FindChild(name, true);
                if (recursiveFind != null)
                {
                    return recursiveFind;
                }
            }
        }

        return null;
    }

    public List<RenderObject> FindChilds(string name, bool recursive = false)
    {
        List<RenderObject> list = new List<RenderObject>();
        FindChildsInternalByName(list, name, recursive);
        return list;
    }

    /// <summary>
    /// Appends matches in pre-order; non-matching children are still descended into, while disposed
    /// children hide their subtrees.
    /// </summary>
    private void FindChildsInternal<T>(List<T> list, bool recursive) where T : RenderObject
    {
        int i = 0;
        var count = _children.Count;
        while (i < count)
        {
            var child = _children[i++];
            if (child.Disposed)
                continue;

            if (child is T result)
            {
                list.Add(result);
            }

            if (recursive)
            {
                child.FindChildsInternal(list, recursive);
            }
        }
    }

    private void FindChildsInternalByName(List<RenderObject> list, string name, bool recursive)
    {
        int i = 0;
        var count = _children.Count;
        while (i < count)
        {
            var child = _children[i++];
            if (child.Disposed)
                continue;

            if (child.Name == name)
            {
                list.Add(child);
            }

            if (recursive)
            {
                child.FindChildsInternalByName(list, name, true);
            }
        }
    }

    /// <summary>
    /// Prefers the same instance and falls back to the first material with an equal MaterialName,
    /// so a different object with a name already in use still counts as present.
    /// </summary>
    private MaterialObject FindMaterial(MaterialObject mat)
    {
        MaterialObject result = _materials.Find(m => m == mat);
        if (result != null)
        {
            return result;
        }

        result = _materials.Find(m => m.MaterialName == mat.MaterialName);
        return result;
    }

    public MaterialObject FindMaterial(string name)
    {
        return _materials.Find(m => m.MaterialName == name);
    }

    /// <summary>
    /// Leaves at most one material. Null empties the list; a material that FindMaterial does not
    /// match replaces the whole list; a match keeps only the existing entry. Example: for [A, B]
    /// where B shares the new C's name, the result is [B] and C is not added. Materials dropped
    /// here are not passed to DestroyMaterial.
    /// </summary>
    public void SetMaterial(MaterialObject material)
    {
        var orig = material == null ? null : FindMaterial(material);
        if (orig == null)
        {
            if (_materials.Count != 0)
                _materials.Clear();
            if (material != null)
                _materials.Add(material);
        }
        else
        {
            if (_materials.Count > 1)
                _materials.RemoveAll(m => m != orig);
        }
    }

    /// <summary>
    /// Rejects duplicates by instance or by name with a warning; an index outside 0..Count-1
    /// appends instead, so idx equal to Count also lands at the end.
    /// </summary>
    public void InsertMaterial(MaterialObject material, int idx)
    {
        if (material == null)
        {
            throw new ArgumentNullException(nameof(material), "Material cannot be null.");
        }

        if (_materials.Contains(material))
        {
            TalmeroDebug.LogWarning($"Material {material.MaterialName} already exists in node {Name}.");
            return;
        }

        if (_materials.Find(m => m.MaterialName == material.MaterialName) != null)
        {
            TalmeroDebug.LogWarning($"Material with name {material.MaterialName} already exists in node {Name}.");
            return;
        }

        if (idx < 0 || idx >= _materials.Count)
        {
            TalmeroDebug.LogWarning($"Index {idx} is out of range for materials in node {Name}. Inserting at the end instead.");
            _materials.Add(material);
            return;
        }

        _materials.Insert(idx, material);
    }

    /// <summary>
    /// Uses the same duplicate rules as InsertMaterial and always appends.
    /// </summary>
    public void AddMaterial(MaterialObject material)
    {
        if (material == null)
        {
            throw new ArgumentNullException(nameof(material), "Material cannot be null.");
        }

        if (_materials.Contains(material))
        {
            TalmeroDebug.LogWarning($"Material {material.MaterialName} already exists in node {Name}.");
            return;
        }

        if (_materials.Find(m => m.MaterialName == material.MaterialName) != null)
        {
            TalmeroDebug.LogWarning($"Material with name {material.MaterialName} already exists in node {Name}.");
            return;
        }

        _materials.Add(material);
    }

    /// <summary>
    /// Matches are collected before removal, so those marked IsUniqueInstance can be handed to
    /// MaterialHandler for destruction after they leave the list; the return value is true when
    /// anything was removed.
    /// </summary>
    public bool RemoveMaterial(MaterialObject material)
    {
        new List<MaterialObject>();
        var removedList = _materials.FindAll(m => m == material);
        _materials.RemoveAll(m => m == material);
        foreach(var m in removedList)
        {
            if (m.IsUniqueInstance)
            {
                SingletonBase<MaterialHandler>.Instance.DestroyMaterial(m);
            }
        }
        return removedList.Count > 0;
    }

    /// <summary>
    /// Removes every material with that name, not only the first.
    /// </summary>
    public bool RemoveMaterial(string name)
    {
        new List<MaterialObject>();
        var removedList = _materials.FindAll(m => m.MaterialName == name);
        _materials.RemoveAll(m => m.MaterialName == name);
        foreach (var m in removedList)
        {
            if (m.IsUniqueInstance)
            {
                SingletonBase<MaterialHandler>.Instance.DestroyMaterial(m);
            }
        }
        return removedList.Count > 0;
    }

    /// <summary>
    /// Unique instances are gathered first and the list is cleared before they are destroyed, so
    /// destruction runs after none of them remains attached to this node.
    /// </summary>
    public void RemoveMatrialAll()
    {
        if (_materials.Count == 0)
            return;
        List<MaterialObject> matsToRemove = new();
        foreach (MaterialObject material in _materials)
        {
            if (material.IsUniqueInstance)
            {
                matsToRemove.Add(material);
            }
        }

        _materials.Clear();

        foreach (MaterialObject mat in matsToRemove)
        {
            SingletonBase<MaterialHandler>.Instance.DestroyMaterial(mat);
        }
    }

    /// <summary>
    /// Returns null instead of throwing for an index out of range.
    /// </summary>
    public MaterialObject GetMaterial(int idx)
    {
        if (idx < 0 || idx >= _materials.Count)
        {
            return null;
        }
        return _materials[idx];
    }

    /// <summary>
    /// Local position (relative to parent node).
    /// </summary>
    public Vector3d LocalPosition
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _position;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            // Unlike SetProperty, this assigns and fires positionCb even when the value is
            // unchanged.
            _position = value;
            EventDispatcher.InvokeAction(positionCb, value);
        }
    }

    /// <summary>
    /// Local rotation (relative to parent node).
    /// </summary>
    public Quaterniond LocalRotation
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _rotation;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            _rotation = value;
            EventDispatcher.InvokeAction(rotationCb, value);
        }
    }

    /// <summary>
    /// Local scale (relative to parent node).
    /// </summary>
    public Vector3d LocalScale
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _scale;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
            _scale = value;
            EventDispatcher.InvokeAction(scaleCb, value);
        }
    }

    /// <summary>
    /// World position.
    /// </summary>
    public Vector3d Position
    {
        // Computed from the parent chain on every read, so each access walks up to the root.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetWorldPosition();
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetWorldPosition(value);
    }

    /// <summary>
    /// World rotation.
    /// </summary>
    public Quaterniond Rotation
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => GetWorldRotation();
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => SetWorldRotation(value);
    }

    /// <summary>
    /// Local to world transformation matrix.
    /// </summary>
    public Matrix4x4d LocalToWorld
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            // Column-vector convention: the parent's matrix is applied after the local TRS, so for
            // a parent at (10,0,0) and a child at local (1,0,0) the child lands at world (11,0,0).
            Matrix4x4d matrix = Matrix4x4d.TRS(ref _position, ref _rotation, ref _scale);
            // The recursion multiplies every ancestor's TRS and rebuilds the whole chain on each
            // call; no matrix is cached.
            if (Parent != null)
            {
                return Parent.LocalToWorld * matrix;
            }

            return matrix;
        }
    }

    /// <summary>
    /// World to local transformation matrix.
    /// </summary>
    public Matrix4x4d WorldToLocal
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
            Matrix4x4d matrix = LocalToWorld;
            // Inverts the full local-to-world matrix, which includes this node's own rotation and
            // scale.
            return Matrix4x4d.Invert(ref matrix);
        }
    }

    /// <summary>
    /// X axis of the node.
    /// </summary>
    public Vector3d AxisX
    {
        // The axes come from the world rotation only, so scale does not affect them.
        get => GetWorldRotation().AxisX;
    }

    /// <summary>
    /// Y axis of the node.
    /// </summary>
    public Vector3d AxisY
    {
        get => GetWorldRotation().AxisY;
    }

    /// <summary>
    /// Z axis of the node.
    /// </summary>
    public Vector3d AxisZ
    {
        get => GetWorldRotation().AxisZ;
    }

    /// <summary>
    /// Set the world position of the node.
    /// </summary>
    private void SetWorldPosition(Vector3d position)
    {
        // Maps the world point through the parent's inverse matrix; a parent at (10,0,0) with no
        // rotation or scale turns world (11,0,0) into local (1,0,0).
        if (_parent != null)
        {
            // Convert world position to local position relative to parent
            LocalPosition = _parent.WorldToLocal.Multiply3x4(ref position);
        }
        else
        {
            LocalPosition = position;
        }
    }

    /// <summary>
    /// Set the world rotation of the node.
    /// </summary>
    private void SetWorldRotation(Quaterniond rotation)
    {
        // Undoes GetWorldRotation's composition: since world = parentWorld * local, local =
        // inverse(parentWorld) * world.
        if (_parent != null)
        {
            // Convert world rotation to local rotation relative to parent
            LocalRotation = Quaterniond.Inverse(_parent.GetWorldRotation()) * rotation;
        }
        else
        {
            LocalRotation = rotation;
        }
    }

    /// <summary>
    /// Get the world position of the node.
    /// </summary>
    private Vector3d GetWorldPosition()
    {
        if (Parent != null)
        {
            // Applies the parent's full matrix, so parent scale and rotation move the child's
            // world position, while GetWorldRotation ignores scale.
            return Parent.LocalToWorld.Multiply3x4(ref _position);
        }
        return _position;
    }

    /// <summary>
    /// Get the world rotation of the node.
    /// </summary>
    private Quaterniond GetWorldRotation()
    {
        if (Parent != null)
        {
            // Composes ancestor rotations from the root down to this node.
            return Parent.GetWorldRotation() * _rotation;
        }
        return _rotation;
    }

    /// <summary>
    /// Walks up from node's parent and returns true when this node is met; a node does not count as
    /// its own ancestor.
    /// </summary>
    private bool IsAncestorOf(RenderObject node)
    {
        RenderObject current = node.Parent;
        while (current != null)
        {
            if (current == this)
                return true;
            current = current.Parent;
        }
        return false;
    }

    /// <summary>
    /// Set local position and rotation (relative to parent node)
    /// </summary>
    public void SetLocalPositionAndRotation(Vector3d position, Quaterniond rotation)
    {
        // Two separate assignments, so positionCb and rotationCb each fire once.
        LocalPosition = position;
        LocalRotation = rotation;
    }

    /// <summary>
    /// Moves the node by the given translation, in local or world space.
    /// </summary>
    public void Translate(Vector3d translation, Space space = Space.Local)
    {
        // World mode reads the world position, adds the offset and converts back through the
        // parent; local mode adds the offset to the local position, which is expressed in the
        // parent's frame rather than along this node's own axes.
        if (space == Space.World)
        {
            // Convert world translation to local space
            SetWorldPosition(GetWorldPosition() + translation);
        }
        else
        {
            LocalPosition += translation;
        }
    }

    /// <summary>
    /// Applies a rotation of eulerAngles.z degrees around the z axis, eulerAngles.x degrees
    /// around the x axis, and eulerAngles.y degrees around the y axis (in that order)
    /// </summary>
    public void Rotate(Vector3d eulerAngles, Space space = Space.Local)
    {
        Quaterniond rotation = Quaterniond.EulerAngles(eulerAngles);

        // Local post-multiplies, turning about the node's own axes; the other branch
        // pre-multiplies the local rotation, which turns about the parent's axes and matches world
        // space only for a root node.
        if (space == Space.Local)
        {
            LocalRotation *= rotation;
        }
        else
        {
            LocalRotation = rotation * LocalRotation;
        }
    }

    /// <summary>
    /// Rotates the transform about axis passed in as axis by angle degrees
    /// </summary>
    public void Rotate(Vector3d axis, double angle, Space space = Space.Local)
    {
        // Follows the same composition rules as the Euler overload, with angle passed in degrees
        // to AxisAngleD.
        Quaterniond rotation = Quaterniond.AxisAngleD(axis, angle);
        if (space == Space.Local)
        {
            LocalRotation *= rotation;
        }
        else
        {
            LocalRotation = rotation * LocalRotation;
        }
    }

    /// <summary>
    /// Rotates the transform so the forward vector points at target's current position.
    /// </summary>
    public void LookAt(Vector3d target, Vector3d worldUp)
    {
        // Direction and up vector are in world space, and the result is converted to a local
        // rotation through the parent.
        Vector3d direction = (target - GetWorldPosition()).Normalized;
        Quaterniond worldRotation = Quaterniond.LookRotation(direction, worldUp);
        SetWorldRotation(worldRotation);
    }

    /// <summary>
    /// Rotates the transform about axis passed in as axis by angle degrees around a given point.
    /// </summary>
    public void RotateAround(Vector3d point, Vector3d axis, double angle)
    {
        // Rotates the offset from point to the node, adds it back for the new world position, then
        // pre-applies the same rotation to the world rotation so the node keeps its orientation
        // relative to point.
        Vector3d worldPos = GetWorldPosition();
        Vector3d direction = worldPos - point;
        Quaterniond rotation = Quaterniond.AxisAngleD(axis, angle);
        direction = rotation * direction;
        Vector3d newWorldPos = point + direction;
        SetWorldPosition(newWorldPos);
        Quaterniond newWorldRot = rotation * GetWorldRotation();
        SetWorldRotation(newWorldRot);
    }
}
