using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Localization;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using Talmero.IData;
using Talmero.Render;

public partial class ToothColorizer : IDisposable
{
    /// <summary>
    /// Scene that supplies the current step's tooth poses (stepInfo) and the render objects whose
    /// vertex colors are written.
    /// </summary>
    private readonly ToothScene _result;
    private readonly SellafenOrthoData _data;
    
    /// <summary>
    /// 이웃 치아 판정 여유 거리이자 색상 표시 최대 거리.
    /// </summary>
    public double MaxColorDistance { get; set; } = 0.6;

    public ToothColorizer(ToothScene result, SellafenOrthoData data)
    {
        _result = result;
        _data = data;
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Turns per-vertex signed distances into per-vertex colors, one array per tooth in the same
    /// order as the mesh's raw vertices; an empty input gives an empty result.
    /// </summary>
    private Dictionary<ToothId, Colorf[]> UpdateNormal(Dictionary<ToothId, double[]> translations)
    {
        Dictionary<ToothId, Colorf[]> result = new Dictionary<ToothId, Colorf[]>();
        foreach (var entry in translations)
        {
            var t = entry.Value;
            var colors = new Colorf[t.Length];
            // Each iteration writes only its own slot, so the parallel loop needs no locking.
            Parallel.For(0, t.Length, i => { colors[i] = CalcTimeColor(t[i], MaxColorDistance); });
            result[entry.Key] = colors;
        }
        return result;
    }

    /// <summary>
    /// ToothMerged is tested first, so when both flags are set the child mesh is used; with neither
    /// flag there is no object and callers skip the tooth.
    /// </summary>
    private MeshRenderObject GetRenderObject(ToothId toothId, ViewType viewType)
    {
        if (viewType.HasFlag(ViewType.ToothMerged))
            return _result.GetOrCreateChildMesh(toothId);
        if (viewType.HasFlag(ViewType.Tooth))
            return _result.CreateTooth(toothId);
        return null;
    }
    
    /// <summary>
    /// Occlusion colors for every tooth of the shown step: cached distances are reused while a
    /// tooth's pose hash still matches, and only the other teeth are measured again.
    /// </summary>
    private Dictionary<ToothId, Colorf[]> CalcPointDistTrs(ViewType viewType)
    {
        // Filled from the cache first, then by ComputeOcclusionDistances for the teeth whose cache
        // is missing or stale.
        var distances = new Dictionary<ToothId, double[]>();
        var stepInfo = _result.stepInfo;
        if (stepInfo == null)
            return UpdateNormal(distances);

        var shown = new List<(ToothId id, TreatmentToothInfo info, IMesh mesh)>();
        foreach (var pair in stepInfo.infoContainers)
        {
            // Teeth with no render object or mesh for this view are left out entirely, both as
            // measured teeth and as neighbours.
            IMesh mesh = GetRenderObject(pair.Key, viewType)?.Mesh;
            if (mesh == null)
                continue;
            shown.Add((pair.Key, pair.Value, mesh));
            if (TryGetCachedOcclusion(pair.Value, mesh, GetHashOcclusion(pair.Value), out var cachedDist))
                distances[pair.Key] = cachedDist;
        }

        // The teeth's projections are built only when some tooth has to be measured again; every
        // shown tooth is then a possible neighbour.
        if (distances.Count < shown.Count)
        {
            // toothList keeps the cached teeth as well, because their surfaces still count as
            // neighbours of the teeth being measured.
            var toothList = shown.Select(t => new ToothData(t.id, t.info, t.mesh, TreatmentTransformUtils.GenerateTransform(t.info))).ToList();
            ComputeOcclusionDistances(toothList.Where(t => !distances.ContainsKey(t.Id)).ToList(), toothList, distances);
        }
        return UpdateNormal(distances);
    }

    #region
    /// <summary>
    /// 각 치아의 정점에서 주변 치아 표면까지의 부호 거리를 계산하여 캐시에 저장합니다.
    /// 양수=바깥, 음수=겹침, 주변 치아가 없으면 double.MaxValue.
    /// </summary>
    private void ComputeOcclusionDistances(List<ToothData> toothListNeedCompute, List<ToothData> toothList, Dictionary<ToothId, double[]> result)
    {
        // For each tooth, every vertex starts at double.MaxValue, neighbours are kept when their
        // widened boxes touch it, and each vertex then takes its smallest signed distance to any
        // of them.
        foreach (var toothData in toothListNeedCompute)
        {
            int vertexCount = toothData.Mesh.RawVertexCount;
            double[] dist = new double[vertexCount];
            Array.Fill(dist, double.MaxValue);
            
            var nearby = new List<ToothData>();
            foreach (var o in toothList)
            {
                // Whole-tooth box test widened by MaxColorDistance. The tooth itself is skipped,
                // since its vertices would project onto its own surface.
                if (o.Id.Equals(toothData.Id))
                    continue;
                if (AABBOverlaps(in toothData.WorldBounds, in o.WorldBounds, MaxColorDistance))
                    nearby.Add(o);
            }

            // With no neighbour the array stays all double.MaxValue, which CalcTimeColor shows as
            // transparent white.
            if (nearby.Count > 0)
            {
                // 각 정점을 월드 좌표로 변환
                var wrldPts = new Vector3d[vertexCount];
                // World positions are computed once, in sequence, so the parallel loop below only
                // reads them.
                for (int k1 = 0; k1 < vertexCount; ++k1)
                {
                    wrldPts[k1] = toothData.Transform.Multiply3x4(ref toothData.LocalVertices[k1]);
                }

                double searchMargin = MaxColorDistance;
                Parallel.For(0, vertexCount, k1 =>
                {
                    var wrldPt = wrldPts[k1];

                    double minSignedDist = double.MaxValue;
                    foreach (var o in nearby)
                    {
                        // A cheaper per-point filter. A vertex lying more than the margin outside
                        // a neighbour's box on any axis skips that neighbour's projection.
                        if (!IsPointInBounds(in wrldPt, in o.WorldBounds, searchMargin))
                            continue;

                        // The point is taken into the neighbour's local frame because its
                        // projection structure is built on local mesh coordinates.
                        var localPt = o.InverseTransform.Multiply3x4(ref wrldPt);
                        double d = GetSignedDistance(o.Projection, o.Mesh, localPt);
                        if (d < minSignedDist)
                            minSignedDist = d;
                    }

                    dist[k1] = minSignedDist;
                });
            }

            // Recorded so that ClearDependentOcclusionCaches can find this entry when any of these
            // neighbours changes.
            var opponentTeeth = new List<ToothId>(nearby.Count);
            foreach (var o in nearby)
            {
                opponentTeeth.Add(o.Id);
            }
            
            // 캐시 저장
            if (toothData.Info.occlusionDistCache == null)
            {
                toothData.Info.occlusionDistCache = new Dictionary<object, OcclusionCacheEntry>();
            }
            
            var entry = new OcclusionCacheEntry
            {
                dist = dist,
                opponentTeeth = opponentTeeth,
                selfHash = GetHashOcclusion(toothData.Info)
            };
            // Keyed by the mesh object, so a different mesh for the same tooth, such as the merged
            // or the separate one, gets its own entry; selfHash covers only this tooth's own pose.
            toothData.Info.occlusionDistCache[toothData.Mesh] = entry;
            
            result[toothData.Id] = dist;
        }
    }

    /// <summary>
    /// Distance to the nearest triangle point, signed by the pseudo-normal there: positive when the
    /// point lies on the normal side, negative otherwise; below 1e-10 the point counts as touching
    /// and 0 is returned.
    /// </summary>
    private static double GetSignedDistance(MeshProjection projection, IMesh mesh, Vector3d point)
    {
        MeshTrianglePoint nearest = projection.ProjectToTriangle(point);
        Vector3d diff = point - nearest.position;
        double length = diff.Length;
        if (length < 1e-10)
            return 0d;

        Vector3d normal = mesh.GetPseudoNormal(nearest.id, nearest.position);
        return diff.Dot(ref normal) >= 0d ? length : -length;
    }

    /// <summary>
    /// Only a's extent is widened, which amounts to allowing a gap of up to margin on each axis;
    /// e.g. a.Max.x 10, b.Min.x 10.5 and margin 0.6 give 10.6 &gt;= 10.5, so the boxes overlap on
    /// that axis.
    /// </summary>
    private static bool AABBOverlaps(in AxisAlignedBox3d a, in AxisAlignedBox3d b, double margin)
    {
        return a.Min.x - margin <= b.Max.x && a.Max.x + margin >= b.Min.x &&
               a.Min.y - margin <= b.Max.y && a.Max.y + margin >= b.Min.y &&
               a.Min.z - margin <= b.Max.z && a.Max.z + margin >= b.Min.z;
    }

    private static bool IsPointInBounds(in Vector3d pt, in AxisAlignedBox3d bounds, double margin)
    {
        return pt.x >= bounds.Min.x - margin && pt.x <= bounds.Max.x + margin &&
               pt.y >= bounds.Min.y - margin && pt.y <= bounds.Max.y + margin &&
               pt.z >= bounds.Min.z - margin && pt.z <= bounds.Max.z + margin;
    }
    
    /// <summary>
    /// 64-bit FNV-1a over the raw bits of translation, rotation and RotationCenterDist, so the hash
    /// changes with the bit pattern of any of these values, not only with its numeric size.
    /// </summary>
    private static ulong GetHashOcclusion(TreatmentToothInfo toothInfo)
    {
        ulong num = 14695981039346656037uL;
        num = GetHashWithDouble(num, toothInfo.translation.x);
        num = GetHashWithDouble(num, toothInfo.translation.y);
        num = GetHashWithDouble(num, toothInfo.translation.z);
        num = GetHashWithDouble(num, toothInfo.rotation.x);
        num = GetHashWithDouble(num, toothInfo.rotation.y);
        num = GetHashWithDouble(num, toothInfo.rotation.z);
        num = GetHashWithDouble(num, toothInfo.rotation.w);
        num = GetHashWithDouble(num, toothInfo.RotationCenterDist);
        return num;
    }
    
    private static ulong GetHashWithDouble(ulong num, double value)
    {
        // Bytes are taken from low to high out of the IEEE bit pattern, each XORed in and then
        // multiplied by the FNV prime.
        long num2 = BitConverter.DoubleToInt64Bits(value);
        for (int i = 0; i < 8; i++)
        {
            byte num3 = (byte)(num2 >> i * 8);
            num ^= num3;
            num *= 1099511628211uL;
        }
        return num;
    }
    
    /// <summary>
    /// Succeeds only when the tooth has a cache, holds an entry for this exact mesh, and that
    /// entry's stored hash equals curHash; movement of a neighbour alone is not detected here.
    /// </summary>
    private static bool TryGetCachedOcclusion(TreatmentToothInfo toothData, IMesh mesh, ulong curHash, out double[] cachedDist)
    {
        cachedDist = null;
        
        // 캐시가 없으면 false
        if (toothData.occlusionDistCache == null)
        {
            return false;
        }
        
        OcclusionCacheEntry cacheEntry;
        
        if (!toothData.occlusionDistCache.TryGetValue(mesh, out cacheEntry))
        {
            return false;
        }

        if (cacheEntry.selfHash != curHash)
        {
            return false;
        }

        cachedDist = cacheEntry.dist;
        return true;
    }

    /// <summary>
    /// Drops every tooth's cache for the current step, so the next ShowOcclusionGradient measures
    /// all shown teeth again.
    /// </summary>
    public void ClearAllOcclusionCaches()
    {
        var stepInfo = _result.stepInfo;
        if (stepInfo == null)
            return;

        foreach (var inData in stepInfo.infoContainers.Values)
        {
            inData.ClearOcclusionCache();
        }
    }
    
    /// <summary>
    /// Clears this tooth's cache and those of the teeth that listed it as a neighbour, since their
    /// own pose hashes would not notice that this tooth changed.
    /// </summary>
    public void InvalidateToothOcclusion(ToothId toothId)
    {
        var stepInfo = _result.stepInfo;
        if (stepInfo == null)
            return;
            
        // 해당 치아의 캐시 제거
        if (stepInfo.infoContainers.TryGetValue(toothId, out var inData))
            inData.ClearOcclusionCache();

        ClearDependentOcclusionCaches(toothId, stepInfo.infoContainers);
    }

    // 이 치아를 상대치아로 사용하는 다른 치아들의 캐시도 초기화
    private static void ClearDependentOcclusionCaches(ToothId toothId, Dictionary<ToothId, TreatmentToothInfo> infoContainers)
    {
        // A tooth's whole cache is cleared, covering all of its meshes, as soon as one of its
        // entries names toothId.
        foreach (var otherData in infoContainers.Values)
        {
            if (otherData.occlusionDistCache == null)
                continue;

            foreach (var entry in otherData.occlusionDistCache.Values)
            {
                if (entry.opponentTeeth != null && entry.opponentTeeth.Contains(toothId))
                {
                    otherData.ClearOcclusionCache();
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Maps a signed distance to a color: above cAngle it is transparent white, at zero or below it
    /// is opaque red, and in between the hue grows with distance up to 5/6 of the circle; e.g. x
    /// 0.3 and cAngle 0.6 give 0.5 * 0.8333 ≈ 0.4167, and MoveRGB then gives sector 2 with f 0.5,
    /// which is the color (0, 1, 0.5).
    /// </summary>
    private static Colorf CalcTimeColor(double x, double cAngle)
    {
        if (x > cAngle)
            return new Colorf(1f, 1f, 1f, 0);
        if (x <= 0)
            return new Colorf(1f, 0f, 0f, 1f);
        return MoveRGB((float)(x / cAngle) * 0.8333333f, 1f, 1f);
    }
    
    /// <summary>
    /// HSV-to-RGB conversion with hue x in [0,1], saturation m and value n; num picks one of six
    /// sectors and f is the position inside that sector.
    /// </summary>
    private static Colorf MoveRGB(float x, float m, float n)
    {
        // 색상(Hue) 값 계산
        float num = x * 6f;

        // 색상 영역 계산(분홍색 제외)
        int rgb = (int)num;
        float f = num - rgb;
        float n1 = n * (1f - m);
        float n2 = n * (1f - m * f);
        float n3 = n * (1f - m * (1f - f));
        float r, g, b;
        // Each case places n, n1 and a rising or falling term in the channels of that sector;
        // default covers sector 5 and anything past it.
        switch (rgb)
        {
            case 0:
                r = n; g = n3; b = n1;
                break;
            case 1:
                r = n2; g = n; b = n1;
                break;
            case 2:
                r = n1; g = n; b = n3;
                break;
            case 3:
                r = n1; g = n2; b = n;
                break;
            case 4:
                r = n3; g = n1; b = n;
                break;
            default:
                r = n; g = n1; b = n2;
                break;
        }
        return new Colorf(r, g, b, 1f);
    }
    
    /// <summary>
    /// Turns the occlusion flag off on the three tooth materials and clears vertex colors on both
    /// the separate and the merged render object of every permanent tooth.
    /// </summary>
    public void ResetToothColors(ViewType viewType)
    {
        var normalMaterialObject = MaterialFactory.CreateMaterialObject(MaterialType.ToothNormal, 0);
        var hoverMaterialObject = MaterialFactory.CreateMaterialObject(MaterialType.ToothHover, 0);
        var selectMaterialObject = MaterialFactory.CreateMaterialObject(MaterialType.ToothSelected, 0);
            
        normalMaterialObject.SetBool(EncodedStrings.GetString0(), false);
        hoverMaterialObject.SetBool(EncodedStrings.GetString0(), false);
        selectMaterialObject.SetBool(EncodedStrings.GetString0(), false);
        
        foreach (var toothId in ToothId.permanentToothIdOrderedList)
        {
            _result.CreateTooth(toothId)?.ColorAction(MeshColorAction.Clear, MeshColorType.Vertex);
            _result.GetOrCreateChildMesh(toothId)?.ColorAction(MeshColorAction.Clear, MeshColorType.Vertex);
        }
    }

    /// <summary>
    /// Turns the flag on, computes colors for the shown step, then writes them into vertex color
    /// buffers; the snapshots time the two phases and Print reports them.
    /// </summary>
    public void ShowOcclusionGradient(ViewType viewType)
    {
        var normalMaterialObject = MaterialFactory.CreateMaterialObject(MaterialType.ToothNormal, 0);
        var hoverMaterialObject = MaterialFactory.CreateMaterialObject(MaterialType.ToothHover, 0);
        var selectMaterialObject = MaterialFactory.CreateMaterialObject(MaterialType.ToothSelected, 0);
            
        normalMaterialObject.SetBool(EncodedStrings.GetString0(), true);
        hoverMaterialObject.SetBool(EncodedStrings.GetString0(), true);
        selectMaterialObject.SetBool(EncodedStrings.GetString0(), true);

        var snap = new SnapShotTime(EncodedStrings.GetString16());
        
        var dic = CalcPointDistTrs(viewType);
        snap.SnapShot(EncodedStrings.GetString17());

        // Apply colors
        foreach (var entry in dic)
        {
            var renderObj = GetRenderObject(entry.Key, viewType);
            if (renderObj != null)
            {
                // Creates the vertex color channel before the array is set on it.
                renderObj.ColorAction(MeshColorAction.Create, MeshColorType.Vertex);
                renderObj.SetColors(entry.Value, MeshColorType.Vertex);
            }
        }
        snap.SnapShot(EncodedStrings.GetString18());
        snap.Print();
    }
    #endregion

    /// <summary>
    /// Per-tooth data for one measurement pass: the mesh and its projection structure, the world
    /// transform and its inverse, the world box and the extracted local geometry.
    /// </summary>
    private readonly struct ToothData
    {
        public readonly ToothId Id;
        public readonly TreatmentToothInfo Info;
        public readonly IMesh Mesh;
        public readonly MeshProjection Projection;
        public readonly Matrix4x4d Transform;
        public readonly Matrix4x4d InverseTransform;
        public readonly AxisAlignedBox3d WorldBounds;
        public readonly Vector3d[] LocalVertices;
        public readonly Vector3i[] LocalFaces;

        public ToothData(ToothId id, TreatmentToothInfo info, IMesh mesh, Matrix4x4d transform)
        {
            Id = id;
            Info = info;
            Mesh = mesh;
            Projection = new MeshProjection(mesh);
            Transform = transform;
            // The inverse takes world points back into this tooth's frame when it serves as a
            // neighbour.
            InverseTransform = transform.Inverse;
            WorldBounds = ComputeWorldBounds(mesh, transform);
            LocalVertices = null;
            LocalFaces = null;
            MeshAPI.ExtractMeshData(mesh, out LocalVertices, out LocalFaces);

            // 투영 구조 미리 준비
            Vector3d center = mesh.GetBoundingBox().Center;
            Projection.Project(center);
        }

        /// <summary>
        /// Transforms all eight local box corners and grows a box around them, so the world box of
        /// a rotated tooth still contains it; bits 0, 1 and 2 of i choose max x, y and z, e.g. i 5
        /// gives (max.x, min.y, max.z).
        /// </summary>
        private static AxisAlignedBox3d ComputeWorldBounds(IMesh mesh, Matrix4x4d transform)
        {
            AxisAlignedBox3d localBounds = mesh.GetBoundingBox();
            Vector3d min = localBounds.Min;
            Vector3d max = localBounds.Max;

            // Seeded with corner 0, which holds all the minimums, so the loop starts at 1.
            var worldBounds = new AxisAlignedBox3d(transform.Multiply3x4(ref min));
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3d(
                    (i & 1) != 0 ? max.x : min.x,
                    (i & 2) != 0 ? max.y : min.y,
                    (i & 4) != 0 ? max.z : min.z);
                var worldCorner = transform.Multiply3x4(ref corner);
                worldBounds.Contain(ref worldCorner);
            }
            return worldBounds;
        }
    }
}
