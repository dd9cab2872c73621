using System;
using System.Collections.Generic;
using System.Linq;
using Talmero.Core;
namespace Talmero.Render
{
    /// <summary>
    /// Provides event data for render handler events.
    /// </summary>
    /// <typeparam name="T">Type of RenderObject.</typeparam>
    public class RenderHandlerEventArgs<T> where T : RenderObject
    {
        /// <summary>
        /// Gets the notification type for this event.
        /// </summary>
        public NodeNotification Notification { get; }
        /// <summary>
        /// Gets the node associated with this event.
        /// </summary>
        public T Value { get; }
        /// <summary>
        /// Gets the replaced or empty node if applicable.
        /// </summary>
        public EmptyObject? ReplaceValue { get; }
        /// <summary>
        /// Initializes a new RenderHandlerEventArgs instance.
        /// </summary>
        public RenderHandlerEventArgs(NodeNotification notification, T value, EmptyObject? rValue)
        {
            Notification = notification;
            Value = value;
            ReplaceValue = rValue;
        }
        /// <summary>
        /// Initializes a new RenderHandlerEventArgs instance without a replaced node.
        /// </summary>
        public RenderHandlerEventArgs(NodeNotification notification, T value)
        {
            Notification = notification;
            Value = value;
            ReplaceValue = null;
        }
    }

