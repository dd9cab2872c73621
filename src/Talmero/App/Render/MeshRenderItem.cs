/*
 * Draws a MeshRenderObject's mesh through a Unity Mesh held by a MeshFilter, a MeshRenderer and a
 * collider, with optional per-face or per-vertex colours. The render object drives the item
 * through the delegates set in SetNodeAction. UpdateMesh fills the native buffers in
 * RenderingMeshData when the mesh's shape time or the buffer layout has changed, and marks them
 * modified. UpdateRenderMesh, run each frame from Update or on request, then copies those buffers
 * into the Unity mesh and sets normals, bounds, colours and the collider. Together, the colour
 * type and the flat-shading flag choose the buffer layout in UpdateRenderType, so a change to
 * either one refills the buffers. MappedFaceId turns a Unity triangle index back into a mesh face
 * id for picking.
 */
using Talmero.Core;
using Talmero.IData;
using Talmero.Render;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Rendering;



namespace Talmero.App.Render
{
    public class MeshRenderItem : RenderItemBase
    {
        /// <summary>
        /// The Unity mesh used by the filter and, when the collider is a MeshCollider, by the
        /// collider as well.
        /// </summary>
        private Mesh _umesh;

        private MeshRenderer _renderer;
        private MeshFilter _filter;
        private Collider _collider;

        // control collider update rate
        private bool _colliderNeedUpdate = false;
        /// <summary>
        /// When this is false, UpdateCollider returns at once and the pending flag stays set. The
        /// collider is then updated on the first frame after this is set true again.
        /// </summary>
        private bool _colliderAutoUpdate = true;

        /// <summary>
        /// False when the mesh was adopted from an existing MeshFilter. Such a mesh is left alive
        /// when this item is destroyed.
        /// </summary>
        private bool _umeshDestroyInternal = true;

        /// <summary>
        /// The layout used for the next fill. It stays UniqueVertexNormalMesh until a colour or
        /// flat-shading change first runs UpdateRenderType.
        /// </summary>
        private RenderingMeshType _renderMeshType = RenderingMeshType.UniqueVertexNormalMesh;


        /// <summary>
        /// Set when UpdateMesh has refilled the buffers, and cleared once UpdateRenderMesh has
        /// copied them into the Unity mesh. This separates the costly fill from the per-frame
        /// upload.
        /// </summary>
        private bool _renderDataModified = false;

        /// <summary>
        /// The mesh's shape time at the last successful fill. UpdateData compares against it to
        /// skip refilling an unchanged mesh, and it is reset to -1 when the mesh is gone.
        /// </summary>
        private int _lastMeshUpdateTime = -1;

        private bool _flatShading = false;

        // Color related
        private bool _colorModified = false;
        /// <summary>
        /// The active colour kind. Face needs three entries per valid face and Vertex needs one per
        /// raw vertex.
        /// </summary>
        private MeshColorType _MeshColorType = MeshColorType.None;
        /// <summary>
        /// One colour per Unity mesh vertex. It is uploaded only when its length equals the mesh's
        /// vertex count.
        /// </summary>
        private Color[] _colors = null;


        /// <summary>
        /// Native vertex, normal, index and face-map buffers that the mesh is filled into. They are
        /// disposed in OnDestroyItem.
        /// </summary>
        private RenderingMeshData _renderData;

        /// <summary>
        /// Null when the render object is not a MeshRenderObject or has no mesh.
        /// </summary>
        private IReadOnlyMesh Mesh
        {
            get
            {
                if (_renderObj != null && _renderObj is MeshRenderObject meshRenderObj)
                {
                    return meshRenderObj.Mesh;
                }
                return null;
            }
        }


        /// <summary>
        /// Returns a default MeshSimpleInfo when there is no mesh.
        /// </summary>
        public MeshSimpleInfo MeshInfo
        {
            get
            {
                if (_renderObj != null && _renderObj is MeshRenderObject meshRenderObj && meshRenderObj.Mesh != null)
                    return meshRenderObj.Mesh.GetMeshInfoSimple();
                return new MeshSimpleInfo();
            }
        }

        /// <summary>
        /// Null when the game object already carried a collider of another type.
        /// </summary>
        public MeshCollider MeshCollider => _collider as MeshCollider;

