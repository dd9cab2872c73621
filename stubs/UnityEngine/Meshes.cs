// Stand-in for the Unity engine (see README.md): meshes, which hold their vertex data, index
// buffer and sub-meshes and compute normals for real; the mesh filter and the
// renderers, which hold their mesh, materials, line positions and flags. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] _vertices = Array.Empty<Vector3>();
        private Vector3[] _normals = Array.Empty<Vector3>();
        private Color[] _colors = Array.Empty<Color>();
        private int[] _indices = Array.Empty<int>();
        private SubMeshDescriptor[] _subMeshes = { new SubMeshDescriptor(0, 0) };

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        public int vertexCount => _vertices.Length;

        public Vector3[] vertices => (Vector3[])_vertices.Clone();

        /// <summary>
        /// Empty when the mesh has no normals or colours.
        /// </summary>
        public Vector3[] normals => (Vector3[])_normals.Clone();
        public Color[] colors => (Color[])_colors.Clone();

        /// <summary>
        /// The indices of all sub-meshes, one after the other.
        /// </summary>
        public int[] triangles => _subMeshes.SelectMany(SubMeshIndices).ToArray();

        /// <summary>
        /// Setting it adds empty sub-meshes or drops the last ones.
        /// </summary>
        public int subMeshCount
        {
            get => _subMeshes.Length;
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                int old = _subMeshes.Length;
                Array.Resize(ref _subMeshes, value);
                for (int i = old; i < value; i++) _subMeshes[i] = new SubMeshDescriptor(0, 0);
            }
        }

        /// <summary>
        /// Drops the vertex data, the indices and the sub-meshes (one empty sub-mesh is left).
        /// </summary>
        public void Clear(bool keepVertexLayout = true)
        {
            _vertices = Array.Empty<Vector3>();
            _normals = Array.Empty<Vector3>();
            _colors = Array.Empty<Color>();
            _indices = Array.Empty<int>();
            _subMeshes = new[] { new SubMeshDescriptor(0, 0) };
        }

        /// <summary>
        /// A new vertex count drops the normals and colours, which no longer match.
        /// </summary>
        public void SetVertices(Vector3[] inVertices) => AssignVertices((Vector3[])(inVertices ?? Array.Empty<Vector3>()).Clone());

        /// <summary>
        /// The elements must have the layout of a Vector3 (three floats).
        /// </summary>
        public void SetVertices<T>(NativeArray<T> inVertices, int start, int length) where T : struct
            => AssignVertices(inVertices.CopyAs<Vector3>(start, length));

        private void AssignVertices(Vector3[] v)
        {
            if (v.Length != _vertices.Length)
            {
                _normals = Array.Empty<Vector3>();
                _colors = Array.Empty<Color>();
            }
            _vertices = v;
        }

        public void SetNormals(Vector3[] inNormals)
        {
            if (MatchesVertices(inNormals?.Length ?? 0, "normals")) _normals = (Vector3[])(inNormals ?? Array.Empty<Vector3>()).Clone();
        }

        public void SetNormals<T>(NativeArray<T> inNormals, int start, int length) where T : struct
        {
            if (MatchesVertices(length, "normals")) _normals = inNormals.CopyAs<Vector3>(start, length);
        }

        /// <summary>
        /// Null or empty removes the colours.
        /// </summary>
        public void SetColors(Color[] inColors)
        {
            if (MatchesVertices(inColors?.Length ?? 0, "colors")) _colors = (Color[])(inColors ?? Array.Empty<Color>()).Clone();
        }

        /// <summary>
        /// Checked as in the engine (channel 0 only), but not kept: nothing reads the uvs back.
        /// </summary>
        public void SetUVs(int channel, Vector2[] uvs)
        {
            if (channel != 0) throw new ArgumentOutOfRangeException(nameof(channel), "The stand-in holds uv channel 0 only.");
            MatchesVertices(uvs?.Length ?? 0, "uvs");
        }

        /// <summary>
        /// An array for a vertex channel must be empty or as long as the vertices; otherwise it
        /// is refused with an error, as in the engine.
        /// </summary>
        private bool MatchesVertices(int length, string channel)
        {
            if (length == 0 || length == _vertices.Length) return true;
            Debug.LogError($"Mesh.{channel} is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
            return false;
        }

        /// <summary>
        /// Sets the indices of one sub-mesh (adding sub-meshes up to it). A list that is not whole
        /// triangles of existing vertices is refused with an error, as in the engine.
        /// </summary>
        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0) throw new ArgumentOutOfRangeException(nameof(submesh));
            if (triangles == null || triangles.Length % 3 != 0 || triangles.Any(i => i < 0 || i >= _vertices.Length))
            {
                Debug.LogError("Failed setting triangles: the indices must come in threes and name vertices of the mesh.");
                return;
            }
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;

            var parts = _subMeshes.Select(d => SubMeshIndices(d).ToArray()).ToArray();
            parts[submesh] = (int[])triangles.Clone();
            _indices = parts.SelectMany(p => p).ToArray();
            int start = 0;
            for (int i = 0; i < parts.Length; i++)
            {
                _subMeshes[i] = new SubMeshDescriptor(start, parts[i].Length);
                start += parts[i].Length;
            }
        }

        /// <summary>
        /// Sizes the index buffer; indices already in it are kept as far as they fit.
        /// </summary>
        public void SetIndexBufferParams(int indexCount, IndexFormat format)
        {
            if (indexCount < 0) throw new ArgumentOutOfRangeException(nameof(indexCount));
            Array.Resize(ref _indices, indexCount);
            indexFormat = format;
        }

        /// <summary>
        /// Copies count indices from data[dataStart] to the index buffer at meshBufferStart; the
        /// elements must be 32-bit for UInt32 and 16-bit for UInt16.
        /// </summary>
        public void SetIndexBufferData<T>(NativeArray<T> data, int dataStart, int meshBufferStart, int count) where T : struct
        {
            if (meshBufferStart < 0 || meshBufferStart + count > _indices.Length)
                throw new ArgumentOutOfRangeException(nameof(count), "The data does not fit the index buffer set by SetIndexBufferParams.");
            int[] values = indexFormat == IndexFormat.UInt32
                ? data.CopyAs<int>(dataStart, count)
                : data.CopyAs<ushort>(dataStart, count).Select(i => (int)i).ToArray();
            Array.Copy(values, 0, _indices, meshBufferStart, count);
        }

        public void SetSubMesh(int index, SubMeshDescriptor desc)
        {
            if (index < 0 || index >= subMeshCount) throw new ArgumentOutOfRangeException(nameof(index), "Set subMeshCount first.");
            if (desc.indexStart < 0 || desc.indexCount < 0 || desc.indexStart + desc.indexCount > _indices.Length)
                throw new ArgumentException("The sub-mesh lies outside the index buffer.", nameof(desc));
            _subMeshes[index] = desc;
        }

        private IEnumerable<int> SubMeshIndices(SubMeshDescriptor d) => _indices.Skip(d.indexStart).Take(d.indexCount);

        /// <summary>
        /// Each vertex gets the normalised sum of the face normals (area weighted) of the triangles
        /// that use it; a triangle's front is where its corners turn clockwise.
        /// </summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[_vertices.Length];
            int[] t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 a = _vertices[t[i]], b = _vertices[t[i + 1]], c = _vertices[t[i + 2]];
                Vector3 n = Vector3.Cross(b - a, c - a);
                sums[t[i]] += n;
                sums[t[i + 1]] += n;
                sums[t[i + 2]] += n;
            }
            _normals = sums.Select(n => n.normalized).ToArray();
        }

        /// <summary>
        /// Does nothing: the stand-in culls nothing, so the bounds are neither kept nor read.
        /// </summary>
        public void RecalculateBounds() { }
    }

    /// <summary>
    /// Holds the mesh a renderer on the same object would draw. mesh is the same as sharedMesh
    /// (the stand-in makes no per-object copy).
    /// </summary>
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get => sharedMesh;
            set => sharedMesh = value;
        }
    }

    public class Renderer : Component
    {
        private Material[] _materials = Array.Empty<Material>();

        public bool enabled { get; set; } = true;

        /// <summary>
        /// A copy of the material slots; a null array is taken as no slots.
        /// </summary>
        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = value == null ? Array.Empty<Material>() : (Material[])value.Clone();
        }

        /// <summary>
        /// The first slot; setting it leaves that one slot only.
        /// </summary>
        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set => _materials = new[] { value };
        }

        /// <summary>
        /// The first slot. The engine hands out a copy of it for this object; the stand-in hands
        /// out the shared one.
        /// </summary>
        public Material material
        {
            get => sharedMaterial;
            set => sharedMaterial = value;
        }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// Holds its positions (in world or local space, by useWorldSpace), widths and loop flag.
    /// </summary>
    public sealed class LineRenderer : Renderer
    {
        private Vector3[] _positions = Array.Empty<Vector3>();

        /// <summary>
        /// Growing adds positions at the origin; shrinking drops the last ones.
        /// </summary>
        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, Math.Max(0, value));
        }

        /// <summary>
        /// An index outside 0..positionCount-1 is refused with an error, as in the engine.
        /// </summary>
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= _positions.Length)
            {
                Debug.LogError($"LineRenderer.SetPosition index out of bounds! ({index} of {_positions.Length})");
                return;
            }
            _positions[index] = position;
        }

        public Vector3 GetPosition(int index) => _positions[index];

        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool loop { get; set; }
        public bool useWorldSpace { get; set; } = true;
    }

    public enum PrimitiveType
    {
        Sphere,
        Cylinder,
        Cube,
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16,
        UInt32,
    }

    public enum ShadowCastingMode
    {
        Off,
        On,
    }

    /// <summary>
    /// A sub-mesh: a range of the mesh's index buffer, drawn as triangles.
    /// </summary>
    public struct SubMeshDescriptor
    {
        public SubMeshDescriptor(int indexStart, int indexCount)
        {
            this.indexStart = indexStart;
            this.indexCount = indexCount;
        }

        public int indexStart { get; set; }
        public int indexCount { get; set; }
    }
}