    /// <summary>
    /// Manages the render object hierarchy and event notifications.
    /// </summary>
    public class RenderHandler
    {
        /// <summary>
        /// Collection of root-level render objects.
        /// </summary>
        internal readonly List<RenderObject> rootList;
        /// <summary>
        /// Event triggered on node changes (add, remove, modify).
        /// </summary>
        private event Action<RenderHandlerEventArgs<RenderObject>>? _onNodeChanged;
        /// <summary>
        /// Prints the current render object hierarchy status to the debug log.
        /// </summary>
        public void Status()
        {
            TalmeroDebug.Log($"RenderHandler Status: {rootList.Count} root nodes managed.");

            int emptyNodeCount = 0;
            int otherNodeCount = 0;
            // TraverseNode is called with true as its second argument, which this loop relies on
            // to reach the nodes it logs.
            foreach (var node in RenderUtils.TraverseNode(rootList, true))
            {
                TalmeroDebug.Log($"Node: {node.Name}, Type: {node.GetType().Name}, Parent: {(node.Parent != null ? node.Parent.Name : "None")}");
                if (node is EmptyObject) emptyNodeCount++;
                // This counter includes empty nodes as well, so it is the total. Other Nodes is
                // derived by subtracting the empty count.
                otherNodeCount++;
            }
            TalmeroDebug.Log($"Total Nodes: {otherNodeCount}, Empty Nodes: {emptyNodeCount}, Other Nodes: {otherNodeCount - emptyNodeCount}");
        }
        /// <summary>
        /// Dictionary of event subscriptions for specific node types.
        /// </summary>
        private readonly Dictionary<Type, List<Delegate>> _nodeSubscriptions = new(50);
        /// <summary>
        /// Initializes a new RenderHandler instance.
        /// </summary>
        public RenderHandler() 
        {  
            rootList = new(); 
        }
        /// <summary>
        /// Subscribes a handler for specific RenderObject type events.
        /// </summary>
        /// <typeparam name="TObject">The type of RenderObject to subscribe.</typeparam>
        /// <param name="handler">Action to handle the event.</param>
        public void Subscribe<TObject>(Action<RenderHandlerEventArgs<TObject>> handler) where TObject : RenderObject
        {
            // Get the exact type of the node
            var nodeType = typeof(TObject);

            // Only an exact RenderObject subscription goes on the multicast event, which fires for
            // every node. Any other type is matched only against a node's exact runtime type, so
            // handlers for base types in between are never called.
            if (nodeType == typeof(RenderObject))
            {
                // Base class subscription
                _onNodeChanged += handler as Action<RenderHandlerEventArgs<RenderObject>>;
                return;
            }
            // General type subscription
            if (!_nodeSubscriptions.TryGetValue(nodeType, out var subscriptions))
            {
                subscriptions = new(20);
                _nodeSubscriptions[nodeType] = subscriptions;
            }
            // Adding the same handler twice registers it twice, and it is then called twice for
            // each event.
            subscriptions.Add(handler);
        }
        /// <summary>
        /// Unsubscribes a handler for specific RenderObject type events.
        /// </summary>
        /// <typeparam name="TNode">The type of RenderObject to unsubscribe.</typeparam>
        /// <param name="handler">Action to handle the event.</param>
        public void Unsubscribe<TNode>(Action<RenderHandlerEventArgs<TNode>> handler) where TNode : RenderObject
        {
            var nodeType = typeof(TNode);

            if (nodeType == typeof(RenderObject))
            {
                _onNodeChanged -= handler as Action<RenderHandlerEventArgs<RenderObject>>;
                return;
            }

            if (_nodeSubscriptions.TryGetValue(nodeType, out var subscriptions))
            {
                // Removes one registration. The list entry is dropped when empty, so
                // ExecuteCommand skips the lookup work.
                subscriptions.Remove(handler);
                if (subscriptions.Count == 0)
                {
                    _nodeSubscriptions.Remove(nodeType);
                }
            }
        }
        /// <summary>
        /// Invokes events for render object changes.
        /// </summary>
        /// <param name="notify">Notification type.</param>
        /// <param name="node">The affected node.</param>
        /// <param name="replacedItem">Optional replaced empty node.</param>
        internal void InvokeEvent(NodeNotification notify, RenderObject node, EmptyObject? replacedItem = null)
        {
            // Notifications go through EventDispatcher, so subscribers may run on the dispatcher's
            // terms rather than inside the caller's stack.
            EventDispatcher.InvokeAction(InvokeEventImpl, notify, node, replacedItem);
        }
        private void InvokeEventImpl(NodeNotification notify, RenderObject node, EmptyObject? replacedItem)
        {
            try
            {
                ExecuteCommand(notify, node, replacedItem);
            }
            catch (Exception e)
            {
                // A throwing subscriber stops the remaining subscribers for this event, and then
                // the base-class event. The error is logged and is not passed on to the caller.
                TalmeroDebug.LogError($"Error notifying node event '{notify}': {e}");
                return;
            }
        }
        /// <summary>
        /// Executes command notifications for node change events.
        /// </summary>
        /// <param name="notify">Notification type.</param>
        /// <param name="node">The affected node.</param>
        /// <param name="replacedItem">Optional replaced empty node.</param>
        private void ExecuteCommand(NodeNotification notify, RenderObject node, EmptyObject? replacedItem)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node), "node cannot be null.");

            var nodeType = node.GetType();

            // The lookup uses the exact runtime type, as subscriptions are stored by exact type.
            if (_nodeSubscriptions.TryGetValue(nodeType, out var subscriptions))
            {
                foreach (var subscription in subscriptions.ToArray())
                {
                    // DynamicInvoke is needed because the list stores delegates of many generic
                    // types. The arguments are built for each subscriber by reflection, so each
                    // one receives its own args object.
                    subscription.DynamicInvoke(CreateEventArgs(notify, node, replacedItem, nodeType));
                }
            }
            // Base-class subscribers run after all type-specific ones.
            _onNodeChanged?.Invoke(new(notify, node, replacedItem));
        }
        /// <summary>
        /// Creates event arguments for a specific RenderObject type.
        /// </summary>
        /// <param name="notify">Notification type.</param>
        /// <param name="node">The affected node.</param>
        /// <param name="emptyNode">Optional empty node.</param>
        /// <param name="nodeType">The specific node type.</param>
        /// <returns>Event arguments object.</returns>
        private object CreateEventArgs(NodeNotification notify, RenderObject node, EmptyObject? emptyNode, Type nodeType)
        {
            // The args are built for nodeType so that the cast to the subscriber's delegate type
            // matches. For example, a MeshX node yields RenderHandlerEventArgs<MeshX>.
            return Activator.CreateInstance(typeof(RenderHandlerEventArgs<>).MakeGenericType(nodeType), notify, node, emptyNode)!;
        }
        /// <summary>
        /// Clears subscriptions for a specific RenderObject type.
        /// </summary>
        /// <typeparam name="TNode">The node type to clear subscriptions for.</typeparam>
        public void ClearSubscription<TNode>() where TNode : RenderObject
        {
            Type nodeType = typeof(TNode);
            if (nodeType == typeof(RenderObject))
            {
                // Clearing by RenderObject removes only the catch-all subscribers. Typed
                // subscriptions are kept.
                _onNodeChanged = null;
                return;
            }
            _nodeSubscriptions.Remove(nodeType);
        }
        /// <summary>
        /// Clears all node subscriptions.
        /// </summary>
        public void ClearNodeSubscriptions()
        {
            _nodeSubscriptions.Clear();
            _onNodeChanged = null;
        }
        /// <summary>
        /// Creates a new render object using a factory function.
        /// </summary>
        /// <typeparam name="T">Type of render object to create.</typeparam>
        /// <param name="createFunc">Factory function.</param>
        /// <returns>Created render object.</returns>
        public T CreateObject<T>(Func<T> createFunc) where T : RenderObject
        {
            var node = createFunc();

            // Ensure the created object has a valid name
            if (string.IsNullOrWhiteSpace(node.Name))
            {
                throw new ArgumentException("Created object must have a valid name.", nameof(createFunc));
            }
            // The handler is set before the Add event, so subscribers see a node that is already
            // owned by this handler.
            node.Handler = this;

            rootList.Add(node);

            InvokeEvent(NodeNotification.Add, node, null);
            return node;
        }
        /// <summary>
        /// Creates a new render object.
        /// </summary>
        /// <typeparam name="T">Type of render object to create.</typeparam>
        /// <param name="name">Node name for the created object.</param>
        /// <returns>Created render object.</returns>
        public T CreateObject<T>(string name) where T : RenderObject, new()
        {
            // Ensure the created object has a valid name
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Created object must have a valid name.", nameof(T));
            }
            T node = new() { Name = name };
            node.Handler = this;

            rootList.Add(node);

            InvokeEvent(NodeNotification.Add, node, null);
            return node;
        }
        /// <summary>
        /// Creates a new render object with a parent using a factory function.
        /// </summary>
        /// <typeparam name="T">Type of render object to create.</typeparam>
        /// <param name="createFunc">Factory function.</param>
        /// <param name="parent">Parent node to attach to.</param>
        /// <returns>Created render object.</returns>
        public T CreateObject<T>(Func<T> createFunc, RenderObject parent) where T : RenderObject
        {
            var node = createFunc();

            // Ensure the created object has a valid name
            if (string.IsNullOrWhiteSpace(node.Name))
            {
                throw new ArgumentException("Created object must have a valid name.", nameof(createFunc));
            }
            node.Handler = this;
            // Attach to the specified parent if provided else add to root list
            if (parent == null)
            {
                rootList.Add(node);
            }
            else
            {
                // A parent given here takes the node out of the root list. A null parent makes it
                // a root.
                node.SetParent(parent, false, true);
            }

            InvokeEvent(NodeNotification.Add, node, null);
            return node;
        }
        /// <summary>
        /// Creates a new render object with a parent.
        /// </summary>
        /// <typeparam name="T">Type of render object to create.</typeparam>
        /// <param name="name">Node name for the created object.</param>
        /// <param name="parent">Parent node to attach to.</param>
        /// <returns>Created render object.</returns>
        public T CreateObject<T>(string name, RenderObject parent) where T : RenderObject, new()
        {
            // Ensure the created object has a valid name
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("Created object must have a valid name.", nameof(T));
            }

            T node = new() { Name = name };
            node.Handler = this;
            // Attach to the specified parent if provided else add to root list
            if (parent == null)
            {
                rootList.Add(node);
            }
            else
            {
                node.SetParent(parent, false, true);
            }

            InvokeEvent(NodeNotification.Add, node, null);
            return node;
        }
        /// <summary>
        /// Adds a node at the specified path.
        /// </summary>
        /// <typeparam name="T">Type of render object to add.</typeparam>
        /// <param name="nodePath">Path to the node.</param>
        /// <param name="newObject">Node object to add.</param>
        /// <returns>Added render object.</returns>
        private T AddNode<T>(string nodePath, T newObject) where T : RenderObject
        {
            if (newObject == null)
                throw new ArgumentNullException(nameof(newObject), "New node cannot be null.");

            // The path is split on "/", and its last segment becomes the node's name, overriding
            // any name already set.
            var fullPathList = RenderUtils.ParseFullPath(nodePath, "/");

            // Check existing node in the path
            var finalNode = RenderUtils.FindNode(rootList, fullPathList);

            // Handle EmptyNode replacement
            var pathNodeName = fullPathList.Last();
            newObject.Name = pathNodeName;
            newObject.Handler = this;
            if (finalNode != null)
            {
                // Only an EmptyObject placeholder can be replaced. Any other existing node makes
                // this return null after logging, even though the return type is not nullable.
                if (finalNode is not EmptyObject replacedNode)
                {
                    TalmeroDebug.LogWarning("Node with path '" + nodePath + "' already exists.");
                    return default!;
                }
                // Replace in the original location
                newObject.Swap(replacedNode);
                InvokeEvent(NodeNotification.Replace, newObject, replacedNode);
                return newObject;
            }

            // Auto create the node chain for path building.
            if (fullPathList.Length == 1)
            { 
                // A single-segment path makes the node a root.
                rootList.Add(newObject);
            }
            else
            {
                // Every missing ancestor is created as an EmptyObject. Each one raises its own Add
                // event before the Add event for the target node. For example, "a/b/c" with
                // nothing present raises Add for a, then b, then c.
                var parentNode = FindOrAutoCreatePathsNodes(fullPathList.Take(fullPathList.Length - 1).ToArray());
                if (parentNode == null)
                {
                    TalmeroDebug.LogWarning("Parent node for '" + nodePath + "' could not be found or created.");
                    return default!;
                }
                newObject.SetParent(parentNode, true, true);
            }

            InvokeEvent(NodeNotification.Add, newObject);
            return newObject;
        }
        /// <summary>
        /// Adds a node at the specified path.
        /// </summary>
        /// <typeparam name="T">Type of render object to add.</typeparam>
        /// <param name="nodePath">Path to the node.</param>
        /// <returns>Added render object.</returns>
        public T AddNode<T>(string nodePath) where T : RenderObject, new()
        {
            T newObject = new();
            return AddNode(nodePath, newObject);
        }
        /// <summary>
        /// Finds a node by its path.
        /// </summary>
        /// <param name="nodePath">The path to the target node.</param>
        /// <returns>The found render object or null.</returns>
        public RenderObject? FindNode(string nodePath)
        {
            return RenderUtils.FindNode(rootList, nodePath);
        }
        /// <summary>
        /// Finds a node by its path and type.
        /// </summary>
        /// <typeparam name="T">The type of render object to find.</typeparam>
        /// <param name="nodePath">The path to the target node.</param>
        /// <returns>The found render object or null if not found.</returns>
        public T? FindNode<T>(string nodePath) where T : RenderObject
        {
            return RenderUtils.FindNode(rootList, nodePath) as T;
        }
        /// <summary>
        /// Clears all render objects from the handler.
        /// </summary>
        public void Clear()
        {
            // The loop walks backwards because DestroyNode can remove the node from rootList while
            // the loop is running.
            for (int i = rootList.Count - 1; i >= 0; --i)
            {
                rootList[i].DestroyNode();
            }
        }
        /// <summary>
        /// Finds or auto-creates nodes along a path.
        /// </summary>
        /// <param name="paths">Array of path segments.</param>
        /// <returns>Target node or null if path cannot be resolved.</returns>
        private RenderObject? FindOrAutoCreatePathsNodes(string[] paths)
        {
            // Early exit for invalid paths
            if (paths == null || paths.Length == 0)
            {
                TalmeroDebug.LogWarning("FindOrAutoCreatePathsNodes: paths cannot be null or empty.");
                return null;
            }

            // Try to find the root node
            RenderObject current = rootList.Find(n => n.Name == paths[0])!;

            if (current == null)
            {
                // An auto-created ancestor goes through CreateObject, so it gets this handler and
                // raises an Add notification.
                current = CreateObject<EmptyObject>(paths[0])!;
            }

            // Traverse the remaining path
            for (int i = 1; i < paths.Length; ++i)
            {
                // Each later segment is looked up among the current node's direct children only.
                var parent = RenderUtils.GetNode(current.EnumerateChildren(), paths[i]);
                if (parent == null)
                {
                    parent = CreateObject<EmptyObject>(paths[i], current)!;
                }

                current = parent;
            }

            return current;
        }
    }
}