        public MeshRenderItem(MeshRenderObject renderNode, GameObject reference = null) :
            base(renderNode, reference)
        {
            // Runs after the base constructor, which has already created or adopted the game
            // object and wired the common callbacks.
            Init(renderNode);
        }

        /// <summary>
        /// Adopts an EmptyItem's game object in place, so the mesh components are added to that
        /// object and it keeps its parent and children.
        /// </summary>
        public MeshRenderItem(MeshRenderObject renderNode, EmptyItem replacedItem) : base(renderNode, replacedItem)
        {
            Init(renderNode);
        }

        protected override GameObject CreateBaseObject()
        {
            return new GameObject("MeshRenderItem");
        }

        private void Init(MeshRenderObject node)
        {
            // The components must exist before SetNodeAction, which enables them and may fill the
            // mesh buffers.
            InitUnityComponent();
            SetNodeAction(node);
        }

        private void SetNodeAction(MeshRenderObject node)
        {
            SetNodeColorAction(node);
            // From here on the render object calls these delegates. Assigning replaces any handler
            // a previous item had installed.
            node.action = CommonAction;
            node.flatShadingCb = SetFlatShading;
            node.colliderAutoUpdate = SetColliderAutoUpdate;
            node.useColliderCb = SetUseCollider;
            node.useRenderCb = SetUseRender;
            // Applies the current flags now, since the callbacks report only later changes.
            _renderer.enabled = node.UseRender;
            _collider.enabled = node.UseCollider;
            // A mesh present at creation is filled into the buffers here. The Unity mesh receives
            // it on the next Update.
            if (node.Mesh != null)
                UpdateMesh();
        }

        private void InitUnityComponent()
        {
            _renderData = new RenderingMeshData();
            _renderer = _gameObject.GetComponent<MeshRenderer>();
            if (_renderer == null)
            {
                _renderer = _gameObject.AddComponent<MeshRenderer>();
            }
            _filter = _gameObject.GetComponent<MeshFilter>();
            if (_filter == null)
            {
                _filter = _gameObject.AddComponent<MeshFilter>();
            }
            _collider = _gameObject.GetComponent<Collider>();
            if (_collider == null)
            {
                // A MeshCollider is added only when there is no collider of any type. An existing
                // collider of another type is kept unchanged.
                _collider = _gameObject.AddComponent<MeshCollider>();
            }
            if (_filter.sharedMesh == null)
            {
                _umesh = new Mesh();
                // 32-bit indices allow meshes with more than 65535 vertices.
                _umesh.indexFormat = IndexFormat.UInt32;
                _filter.mesh = _umesh;
            }
            else
            {
                // Adopts the filter's existing mesh and marks it as not owned, so OnDestroyItem
                // leaves it alive.
                _umesh = _filter.sharedMesh;
                _umeshDestroyInternal = false;
            }
            // An existing collider of another type gives no MeshCollider and takes no mesh.
            if (MeshCollider != null)
                MeshCollider.sharedMesh = _umesh;
        }



        /// <summary>
        /// Create allocates a new colour array of zeroed colours, sized for the chosen kind, and
        /// refills the buffers. Clear drops the colours.
        /// </summary>
        private void ColorAction(MeshColorAction action, MeshColorType type)
        {
            if (action == MeshColorAction.Clear)
            {
                ClearColor();
            }
            else if (action == MeshColorAction.Create)
            {
                if (type == MeshColorType.Face)
                {
                    CreateFaceColor();
                }
                else if (type == MeshColorType.Vertex)
                {
                    CreateVertexColor();
                }
                else
                {
                    TalmeroDebug.LogError($"ColorAction: Invalid MeshColorType {type} for Create action.");
                }
            }
        }

        /// <summary>
        /// UpdateMesh skips the fill for an unchanged shape, UpdateMeshForced always refills, and
        /// UpdateRender uploads whatever is pending.
        /// </summary>
        private void CommonAction(MeshActionType action)
        {
            if (action == MeshActionType.UpdateMesh)
            {
                UpdateMesh();
            }
            else if (action == MeshActionType.UpdateMeshForced)
            {
                UpdateMesh(true);
            }
            else if (action == MeshActionType.UpdateRender)
            {
                UpdateRenderMesh();
            }
        }

