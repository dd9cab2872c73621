/*
 * Holds the native buffers a mesh is converted into for Unity: vertex positions, optional normals,
 * triangle indices, and two face maps between mesh face ids and render faces. SetInternalData
 * sizes the buffers for a mesh and a layout. It grows a buffer only when it is too small and
 * otherwise reuses it, so a buffer can be longer than the current data, and the length properties
 * give the part in use. The wrapper properties expose raw pointers for the filler to write into,
 * and Dispose frees every allocated buffer.
 */
using System;
using Talmero.Core;
using Talmero.IData;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace Talmero.App.Render
{
    internal class RenderingMeshData : IDisposable
    {
        /// <summary>
        /// Public so MeshRenderItem can pass them straight to the Mesh APIs along with explicit
        /// lengths.
        /// </summary>
        public NativeArray<Vector3f> vertices;
        public NativeArray<Vector3f> normals;
        public NativeArray<int> faces;
        public NativeArray<int> faceMapMeshToRender;
        public NativeArray<int> faceMapRenderToMesh;
        private RenderingMeshType _renderMeshType;
        
        /// <summary>
        /// Copied from the last MeshSimpleInfo. The raw face count sizes the mesh-to-render map,
        /// and the valid face count sizes the index buffer and the render-to-mesh map.
        /// </summary>
        private int _rawVertexCount;
        private int _rawFaceCount;
        private int _validVertexCount;
        private int _validFaceCount;


        /// <summary>
        /// Points at the buffer's memory with its full allocated length, which can exceed
        /// VertexLength, and is default while nothing is allocated. The pointer is valid only until
        /// the buffer is reallocated or disposed, so a wrapper must not be kept across
        /// SetInternalData.
        /// </summary>
        public TalmeroNativeArrayWrapper<Vector3f> VerticesWrapper
        {
            get
            {
                if (!this.vertices.IsCreated)
                {
                    return default;
                }

                unsafe
                {
                    return new TalmeroNativeArrayWrapper<Vector3f>(
                        (IntPtr)NativeArrayUnsafeUtility.GetUnsafePtr(this.vertices),
                        this.vertices.Length);
                }
            }
        }

        /// <summary>
        /// Stays default until a layout with normals first allocates the buffer. After that the
        /// buffer remains allocated for the other layouts too.
        /// </summary>
        public TalmeroNativeArrayWrapper<Vector3f> NormalsWrapper
        {
            get
            {
                if (!this.normals.IsCreated)
                {
                    return default;
                }

                unsafe
                {
                    return new TalmeroNativeArrayWrapper<Vector3f>(
                        (IntPtr)NativeArrayUnsafeUtility.GetUnsafePtr(this.normals),
                        this.normals.Length);
                }
            }
        }

        public TalmeroNativeArrayWrapper<int> FacesWrapper
        {
            get
            {
                if (!this.faces.IsCreated)
                {
                    return default;
                }

                unsafe
                {
                    return new TalmeroNativeArrayWrapper<int>((IntPtr)NativeArrayUnsafeUtility.GetUnsafePtr(this.faces),
                        this.faces.Length);
                }
            }
        }


        public TalmeroNativeArrayWrapper<int> FaceMapMeshToRender
        {
            get
            {
                if (!this.faceMapMeshToRender.IsCreated)
                {
                    return default;
                }

                unsafe
                {
                    return new TalmeroNativeArrayWrapper<int>(
                        (IntPtr)NativeArrayUnsafeUtility.GetUnsafePtr(this.faceMapMeshToRender),
                        this.faceMapMeshToRender.Length);
                }
            }
        }


        public TalmeroNativeArrayWrapper<int> FaceMapRenderToMesh
        {
            get
            {
                if (!this.faceMapRenderToMesh.IsCreated)
                {
                    return default;
                }

                unsafe
                {
                    return new TalmeroNativeArrayWrapper<int>(
                        (IntPtr)NativeArrayUnsafeUtility.GetUnsafePtr(this.faceMapRenderToMesh),
                        this.faceMapRenderToMesh.Length);
                }
            }
        }


        public RenderingMeshType RenderType => _renderMeshType;
        /// <summary>
        /// The number of vertices in use for the current layout, not the allocated length.
        /// </summary>
        public int VertexLength => _vertexLength;
        public int FaceLength => _faceLength;
        /// <summary>
        /// Three indices per valid face: 100 valid faces give 300 indices.
        /// </summary>
        public int FaceIndexLength => _validFaceCount * 3;

        private int _vertexLength = 0;
        private int _faceLength = 0;

        /// <summary>
        /// Reads the counts from the mesh and passes them on. A null mesh throws.
        /// </summary>
        public void SetInternalData(IReadOnlyMesh mesh, RenderingMeshType type)
        {
            if (mesh is null)
            {
                throw new ArgumentNullException("mesh must not be null");
            }

            var meshInfo = mesh.GetMeshInfoSimple();
            SetInternalData(meshInfo, type);
        }

        public void SetInternalData(MeshSimpleInfo meshInfo, RenderingMeshType type)
        {
            _rawVertexCount = meshInfo.rawVertexCount;
            _validVertexCount = meshInfo.validVertexCount;
            _rawFaceCount = meshInfo.rawFaceCount;
            _validFaceCount = meshInfo.validFaceCount;

            // The render face count is the valid face count in every layout.
            this._faceLength = _validFaceCount;
            this._vertexLength = _rawVertexCount;
            this._renderMeshType = type;

            // The unique layouts give each face three vertices of its own, so 100 valid faces need
            // 300 vertices whatever the raw vertex count is. The shared layouts keep one vertex
            // per raw vertex.
            if (type == RenderingMeshType.UniqueVertexNormalMesh || type == RenderingMeshType.UniqueVertexMesh)
            {
                this._vertexLength = _validFaceCount * 3;
            }
            else
            {
                this._vertexLength = _rawVertexCount;
            }


            {
                // Buffers only grow. One that is large enough is reused with its old contents, and
                // new ones are left uninitialised, so only the part written by a fill may be read.
                if (!this.vertices.IsCreated || (this.vertices.Length < this._vertexLength))
                {
                    if (this.vertices.IsCreated)
                    {
                        this.vertices.Dispose();
                    }

                    this.vertices = new NativeArray<Vector3f>(this._vertexLength, Allocator.Persistent,
                        NativeArrayOptions.UninitializedMemory);
                }

                // Normals are allocated only for the layouts that carry precomputed normals.
                if (type == RenderingMeshType.UniqueVertexNormalMesh || type == RenderingMeshType.SharedVertexNormalMesh)
                {
                    if (!this.normals.IsCreated || (this.normals.Length < this._vertexLength))
                    {
                        if (this.normals.IsCreated)
                        {
                            this.normals.Dispose();
                        }

                        this.normals = new NativeArray<Vector3f>(this._vertexLength, Allocator.Persistent,
                            NativeArrayOptions.UninitializedMemory);
                    }
                }

                if (!this.faces.IsCreated || (this.faces.Length < (this._faceLength * 3)))
                {
                    if (this.faces.IsCreated)
                    {
                        this.faces.Dispose();
                    }

                    this.faces = new NativeArray<int>(this._faceLength * 3, Allocator.Persistent,
                        NativeArrayOptions.UninitializedMemory);
                }



                // Indexed by mesh face id, so sized by the raw face count.
                if (!this.faceMapMeshToRender.IsCreated || (this.faceMapMeshToRender.Length < _rawFaceCount))
                {
                    if (this.faceMapMeshToRender.IsCreated)
                    {
                        this.faceMapMeshToRender.Dispose();
                    }

                    this.faceMapMeshToRender = new NativeArray<int>(_rawFaceCount, Allocator.Persistent,
                        NativeArrayOptions.UninitializedMemory);
                }

                // Indexed by render face, so sized by the valid face count, unlike the other map;
                // both counts must be kept current.
                if (!this.faceMapRenderToMesh.IsCreated || (this.faceMapRenderToMesh.Length < _validFaceCount))
                {
                    if (this.faceMapRenderToMesh.IsCreated)
                    {
                        this.faceMapRenderToMesh.Dispose();
                    }

                    this.faceMapRenderToMesh = new NativeArray<int>(_validFaceCount, Allocator.Persistent,
                        NativeArrayOptions.UninitializedMemory);
                }
            }
        }

        /// <summary>
        /// Frees only the buffers that were allocated, so it can run before any fill. Persistent
        /// native memory is not collected on its own, which is why MeshRenderItem calls this when
        /// it is destroyed.
        /// </summary>
        public void Dispose()
        {
            if (this.vertices.IsCreated)
            {
                this.vertices.Dispose();
            }

            if (this.normals.IsCreated)
            {
                this.normals.Dispose();
            }

            if (this.faces.IsCreated)
            {
                this.faces.Dispose();
            }

            if (faceMapMeshToRender.IsCreated)
            {
                faceMapMeshToRender.Dispose();
            }

            if (faceMapRenderToMesh.IsCreated)
            {
                faceMapRenderToMesh.Dispose();
            }
        }
    }
}
