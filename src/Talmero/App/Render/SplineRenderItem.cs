/*
 * Draws a SplineRenderObject as a tube mesh with an optional MeshCollider. Init subscribes to the
 * spline's change and collider callbacks and finds or adds the filter, renderer and collider, plus
 * one Unity mesh that this item owns. A change only marks the item dirty. Update then asks the
 * spline to update its curves, and RefreshSpline rebuilds the tube once from the curves, radius,
 * segments and projection, handing the mesh to the collider while it is enabled. OnDestroyItem
 * detaches the callbacks and destroys the owned mesh.
 */
using Talmero.Core;
using Talmero.IData;
using UnityEngine;

namespace Talmero.App.Render
{
    public partial class SplineRenderItem : RenderItemBase
    {
        /// <summary>
        /// Owned by this item and destroyed with it. The filter and the collider both use it.
        /// </summary>
        private Mesh _umesh;
        private MeshRenderer _meshRender;
        private MeshFilter _meshFilter;
        private MeshCollider _meshCollider;

        /// <summary>
        /// Set by OnSplineChanged and SetProjectionMesh and consumed once per Update, so many
        /// changes within one frame cost a single rebuild.
        /// </summary>
        private bool _dirty = false;
        /// <summary>
        /// Cleared only after the collider has taken the mesh while enabled, so a rebuild made
        /// while the collider is off reaches it once SetUseCollider(true) runs.
        /// </summary>
        private bool _colliderDirty = false;

        private SplineRenderObject _splineRenderObject;

        protected override Renderer GetRender()
        {
            return _meshRender;
        }

        public SplineRenderItem(SplineRenderObject obj, GameObject unityObj = null) :
            base(obj, unityObj)
        {
            _splineRenderObject = obj;
            // Init runs after the base constructor, because it reads the spline object assigned
            // just above.
            Init();
        }

        protected override GameObject CreateBaseObject()
        {
            return new GameObject("SplineRenderItem");
        }

        protected override void OnDestroyItem()
        {
            if(_splineRenderObject == null)
                return;
            ClearCallback();
            if(_umesh != null)
            {
                UnityEngine.Object.Destroy(_umesh);
                _umesh = null;
            }
        }

        private void Init()
        {
            // Removing before adding keeps one subscription per handler if Init runs again.
            _splineRenderObject.splineChangedEvent -= OnSplineChanged;
            _splineRenderObject.splineChangedEvent += OnSplineChanged;
            _splineRenderObject.useColliderCB -= SetUseCollider;
            _splineRenderObject.useColliderCB += SetUseCollider;
            if (_meshRender == null)
            {
                _meshRender = _gameObject.GetComponent<MeshRenderer>();
                if (_meshRender == null)
                {
                    _meshRender = _gameObject.AddComponent<MeshRenderer>();
                }
            }
            if (_meshFilter == null)
            {
                _meshFilter = _gameObject.GetComponent<MeshFilter>();
                if (_meshFilter == null)
                {
                    _meshFilter = _gameObject.AddComponent<MeshFilter>();
                }
            }
            if (_meshCollider == null)
            {
                _meshCollider = _gameObject.GetComponent<MeshCollider>();
                if (_meshCollider == null)
                {
                    _meshCollider = _gameObject.AddComponent<MeshCollider>();
                }
                // The enabled state is copied only when the collider is first looked up here.
                // Later changes arrive through SetUseCollider.
                _meshCollider.enabled = _splineRenderObject.UseCollider;
            }
            if (_umesh == null)
            {
                // A new mesh is always created here and replaces whatever mesh the filter held
                // before.
                _umesh = new Mesh();
                _umesh.name = "SplineMesh";
                _meshFilter.sharedMesh = _umesh;
                _meshCollider.sharedMesh = _umesh;
            }
        }

        private void SetUseCollider(bool use)
        {
            if (_meshCollider != null)
            {
                _meshCollider.enabled = use;
            }
            if (use)
            {
                UpdateCollider();
            }
        }

        private void ClearCallback()
        {
            if (_splineRenderObject == null)
                return;
            _splineRenderObject.splineChangedEvent -= OnSplineChanged;
            _splineRenderObject.useColliderCB -= SetUseCollider;
        }

        private void OnSplineChanged()
        {
            if (_meshRender == null)
                throw new System.NullReferenceException("LineRenderer is not initialized.");
            // Only marks the tube for rebuilding. The work happens in the next Update.
            _dirty = true;
        }

        private void RefreshSpline()
        {
            if (!_dirty)
                return;
            _dirty = false;
            if (_umesh == null)
            {
                TalmeroDebug.LogError($"SplineRenderItem[RefreshSpline]: Mesh is null");
                return;
            }

            var uMesh = UnityMeshUtils.ComputeTubeMesh(_splineRenderObject.Curves, _splineRenderObject.Radius,
                _splineRenderObject.RadiusSegments, _splineRenderObject.Segment, _splineRenderObject.Projection);
            _umesh.Clear(false);
            // With no result, or with missing vertex or triangle arrays, the owned mesh stays
            // cleared and the tube disappears until the next change.
            if(uMesh == null || uMesh.vertices == null || uMesh.triangles == null)
            {
                return;
            }
            _umesh.SetVertices(uMesh.vertices);
            _umesh.SetTriangles(uMesh.triangles, 0);
            if(uMesh.normals != null)
            {
                _umesh.SetNormals(uMesh.normals);
            }
            else
            {
                // Without supplied normals, Unity computes them from the triangles.
                _umesh.RecalculateNormals();
            }
            if(uMesh.uv != null)
            {
                _umesh.SetUVs(0, uMesh.uv);
            }
            _umesh.RecalculateBounds();
            _colliderDirty = true;
            UpdateCollider();
        }

        private void UpdateCollider()
        {
            if (!_colliderDirty)
                return;
            if (_meshCollider.enabled)
            {
                // BakeMesh prepares the collision data before the mesh is assigned to the
                // collider.
                Physics.BakeMesh(_umesh.GetEntityId(), false);
                _meshCollider.sharedMesh = _umesh;
                _colliderDirty = false;
            }
        }

        internal override void Update()
        {
            // The curves are brought up to date before RefreshSpline reads them.
            _splineRenderObject?.UpdateCurves(false);
            RefreshSpline();
        }

        /// <summary>
        /// The given mesh is not stored. This only requests a rebuild, which reads the projection
        /// from the render object.
        /// </summary>
        public void SetProjectionMesh(IMesh mesh)
        {
            _dirty = true;
        }

    }
}