        /// <summary>
        /// Unity triangle indices count render faces, and this translates one into a mesh face id
        /// through FaceMapRenderToMesh. Negative indices, indices past the map and a map that was
        /// never created all give FaceId.InvalidId.
        /// </summary>
        public FaceId MappedFaceId(int unityMeshFaceId)
        {
            if (_renderData == null)
                return FaceId.InvalidId;
            if (_renderData.FaceMapRenderToMesh.Invalid)
                return FaceId.InvalidId;
            if (unityMeshFaceId < 0 || unityMeshFaceId >= _renderData.FaceMapRenderToMesh.Length)
                return FaceId.InvalidId;
            return new FaceId( _renderData.FaceMapRenderToMesh[unityMeshFaceId]);
        }

        private void UpdateRenderType()
        {
            // Layout table: no colours gives UniqueVertexMesh when flat shaded and
            // SharedVertexMesh otherwise; vertex colours always give SharedVertexMesh; face
            // colours give UniqueVertexMesh when flat shaded and UniqueVertexNormalMesh otherwise.
            switch(_MeshColorType)
            {
                case MeshColorType.None:
                    _renderMeshType = _flatShading ? RenderingMeshType.UniqueVertexMesh : RenderingMeshType.SharedVertexMesh;
                    break;
                case MeshColorType.Vertex:
                    // Vertex colours index the shared vertices, so this layout is kept even when
                    // flat shading is on. The log only reports the clash.
                    _renderMeshType = RenderingMeshType.SharedVertexMesh;
                    if (_flatShading)
                    {
                        TalmeroDebug.LogError($"UpdateRenderType: Cannot use vertex color in flat shading mode.");
                    }
                    break;
                case MeshColorType.Face:
                    // Face colours need three unshared vertices per face, which the UniqueVertex
                    // layouts provide.
                    _renderMeshType = _flatShading ? RenderingMeshType.UniqueVertexMesh : RenderingMeshType.UniqueVertexNormalMesh;
                    break;
                default:
                    _renderMeshType = RenderingMeshType.SharedVertexMesh;
                    break;
            }
        }

        /// <summary>
        /// Only fills the native buffers. Nothing reaches the Unity mesh until UpdateRenderMesh
        /// runs.
        /// </summary>
        public void UpdateMesh(bool forced = false)
        {
            if (Destroyed)
                return;
            // A missing or disposed mesh empties the Unity mesh and detaches the collider at once,
            // without waiting for UpdateRenderMesh. It also resets the time, so a later mesh is
            // filled.
            if (Mesh == null || Mesh.Disposed)
            {
                _umesh.Clear(false);
                if (MeshCollider != null)
                    MeshCollider.sharedMesh = null;
                _renderDataModified = false;
                _lastMeshUpdateTime = -1;
                return;
            }

            // UpdateData returns false when the fill was skipped or failed. That leaves any
            // earlier pending upload still flagged.
            bool needComputeData = UpdateData(forced, _renderMeshType);

            if (needComputeData)
            {
                _renderDataModified = true;
            }
        }

        public void UpdateRenderMesh()
        {
            if (Destroyed)
                return;
            // With no new buffers, only pending collider and colour changes are pushed, which
            // keeps the per-frame path cheap.
            if (!_renderDataModified)
            {
                UpdateCollider();
                // update colors
                UpdateMeshColors(false);
                return;
            }

            SnapShotTime timer = new SnapShotTime("UpdateUnity");
            // Clearing first drops the old indices, which could refer past the end of a shorter
            // new vertex array. The false argument keeps the vertex layout.
            _umesh.Clear(false);

            RenderingMeshData data = _renderData;

            // Only the first VertexLength entries are copied, because the reused native buffers
            // can be longer than the current data.
            _umesh.SetVertices(data.vertices, 0, data.VertexLength);
            timer.SnapShot("assign vertices");
            // Three indices per valid face, all placed in a single submesh that spans them.
            _umesh.SetIndexBufferParams(data.FaceIndexLength, IndexFormat.UInt32);
            _umesh.SetIndexBufferData(data.faces, 0, 0, data.FaceIndexLength);
            _umesh.subMeshCount = 1;
            _umesh.SetSubMesh(0, new SubMeshDescriptor(0, data.FaceIndexLength));
            timer.SnapShot("assign faces");

            // Colours must follow the vertices, because UpdateMeshColors checks the array length
            // against the new vertex count and the clear above removed the old colours.
            UpdateMeshColors(true);

            timer.SnapShot("assign colors");

            // The VertexNormal layouts carry precomputed normals; the other layouts let Unity work
            // them out from the triangles.
            if(_renderMeshType == RenderingMeshType.SharedVertexNormalMesh ||
                _renderMeshType == RenderingMeshType.UniqueVertexNormalMesh)
            {
                _umesh.SetNormals(data.normals, 0, data.VertexLength);
            }
            else
            {
                _umesh.RecalculateNormals();
            }
            timer.SnapShot("compute or assign normals");

            _umesh.RecalculateBounds();
            timer.SnapShot("compute bounds");
            // The collider is flagged only after a real upload. The flag keeps the update pending
            // while auto update is off.
            _colliderNeedUpdate = true;

            UpdateCollider(timer);

            _renderDataModified = false;
        }

