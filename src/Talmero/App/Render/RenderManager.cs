/*
 * Keeps one render item for each render object of a linked RenderHandler. LinkRenderHandler
 * subscribes one handler per supported render object type. Each handler turns an Add notification
 * into a new item of the matching class, and AddEvent registers it, gives it the manager and the
 * MaterialProvider, and parents it under its parent's item or the manager. Remove only drops the
 * dictionary entry. Replace for meshes swaps an EmptyItem for a MeshRenderItem that reuses its
 * game object, while the other types only check the old entry. Unlinking, which OnDestroy also
 * does, removes every subscription.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;
using Talmero.Render;
using UnityEngine;

namespace Talmero.App.Render
{
    /// <summary>
    /// MonoBehaviour that owns all <see cref="RenderItemBase"/> instances and keeps them in sync
    /// with a <see cref="RenderHandler"/> scene graph via node notifications.
    /// </summary>
    public class RenderManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in the inspector and handed to every new item in AddEvent, so it must be set
        /// before items that use materials arrive.
        /// </summary>
        [SerializeField] private MaterialProvider _matProvider;
        /// <summary>
        /// Keyed by render object identity. GetRenderItem and the parent lookups in AddEvent read
        /// it.
        /// </summary>
        private readonly Dictionary<RenderObject, RenderItemBase> _renderItems = new Dictionary<RenderObject, RenderItemBase>();
        /// <summary>
        /// Non-null while linked. A second link throws until UnlinkHandler has run.
        /// </summary>
        private RenderHandler _handler;

        /// <summary>
        /// Logs a snapshot of all managed render items and delegates to the handler's status.
        /// </summary>
        public void Status()
        {
            TalmeroDebug.Log($"RenderManager Status: {_renderItems.Count} items managed.");
            foreach (var item in _renderItems)
            {
                TalmeroDebug.Log($"Item: {item.Key.NodePath}, Type: {item.Value.GetType().Name}");
            }

            _handler?.Status();
        }

        /// <summary>
        /// Subscribes to updates from the given render handler so render items track scene changes.
        /// </summary>
        /// <param name="handler">The render handler to link to.</param>
        /// <exception cref="InvalidOperationException">Thrown when this manager is already linked.</exception>
        public void LinkRenderHandler(RenderHandler handler)
        {
            if (_handler != null)
            {
                throw new InvalidOperationException("RenderManager is already linked to a RenderHandler.");
            }

            _handler = handler;
            // Each subscription routes one render object type to its handler below.
            _handler.Subscribe<EmptyObject>(EmptyRenderEvent);
            _handler.Subscribe<MeshRenderObject>(MeshRenderEvent);
            _handler.Subscribe<LineRenderObject>(LineRenderEvent);
            _handler.Subscribe<SplineRenderObject>(SplineRenderEvent);
            _handler.Subscribe<VolumeRenderObject>(VolumeRenderEvent);
            _handler.Subscribe<BoxRenderObject>(BoxRenderEvent);
            _handler.Subscribe<SphereRenderObject>(SphereRenderEvent);
            _handler.Subscribe<CylinderRenderObject>(CylinderRenderEvent);
        }

        /// <summary>
        /// Unsubscribes from the currently linked render handler, if any.
        /// </summary>
        public void UnlinkHandler()
        {
            if (_handler == null)
            {
                return;
            }

            // Converting the same method group gives equal delegates, so each removal matches its
            // earlier subscription.
            _handler.Unsubscribe<EmptyObject>(EmptyRenderEvent);
            _handler.Unsubscribe<MeshRenderObject>(MeshRenderEvent);
            _handler.Unsubscribe<LineRenderObject>(LineRenderEvent);
            _handler.Unsubscribe<SplineRenderObject>(SplineRenderEvent);
            _handler.Unsubscribe<VolumeRenderObject>(VolumeRenderEvent);
            _handler.Unsubscribe<BoxRenderObject>(BoxRenderEvent);
            _handler.Unsubscribe<SphereRenderObject>(SphereRenderEvent);
            _handler.Unsubscribe<CylinderRenderObject>(CylinderRenderEvent);
            _handler = null;
        }

        private void OnDestroy()
        {
            UnlinkHandler();
        }

        /// <summary>
        /// A null or unknown object gives null. parentCb then falls back to the manager's
        /// transform.
        /// </summary>
        internal RenderItemBase GetRenderItem(RenderObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            return _renderItems.TryGetValue(obj, out RenderItemBase item) ? item : null;
        }

        /// <summary>
        /// Only forgets the item. Destroying its game object is left to the item itself.
        /// </summary>
        private void RemoveEvent(NodeNotification notify, RenderObject obj)
        {
            _renderItems.Remove(obj);
        }

        private void AddEvent(RenderObject obj, RenderItemBase item)
        {
            // A second Add for the same render object is logged and ignored. The item built for it
            // is not registered.
            if (_renderItems.TryGetValue(obj, out _))
            {
                TalmeroDebug.LogError("RenderObject already exists in RenderManager: " + obj.NodePath);
                return;
            }

            _renderItems[obj] = item;
            // The manager is set before the provider, because the provider setter may call
            // OnMaterialProviderAssigned, which can add materials.
            item.RenderManager = this;
            item.MaterialProvider = _matProvider;
            // Parents must be added before their children. A child whose parent has no item keeps
            // its current parent; a newly created object sits at the scene root.
            if (obj.Parent != null)
            {
                if (_renderItems.TryGetValue(obj.Parent, out var parentItem))
                {
                    // false keeps the local values already written from the render object, so they
                    // stay local to the new parent.
                    item.Transform.SetParent(parentItem.Transform, false);
                }
                else
                {
                    TalmeroDebug.LogError("Parent RenderObject not found in RenderManager: " + obj.Parent.NodePath);
                }
            }
            else
            {
                item.Transform.SetParent(this.transform, false); // Set to manager's transform if no parent
            }
        }

        /// <summary>
        /// Only checks that the old entry exists and is an EmptyItem. The dictionary and the items
        /// are left unchanged.
        /// </summary>
        private void ReplaceEvent(RenderObject newObj, RenderObject oldObj)
        {
            if (!_renderItems.TryGetValue(oldObj, out var oldItem))
            {
                TalmeroDebug.LogError("Old RenderObject not found in RenderManager: " + oldObj.NodePath);
                return;
            }

            if (oldItem is not EmptyItem)
            {
                TalmeroDebug.LogError("Old RenderObject is not an EmptyItem: " + oldObj.NodePath);
                return;
            }
        }

        private void MeshReplaceEvent(MeshRenderObject newObj, RenderObject oldObj)
        {
            if (!_renderItems.TryGetValue(oldObj, out var oldItem))
            {
                TalmeroDebug.LogError("Old RenderObject not found in RenderManager: " + oldObj.NodePath);
                return;
            }

            if (oldItem is not EmptyItem emptyItem)
            {
                TalmeroDebug.LogError("Old RenderObject is not an EmptyItem: " + oldObj.NodePath);
                return;
            }
            
            // The MeshRenderItem constructor takes the EmptyItem's game object, manager and
            // provider, so only the dictionary key still has to move.
            var meshItem = new MeshRenderItem(newObj, emptyItem);
            // Remove comes before add, so if both keys are the same object the entry ends up
            // pointing to the new item.
            _renderItems.Remove(oldObj);
            _renderItems[newObj] = meshItem;
        }

        private void EmptyRenderEvent(RenderHandlerEventArgs<EmptyObject> args)
        {
            if (args.Notification == NodeNotification.Add)
            {
                AddEvent(args.Value, new EmptyItem(args.Value));
            }
            else if (args.Notification == NodeNotification.Remove)
            {
                RemoveEvent(args.Notification, args.Value);
            }
            else if (args.Notification == NodeNotification.Replace)
            {
                // Replace is not supported for EmptyObject and throws.
                throw new NotImplementedException("EmptyObject does not support Replace operation.");
            }
        }

        private void MeshRenderEvent(RenderHandlerEventArgs<MeshRenderObject> args)
        {
            if (args.Notification == NodeNotification.Add)
            {
                // The (GameObject)null cast selects the constructor that creates a new game object
                // instead of the EmptyItem overload.
                AddEvent(args.Value, new MeshRenderItem(args.Value, (GameObject)null));
            }
            else if (args.Notification == NodeNotification.Remove)
            {
                RemoveEvent(args.Notification, args.Value);
            }
            else if (args.Notification == NodeNotification.Replace)
            {
                MeshReplaceEvent(args.Value, args.ReplaceValue);
            }
        }

        private void LineRenderEvent(RenderHandlerEventArgs<LineRenderObject> args)
        {
            if (args.Notification == NodeNotification.Add)
            {
                AddEvent(args.Value, new LineRenderItem(args.Value, null));
            }
            else if (args.Notification == NodeNotification.Remove)
            {
                RemoveEvent(args.Notification, args.Value);
            }
            else if (args.Notification == NodeNotification.Replace)
            {
                ReplaceEvent(args.Value, args.ReplaceValue);
            }
        }

        private void SplineRenderEvent(RenderHandlerEventArgs<SplineRenderObject> args)
        {
            if (args.Notification == NodeNotification.Add)
            {
                AddEvent(args.Value, new SplineRenderItem(args.Value, null));
            }
            else if (args.Notification == NodeNotification.Remove)
            {
                RemoveEvent(args.Notification, args.Value);
            }
            else if (args.Notification == NodeNotification.Replace)
            {
                ReplaceEvent(args.Value, args.ReplaceValue);
            }
        }

        private void VolumeRenderEvent(RenderHandlerEventArgs<VolumeRenderObject> args)
        {
            if (args.Notification == NodeNotification.Add)
            {
                // The same cast chooses between the GameObject and EmptyItem constructors here.
                AddEvent(args.Value, new VolumeRenderItem(args.Value, (GameObject)null));
            }
            else if (args.Notification == NodeNotification.Remove)
            {
                RemoveEvent(args.Notification, args.Value);
            }
            else if (args.Notification == NodeNotification.Replace)
            {
                ReplaceEvent(args.Value, args.ReplaceValue);
            }
        }

        private void BoxRenderEvent(RenderHandlerEventArgs<BoxRenderObject> args)
        {
            if (args.Notification == NodeNotification.Add)
            {
                AddEvent(args.Value, new BoxRenderItem(args.Value));
            }
            else if (args.Notification == NodeNotification.Remove)
            {
                RemoveEvent(args.Notification, args.Value);
            }
            else if (args.Notification == NodeNotification.Replace)
            {
                ReplaceEvent(args.Value, args.ReplaceValue);
            }
        }

        private void SphereRenderEvent(RenderHandlerEventArgs<SphereRenderObject> args)
        {
            if (args.Notification == NodeNotification.Add)
            {
                AddEvent(args.Value, new SphereRenderItem(args.Value));
            }
            else if (args.Notification == NodeNotification.Remove)
            {
                RemoveEvent(args.Notification, args.Value);
            }
            else if (args.Notification == NodeNotification.Replace)
            {
                ReplaceEvent(args.Value, args.ReplaceValue);
            }
        }

        private void CylinderRenderEvent(RenderHandlerEventArgs<CylinderRenderObject> args)
        {
            if (args.Notification == NodeNotification.Add)
            {
                AddEvent(args.Value, new CylinderRenderItem(args.Value));
            }
            else if (args.Notification == NodeNotification.Remove)
            {
                RemoveEvent(args.Notification, args.Value);
            }
            else if (args.Notification == NodeNotification.Replace)
            {
                ReplaceEvent(args.Value, args.ReplaceValue);
            }
        }
    }
}
