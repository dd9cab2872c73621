/*
 * Keeps a set of distinct element ids selected on one mesh, which is fixed at construction and
 * must not be null. The base class owns the backing hash set and handles membership tests,
 * clearing and enumeration. Subclasses decide how ids are added and removed. MeshVertSelection
 * adds a vertex only if the mesh reports it valid, and can be seeded from a face selection by
 * selecting the corners of each selected face.
 */
using Talmero.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Talmero.IData
{
    public abstract class MeshSelectionBase<T> : IEnumerable<T> where T : struct
    {
        /// <summary>
        /// A hash set means a repeated id is stored once, so Count is the number of distinct
        /// selected ids.
        /// </summary>
        protected HashSet<T> _selected;
        protected IReadOnlyMesh  _mesh;
        public IReadOnlyMesh Mesh => _mesh;
        public int Count => _selected.Count;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public abstract bool Select(T id);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public abstract int Selects(IEnumerable<T> ids);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public abstract bool Deselect(T id);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public abstract int Deselects(IEnumerable<T> ids);

        private MeshSelectionBase()
        {
            _selected = new HashSet<T>();
        }
        protected MeshSelectionBase(IReadOnlyMesh mesh)
        {
            _mesh = mesh ?? throw new ArgumentNullException("mesh");
            _selected = new HashSet<T>();
        }
        /// <summary>
        /// Adds straight to the set with no mesh validation; returns false when the id was already
        /// present.
        /// </summary>
        protected bool SelectUnchecked(T id)
        {
            return _selected.Add(id);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Clear()
        {
            _selected.Clear();
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(T id)
        {
            return _selected.Contains(id);
        }
        /// <summary>
        /// Yields the live set in hash order, so changing the selection during enumeration makes
        /// the enumerator throw.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return _selected.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        /// <summary>
        /// Returns a new array, so later selection changes do not affect it.
        /// </summary>
        public T[] ToArray()
        {
            return _selected.ToArray();
        }

    }
    public class MeshVertSelection : MeshSelectionBase<VertId>
    {
        public MeshVertSelection(IReadOnlyMesh mesh) : base(mesh) { }
        /// <summary>
        /// Corners shared by several selected faces are added once, because the set rejects
        /// repeats; two faces sharing an edge give four vertices, not six.
        /// </summary>
        public MeshVertSelection(MeshFaceSelection fSel) : base (fSel.Mesh)
        {
            foreach(var fid in fSel)
            {
                var verts = Mesh.GetFaceVerts(fid);
                foreach(var vid in verts)
                {
                    Select(vid);
                }
            }
        }

		public override bool Deselect(VertId id)
		{
            return _selected.Remove(id);
        }

		/// <summary>
		/// Counts only ids actually removed, so absent or repeated ids add nothing; with a
		/// selected, {a, a, b} returns 1.
		/// </summary>
		public override int Deselects(IEnumerable<VertId> ids)
		{
            int count = 0;
			foreach (var id in ids)
            {
                if (_selected.Remove(id)) count++;
            }
            return count;
        }

		public override bool Select(VertId id)
		{
            // The validity check runs first and short-circuits, so an invalid id never reaches the
            // set.
            return _mesh.IsValid(id) && _selected.Add(id);
		}

		/// <summary>
		/// Returns how many ids were newly added; invalid ids and ones already selected are skipped
		/// silently.
		/// </summary>
		public override int Selects(IEnumerable<VertId> ids)
		{
            int count = 0;
            foreach(var id in ids)
            {
                if(_mesh.IsValid(id) && _selected.Add(id))
                    count++;
            }
            return count;
		}
	}
}