        /// <summary>
        /// Unless forced, the fill is skipped when both the mesh's shape time and the buffer layout
        /// match the last fill. A layout change from colours or shading therefore refills even an
        /// unchanged shape.
        /// </summary>
        private bool UpdateData(bool forced, RenderingMeshType type)
        {
            if (!forced)
            {
                int meshTime = Mesh.GetShapeTime();
                if (_lastMeshUpdateTime == meshTime && _renderData.RenderType == type)
                    return false;
            }

            if (!FillRenderMeshData(type))
            {
                return false;
            }

            // The time is recorded only after a successful fill, so a failed fill is tried again
            // on the next UpdateMesh.
            _lastMeshUpdateTime = Mesh.GetShapeTime();
            return true;
        }

        private void UpdateCollider(SnapShotTime timer = null)
        {
            if (!_colliderAutoUpdate)
                return;
            if (!_colliderNeedUpdate || _collider == null)
                return;
            _colliderNeedUpdate = false;
            // An empty mesh is not baked but is still assigned. Baking first prepares the
            // collision data that the assignment below then uses.
            if (_umesh.vertexCount != 0)
            {
                Physics.BakeMesh(_umesh.GetEntityId(), false);
            }
            if (MeshCollider != null)
                MeshCollider.sharedMesh = _umesh;
            if (timer != null)
                timer.SnapShot("compute collider");
        }


        /// <summary>
        /// Sizes the buffers for the current mesh and layout, then lets MeshRenderUtil write
        /// vertices, normals, indices and both face maps into them. UpdateData treats a false
        /// return as nothing filled.
        /// </summary>
        private bool FillRenderMeshData(RenderingMeshType type)
        {
            _renderData.SetInternalData(Mesh, type);
            return Talmero.IData.MeshRenderUtil.FillUnityMeshComponent(Mesh,
                _renderData.VerticesWrapper, _renderData.NormalsWrapper, _renderData.FacesWrapper,
                _renderData.FaceMapMeshToRender, _renderData.FaceMapRenderToMesh, _renderData.RenderType);
        }

        /// <summary>
        /// Vertex colours cannot be flat shaded, so flat shading requested while vertex colours are
        /// active is switched back off.
        /// </summary>
        private void SetFlatShading(bool set)
        {
            if (_flatShading != set)
            {
                _flatShading = set;
                if (_MeshColorType == MeshColorType.Vertex && _flatShading)
                {
                    Debug.LogError($"FlatShading: Cannot use vertex color in flat shading mode. Colors will be cleared.");
                    _flatShading = false;
                }
                UpdateRenderType();
                UpdateMesh();
            }
            // Reports the flag actually in effect back to the render object, even when nothing
            // changed, so a refused request is corrected there too.
            if(_renderObj != null && _renderObj is MeshRenderObject meshRenderObj)
            {
                meshRenderObj.SetFlatShading(_flatShading, false);
            }
        }

        private void SetColliderAutoUpdate(bool set)
        {
            _colliderAutoUpdate = set;
        }

        private void SetUseCollider(bool set)
        {
            if(_collider != null)
            {
                _collider.enabled = set;
            }
        }

        private void SetUseRender(bool set)
        {
            if(_renderer != null)
            {
                _renderer.enabled = set;
            }
        }

        protected override Renderer GetRender()
        {
            return _renderer;
        }

