using Talmero.Core;
using System;
using System.Collections.Generic;

namespace Talmero.IData
{
    /// <summary>
    /// A set of faces of one mesh that can grow across shared edges.
    /// </summary>
    public class MeshFaceSelection : MeshSelectionBase<FaceId>
    {
        public MeshFaceSelection(IReadOnlyMesh mesh) : base(mesh) { }

        public override bool Select(FaceId id)
        {
            return _mesh.IsValid(id) && _selected.Add(id);
        }

        public override int Selects(IEnumerable<FaceId> ids)
        {
            int count = 0;
            foreach (var id in ids)
            {
                if (Select(id)) count++;
            }
            return count;
        }

        public override bool Deselect(FaceId id)
        {
            return _selected.Remove(id);
        }

        public override int Deselects(IEnumerable<FaceId> ids)
        {
            int count = 0;
            foreach (var id in ids)
            {
                if (_selected.Remove(id)) count++;
            }
            return count;
        }

        /// <summary>
        /// Adds, ring by ring, the faces that share an edge with the selection and pass the
        /// filter. A negative ring count grows until no face is added.
        /// </summary>
        public void ExpandFaceWithEdge(int rings, Func<IMesh, FaceId, bool> filter)
        {
            var front = new List<FaceId>(_selected);
            for (int ring = 0; front.Count > 0 && (rings < 0 || ring < rings); ring++)
            {
                var next = new List<FaceId>();
                foreach (var fid in front)
                {
                    foreach (var neighbour in _mesh.GetFaceFaces(fid))
                    {
                        if (neighbour && !_selected.Contains(neighbour) && filter(_mesh as IMesh, neighbour) && _selected.Add(neighbour))
                            next.Add(neighbour);
                    }
                }
                front = next;
            }
        }
    }
}
