/*
 * Measures the signed gap between each pair of neighbouring teeth in each arch for one treatment
 * step. GetInterproximalGaps splits the teeth that have a live mesh into upper and lower lists and
 * sorts them. CalculateForArch then walks each adjacent pair. A pair is measured by projecting
 * every vertex of each tooth onto the other tooth's surface, in both directions and in parallel,
 * and keeping the smallest signed value, where negative means overlap. Two caches persist between
 * calls: per-tooth projection data, and per-pair distances keyed by pose hashes and mesh
 * instances.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Talmero.App;
using Talmero.Core;
using Talmero.IData;

public class InterproximalGapCalculator
{
	/// <summary>
	/// Records the pose hashes and mesh instances a pair's distance was computed from; hash1 and
	/// mesh1 belong to the earlier tooth in sorted order.
	/// </summary>
	private struct PairCacheEntry
	{
		public ulong hash1;

		public ulong hash2;

		public IMesh mesh1;

		public IMesh mesh2;

		public double dist;
	}

	/// <summary>
	/// Search margin added to the gap between the world boxes; source vertices farther than gap
	/// plus this margin outside the target's box are skipped.
	/// </summary>
	private const double MAX_OVERLAP_MM = 2.0; 

	/// <summary>
	/// An entry is replaced when the mesh instance stored for that tooth differs from the one
	/// passed in (see GetMeshData).
	/// </summary>
	private readonly Dictionary<ToothId, MeshProjectionEntry> _meshDataCache = new Dictionary<ToothId, MeshProjectionEntry>();
	/// <summary>
	/// Keys are ordered pairs in sorted arch order, so each neighbouring pair has exactly one key.
	/// </summary>
	private readonly Dictionary<(ToothId, ToothId), PairCacheEntry> _pairCache = new Dictionary<(ToothId, ToothId), PairCacheEntry>();

	/// <summary>
	/// Built once per mesh in local space and reused for every pose, because poses are applied to
	/// the query points rather than to the mesh.
	/// </summary>
	private class MeshProjectionEntry
	{
		public readonly IMesh Mesh;
		public readonly MeshProjection Projection;
		public readonly Vector3d[] Vertices;

		public MeshProjectionEntry(IMesh m)
		{
			Mesh = m;
			Projection = new MeshProjection(m);
			Vector3i[] tris = null;
			MeshAPI.ExtractMeshData(m, out Vertices, out tris);
			Projection.Project(m.GetBoundingBox().Center);
		}
	}

	public List<InterproximalGapInfo> GetInterproximalGaps(TreatmentStepInfo stepInfo)
	{
		var results = new List<InterproximalGapInfo>();
		// A null step, null containers or null tooth data yields an empty list.
		if (stepInfo?.infoContainers == null || stepInfo.MeshInfo?.teethData == null) return results;

		var teethDict = stepInfo.MeshInfo.teethData;
		var upper = new List<ToothId>();
		var lower = new List<ToothId>();

		foreach (var id in stepInfo.infoContainers.Keys)
		{
			// Teeth whose mesh is missing, null or disposed are left out, so the teeth on either
			// side of them become a measured pair.
			if (teethDict.TryGetValue(id, out var m) && m != null && !m.Disposed)
			{
				if (id.IsUpper) upper.Add(id);
				else lower.Add(id);
			}
		}

		// Adjacency follows ToothId's own ordering; upper and lower teeth are never paired
		// together.
		upper.Sort();
		lower.Sort();

		CalculateForArch(upper, stepInfo, teethDict, results);
		CalculateForArch(lower, stepInfo, teethDict, results);

		return results;
	}

	private void CalculateForArch(List<ToothId> sorted, TreatmentStepInfo stepInfo, Dictionary<ToothId, IMesh> teethDict, List<InterproximalGapInfo> results)
	{
		// n teeth give n - 1 pairs; an arch with zero or one tooth adds nothing.
		for (int i = 0; i + 1 < sorted.Count; i++)
		{
			ToothId idA = sorted[i];
			ToothId idB = sorted[i + 1];

			var infoA = stepInfo.infoContainers[idA];
			var infoB = stepInfo.infoContainers[idB];

			ulong hashA = GetHash(infoA);
			ulong hashB = GetHash(infoB);

			// A pair is reused only while both teeth keep the exact pose and the same mesh instances
			// they had when it was stored; the hashes compare raw double bits, so even a tiny change
			// in pose forces a new measurement.
			if (_pairCache.TryGetValue((idA, idB), out var cached) && cached.hash1 == hashA && cached.hash2 == hashB
				&& cached.mesh1 == teethDict[idA] && cached.mesh2 == teethDict[idB])
			{
				results.Add(new InterproximalGapInfo(idA, idB, cached.dist));
				continue;
			}

			// Reached only on a cache miss, so projection data is built lazily for teeth whose
			// pair actually needs measuring.
			var dataA = GetMeshData(idA, teethDict[idA]);
			var dataB = GetMeshData(idB, teethDict[idB]);

			var matA = TreatmentTransformUtils.GenerateTransform(infoA);
			var matB = TreatmentTransformUtils.GenerateTransform(infoB);

			double dist = GetMinimumDistance(dataA, matA, dataB, matB);
			_pairCache[(idA, idB)] = new PairCacheEntry { hash1 = hashA, hash2 = hashB, mesh1 = teethDict[idA], mesh2 = teethDict[idB], dist = dist };
			results.Add(new InterproximalGapInfo(idA, idB, dist));
		}
	}

	/// <summary>
	/// 64-bit FNV-1a over the raw bits of the eight pose values; 0.0 and -0.0 produce different
	/// hashes and therefore force a recompute.
	/// </summary>
	private static ulong GetHash(TreatmentToothInfo info)
	{
		ulong hash = 14695981039346656037ul;
		hash = AppendHash(hash, info.translation.x);
		hash = AppendHash(hash, info.translation.y);
		hash = AppendHash(hash, info.translation.z);
		hash = AppendHash(hash, info.rotation.x);
		hash = AppendHash(hash, info.rotation.y);
		hash = AppendHash(hash, info.rotation.z);
		hash = AppendHash(hash, info.rotation.w);
		hash = AppendHash(hash, info.RotationCenterDist);
		return hash;
	}

	private static ulong AppendHash(ulong hash, double val)
	{
		long bits = System.BitConverter.DoubleToInt64Bits(val);
		// Feeds the eight bytes from least to most significant.
		for (int j = 0; j < 8; j++) { hash ^= (byte)(bits >> (j * 8)); hash *= 1099511628211ul; }
		return hash;
	}

	private static double GetMinimumDistance(MeshProjectionEntry dataA, Matrix4x4d matA, MeshProjectionEntry dataB, Matrix4x4d matB)
	{
		var boxA = MakeWorldBounds(dataA.Mesh, matA);
		var boxB = MakeWorldBounds(dataB.Mesh, matB);
		
		var invA = matA.Inverse;
		var invB = matB.Inverse;

		double gap = GetInteroboundsGap(in boxA, in boxB);
		// Example: boxes 3 apart on one axis and overlapping on the others give gap 3 and maxD 5.
		double maxD = gap + MAX_OVERLAP_MM;

		double dAB = Compute(dataA, matA, dataB, invB, boxB, maxD);
		double dBA = Compute(dataB, matB, dataA, invA, boxA, maxD);
		double result = System.Math.Min(dAB, dBA);

		// MaxValue means every vertex was culled in both directions, so the search is repeated
		// without culling.
		if (result == double.MaxValue)
		{
			dAB = Compute(dataA, matA, dataB, invB, boxB, double.MaxValue);
			dBA = Compute(dataB, matB, dataA, invA, boxA, double.MaxValue);
			result = System.Math.Min(dAB, dBA);
		}

		return result;
	}

	/// <summary>
	/// Bundles the inputs for the parallel loop; BestDistance is written only inside a lock on
	/// LockObject.
	/// </summary>
	private class DistanceSearchState
	{
		public Matrix4x4d Transform;
		public Vector3d[] Points;
		public double Threshold;
		public AxisAlignedBox3d Bounds;
		public Matrix4x4d InverseTransform;
		public MeshProjectionEntry Entry;
		public object LockObject;
		public double BestDistance;
	}

	private MeshProjectionEntry GetMeshData(ToothId id, IMesh mesh)
	{
		// == on the interface compares references, so a new mesh instance for the same tooth
		// rebuilds its entry.
		if (_meshDataCache.TryGetValue(id, out var data) && data.Mesh == mesh) return data;
		data = new MeshProjectionEntry(mesh);
		_meshDataCache[id] = data;
		return data;
	}

	/// <summary>
	/// Takes each source vertex to world space, skips it if it lies outside the target box inflated
	/// by maxD, then maps it into the target's local space for projection. The result is the
	/// minimum, or MaxValue when there are no vertices or all are skipped.
	/// </summary>
	private static double Compute(MeshProjectionEntry srcData, Matrix4x4d matSrc, MeshProjectionEntry targetData, Matrix4x4d invTarget, AxisAlignedBox3d boxTarget, double maxD)
	{
		var state = new DistanceSearchState
		{
			Transform = matSrc,
			Points = srcData.Vertices,
			Threshold = maxD,
			Bounds = boxTarget,
			InverseTransform = invTarget,
			Entry = targetData,
			LockObject = new object(),
			BestDistance = double.MaxValue
		};

		// Each worker keeps its own minimum, starting at MaxValue, and merges it into the shared
		// best once at the end.
		Parallel.For(0, state.Points.Length, () => double.MaxValue,
			(i, loop, localMin) =>
			{
				Vector3d p = state.Transform.Multiply3x4(ref state.Points[i]);

				// A threshold of MaxValue turns culling off.
				if (state.Threshold < double.MaxValue && !IsInBounds(in p, in state.Bounds, state.Threshold))
					return localMin;

				Vector3d pLocal = state.InverseTransform.Multiply3x4(ref p);
				double d = ComputeSignedDistance(state.Entry.Projection, state.Entry.Mesh, pLocal);

				return d < localMin ? d : localMin;
			},
			(localMin) =>
			{
				lock (state.LockObject) { if (localMin < state.BestDistance) state.BestDistance = localMin; }
			});

		return state.BestDistance;
	}

	private static double ComputeSignedDistance(MeshProjection projection, IMesh targetMesh, Vector3d pointLocal)
	{
		var nearest = projection.ProjectToTriangle(pointLocal);
		var tPos = nearest.position;

		Vector3d diff = pointLocal - tPos;
		double dist = diff.Length;

		// Within 1e-10 of the surface the direction is undefined, so the point counts as touching.
		if (dist < 1e-10) return 0.0; 

		// Sign is positive on the side the pseudo-normal points to and negative on the other.
		Vector3d n = targetMesh.GetPseudoNormal(nearest.id, tPos);
		double dot = diff.Dot(ref n);
		
		// Return strictly negative if overlapping
		return dot >= 0 ? dist : -dist;
	}

	/// <summary>
	/// Tests the box grown by m on every side.
	/// </summary>
	private static bool IsInBounds(in Vector3d pt, in AxisAlignedBox3d bounds, double m)
	{
		return pt.x >= bounds.Min.x - m && pt.x <= bounds.Max.x + m &&
			   pt.y >= bounds.Min.y - m && pt.y <= bounds.Max.y + m &&
			   pt.z >= bounds.Min.z - m && pt.z <= bounds.Max.z + m;
	}

	/// <summary>
	/// Transforms all eight local corners and boxes them, so a rotated mesh gets a larger box that
	/// still encloses it.
	/// </summary>
	private static AxisAlignedBox3d MakeWorldBounds(IMesh mesh, Matrix4x4d xf)
	{
		var lb = mesh.GetBoundingBox();
		var mn = lb.Min; var mx = lb.Max;
		var wb = new AxisAlignedBox3d(xf.Multiply3x4(ref mn));
		
		var p1 = new Vector3d(mx.x, mn.y, mn.z); var wp1 = xf.Multiply3x4(ref p1); wb.Contain(ref wp1);
		var p2 = new Vector3d(mn.x, mx.y, mn.z); var wp2 = xf.Multiply3x4(ref p2); wb.Contain(ref wp2);
		var p3 = new Vector3d(mx.x, mx.y, mn.z); var wp3 = xf.Multiply3x4(ref p3); wb.Contain(ref wp3);
		var p4 = new Vector3d(mn.x, mn.y, mx.z); var wp4 = xf.Multiply3x4(ref p4); wb.Contain(ref wp4);
		var p5 = new Vector3d(mx.x, mn.y, mx.z); var wp5 = xf.Multiply3x4(ref p5); wb.Contain(ref wp5);
		var p6 = new Vector3d(mn.x, mx.y, mx.z); var wp6 = xf.Multiply3x4(ref p6); wb.Contain(ref wp6);
		var p7 = xf.Multiply3x4(ref mx); wb.Contain(ref p7);
		return wb;
	}

	private static double GetInteroboundsGap(in AxisAlignedBox3d a, in AxisAlignedBox3d b)
	{
		// Each axis contributes only its separation, which is clamped to zero when the boxes
		// overlap on that axis.
		double dx = System.Math.Max(0, System.Math.Max(a.Min.x - b.Max.x, b.Min.x - a.Max.x));
		double dy = System.Math.Max(0, System.Math.Max(a.Min.y - b.Max.y, b.Min.y - a.Max.y));
		double dz = System.Math.Max(0, System.Math.Max(a.Min.z - b.Max.z, b.Min.z - a.Max.z));
		// Example: separations of 3 and 4 with overlap on z give 5.
		return System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
	}
	public InterproximalGapCalculator()
	{
	}
	/// <summary>
	/// Every cached mesh entry and pair distance is rebuilt on the next call.
	/// </summary>
	public void ClearCaches()
	{
		_meshDataCache.Clear();
		_pairCache.Clear();
	}
	/// <summary>
	/// Does the same as ClearCaches.
	/// </summary>
	public void ResetCaches()
	{
		_meshDataCache.Clear();
		_pairCache.Clear();
	}
	/// <summary>
	/// Does the same as ClearCaches.
	/// </summary>
	public void FlushCaches()
	{
		_meshDataCache.Clear();
		_pairCache.Clear();
	}
	/// <summary>
	/// Clears the pair cache as well as the mesh cache.
	/// </summary>
	public void ClearMeshCaches()
	{
		_meshDataCache.Clear();
		_pairCache.Clear();
	}
}