        /// <summary>
        /// Runs from the base teardown while the references are still set. It frees the owned Unity
        /// mesh and the native buffers, then drops the delegates set in SetNodeAction.
        /// </summary>
        protected override void OnDestroyItem()
        {
            if (_umesh != null)
            {
                if (_umeshDestroyInternal)
                {
                    _umesh.Clear();
                    UnityEngine.Object.Destroy(_umesh);
                }
                _umesh = null;
            }
            if(_renderData != null)
            {
                _renderData.Dispose();
                _renderData = null;
            }

            if(_renderObj != null)
            {
                if(_renderObj is MeshRenderObject meshRenderObj)
                {
                    meshRenderObj.ClearRenderObjectCB();
                }
            }
        }

        /// <summary>
        /// Called each frame through RenderItemComponent, so the Unity mesh is rebuilt at most once
        /// per frame however many UpdateMesh calls came before.
        /// </summary>
        internal override void Update()
        {
            UpdateRenderMesh();
        }

        /// <summary>
        /// The three SetColors overloads share one name and are told apart by each delegate's
        /// parameter types.
        /// </summary>
        private void SetNodeColorAction(MeshRenderObject node)
        {
            node.colorActionCb = ColorAction;
            node.setColorCb1 = SetColors;
            node.setColorCb2 = SetColors;
            node.setColorCb3 = SetColors;
            node.addColorCb = AddColors;
            node.removeColorCb = RemoveColors;
        }

        /// <summary>
        /// Marks the colours modified only when there were some. The layout changes here, but the
        /// buffers are refilled only on the next UpdateMesh.
        /// </summary>
        private void ClearColor()
        {
            _colorModified = _colors != null;
            _colors = null;
            _MeshColorType = MeshColorType.None;
            UpdateRenderType();
        }

        /// <summary>
        /// One colour per raw vertex, which matches SharedVertexMesh, whose vertex count is the raw
        /// vertex count.
        /// </summary>
        private bool CreateVertexColor()
        {
            if (_flatShading)
            {
                Debug.LogError($"CreateVertexColor: Cannot create vertex color in flat shading mode.");
                return false;
            }
            if (Mesh == null)
                return false;
            MeshInfo meshInfo = Mesh.GetMeshInfo();
            int vertexCount = meshInfo.rawVertexCount;
            _colors = new Color[vertexCount];
            _MeshColorType = MeshColorType.Vertex;
            UpdateRenderType();
            UpdateMesh();
            return true;
        }

        /// <summary>
        /// Three colours per valid face, one for each unshared vertex of the unique layouts. A mesh
        /// with 10 valid faces gets 30 entries.
        /// </summary>
        private bool CreateFaceColor()
        {
            MeshInfo info = Mesh.GetMeshInfo();

            int colorCount = info.validFaceCount * 3;
            _colors = new Color[colorCount];
            _MeshColorType = MeshColorType.Face;

            UpdateRenderType();
            UpdateMesh();

            return true;
        }

        /// <summary>
        /// Fills the whole array with one colour. A kind that differs from the active one is
        /// ignored with a warning.
        /// </summary>
        private void SetColors(Colorf color, MeshColorType MeshColorType)
        {
            if(_colors == null || _MeshColorType != MeshColorType) 
            {
                TalmeroDebug.LogWarning($"SetColors: colors are not initialized or not of type {_MeshColorType}, it will be ignored.");
                return;
            }

            Color uColor = color.Convert();
            Array.Fill(_colors, uColor);
            _colorModified = true;
        }

        /// <summary>
        /// Copies as many colours as both arrays hold and leaves the remaining entries unchanged.
        /// The cast reads Colorf memory as Unity Color, so the two must share the same four-float
        /// layout.
        /// </summary>
        private void SetColors(Colorf[] colors, MeshColorType MeshColorType)
        {
            if (_colors == null || _MeshColorType != MeshColorType)
            {
                TalmeroDebug.LogWarning($"SetColors: colors are not initialized or not of type {_MeshColorType}, it will be ignored.");
                return;
            }
            if (colors == null)
            {
                throw new ArgumentNullException(nameof(colors), "colors must not be null");
            }
            int len = Math.Min(colors.Length, _colors.Length);
            MemoryMarshal.Cast<Colorf, Color>(colors.AsSpan(0, len)).CopyTo(_colors);
            _colorModified = true;
        }

        /// <summary>
        /// Unlike AddColors, this first zeroes every colour, so only the listed ids keep a visible
        /// colour.
        /// </summary>
        private void SetColors(IEnumerable<int> idList, Colorf color, MeshColorType MeshColorType)
        {
            if (_colors == null || _MeshColorType != MeshColorType)
            {
                TalmeroDebug.LogError($"SetColors: colors are not initialized or not of type {_MeshColorType}, it will be ignored.");
                return;
            }

            if (idList == null)
            {
                throw new ArgumentNullException(nameof(idList), "idList must not be null");
            }
            Color uColor = color.Convert();

            Array.Clear(_colors, 0, _colors.Length);

            if (_MeshColorType == MeshColorType.Face)
            {
                int renderFaceLength = _renderData.FaceLength;
                foreach (int id in idList)
                {
                    if (id >= 0 && id < renderFaceLength)
                    {
                        // Each render face owns three consecutive colour slots starting at its
                        // index times three.
                        int colorId = id * 3;
                        _colors[colorId] = uColor;
                        _colors[colorId + 1] = uColor;
                        _colors[colorId + 2] = uColor;
                    }
                }
            }
            else if (_MeshColorType == MeshColorType.Vertex)
            {
                int renderVertexCount = _renderData.VertexLength;
                foreach (int id in idList)
                {
                    // Ids beyond the uploaded vertex count or beyond the colour array are skipped.
                    if (id >= 0 && id < renderVertexCount && id < _colors.Length)
                    {
                        _colors[id] = uColor;
                    }
                }
            }
            else
            {
                TalmeroDebug.LogError($"SetColors: colors are not initialized or not of type {_MeshColorType}, it will be ignored.");
                return;
            }
            _colorModified = true;
        }

        /// <summary>
        /// Paints the listed ids over the current colours and leaves all the others as they are.
        /// Face ids are render face indices, so id 4 writes slots 12 to 14.
        /// </summary>
        private void AddColors(IEnumerable<int> idList, Colorf color, MeshColorType MeshColorType)
        {
            if (_colors == null || _MeshColorType != MeshColorType)
            {
                TalmeroDebug.LogError($"SetColors: colors are not initialized or not of type {_MeshColorType}, it will be ignored.");
                return;
            }

            if (idList == null)
            {
                throw new ArgumentNullException(nameof(idList), "idList must not be null");
            }
            Color uColor = color.Convert();

            if (_MeshColorType == MeshColorType.Face)
            {
                int renderFaceLength = _renderData.FaceLength;
                foreach (int id in idList)
                {
                    if (id >= 0 && id < renderFaceLength)
                    {
                        int colorId = id * 3;
                        _colors[colorId] = uColor;
                        _colors[colorId + 1] = uColor;
                        _colors[colorId + 2] = uColor;
                    }
                }
            }
            else if (_MeshColorType == MeshColorType.Vertex)
            {
                int renderVertexCount = _renderData.VertexLength;
                foreach (int id in idList)
                {
                    if(id >= 0 && id < renderVertexCount && id < _colors.Length)
                    {
                        _colors[id] = uColor;
                    }
                }
            }
            else
            {
                TalmeroDebug.LogError($"SetColors: colors are not initialized or not of type {_MeshColorType}, it will be ignored.");
                return;
            }
            _colorModified = true;
        }

        /// <summary>
        /// Removal paints white with zero alpha over the listed ids. It does not restore any
        /// earlier colour.
        /// </summary>
        private void RemoveColors(IEnumerable<int> idList, MeshColorType MeshColorType)
        {
            AddColors(idList, new Colorf(1, 1, 1, 0), MeshColorType);
        }

        /// <summary>
        /// forced is passed after a full upload, because that upload cleared the mesh and its
        /// colours must be set again.
        /// </summary>
        private void UpdateMeshColors(bool forced)
        {
            if (!forced && !_colorModified)
                return;
            if(_umesh == null)
            {
                TalmeroDebug.LogError($"UpdateMeshColors: Unity mesh is null");
                return;
            }
            int meshVertexCount = _umesh.vertexCount;
            // A length mismatch, for example face colours sized for a layout not yet uploaded, is
            // logged and skipped. The modified flag is still cleared, so the colours wait for the
            // next forced upload.
            if (_colors != null && _colors.Length != meshVertexCount)
            {
                TalmeroDebug.LogError($"color length mismatch - {_colors.Length} / {meshVertexCount}");
            }
            else
            {
                _umesh.SetColors(_colors);
            }
            _colorModified = false;
        }
    }
}
