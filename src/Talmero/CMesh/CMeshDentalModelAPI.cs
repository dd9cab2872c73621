/*
 * Wraps native dental-model mesh operations for managed callers. Each method rejects a null or
 * disposed input mesh and pins any managed arrays. It wraps an optional IProgress in a native
 * ProgressCallback and passes the mesh Handle to the native routine. The result comes back as a
 * new CMesh, a managed array or a list. The methods share no state and can be called in any order.
 * A failed native call shows up as a null mesh, detected through either a zero pointer or a
 * nonzero result code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talmero.Core;
using static Talmero.CMesh.CMeshAppInterface;

namespace Talmero.CMesh
{
    public static class CMeshDentalModelAPI
    {
        public static FaceId[] FindModelBaseFaces(CMesh mesh, double bottomMinArea = 1, int mode = 1)
        {
            // A disposed mesh is rejected with the same ArgumentNullException as a null one,
            // before its Handle reaches native code.
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));

            // The using declaration disposes the native result only after ToArray on the next line
            // has produced the managed array that is returned.
            using var native = Talmero_FindTeethModelBaseFaces(mesh.Handle, bottomMinArea, mode);
            return native.ToArray();
        }

        public static VertId[] FindModelBaseVerts(CMesh mesh, double bottomMinArea = 1, int mode = 1)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            // Takes the same base-detection inputs as FindModelBaseFaces, but returns the native
            // base vertex ids instead of face ids.
            using var native = Talmero_FindTeethModelBaseVerts(mesh.Handle, bottomMinArea, mode);
            return native.ToArray();
        }

        public static CMesh? HollowTeethModelBase(CMesh model, double thickness, IProgress<float>? progress = null)
        {
            if (model == null || model.Disposed) throw new ArgumentNullException(nameof(model));

            // The native callback is created only when a progress sink exists, so native code
            // receives null and reports nothing otherwise.
            ProgressCallback? cb = null;
            if (progress != null)
            {
                cb = new ProgressCallback((value) => { progress.Report(value); });
            }

            var r = Talmero_HollowTeethModelBase(model.Handle, thickness, cb);
            // Keeps the delegate reachable until the native call has returned; without it the
            // garbage collector could reclaim the delegate while native code still calls it.
            GC.KeepAlive(cb);

            // A zero pointer means the native side produced no mesh, so null is returned instead
            // of wrapping an invalid handle.
            if (r == IntPtr.Zero)
                return null;
            return new CMesh(r);
        }

        public static CMesh? AutoWaxUp(CMesh model, double expandShrink = 0.5, double cellSize = 0.2, IProgress<float>? progress = null)
        {
            if (model == null || model.Disposed) throw new ArgumentNullException(nameof(model));

            ProgressCallback? cb = null;
            if (progress != null)
            {
                cb = new ProgressCallback((value) => { progress.Report(value); });
            }

            // The default expandShrink of 0.5 and cellSize of 0.2 are forwarded unchanged.
            var r = Talmero_AutoWaxUpModel(model.Handle, expandShrink, cellSize, cb);
            GC.KeepAlive(cb);

            if (r == IntPtr.Zero)
                return null;

            return new CMesh(r);
        }

        public static CMesh? CreateWaterTightDentalMesh(CMesh model, TalmeroVector<FaceId, int> faceFlags, out TalmeroVector<FaceId, int> newFaceFlags, IProgress<float>? progress = null)
        {
            // The out parameter is set to an empty vector first, so a call that returns null still
            // hands back an empty, non-null flag vector.
            newFaceFlags = new TalmeroVector<FaceId, int>();
            if (model == null || model.Disposed) throw new ArgumentNullException(nameof(model));

            ProgressCallback? cb = null;
            if (progress != null)
            {
                cb = new ProgressCallback((value) => { progress.Report(value); });
            }

            // The flag array stays pinned until the method ends, which covers the whole native
            // call.
            using var flags = new TalmeroPinnedArray<int>(faceFlags.Array);
            var r = Talmero_CreateWaterTightDentalModel(model.Handle, flags, cb);
            GC.KeepAlive(cb);

            // On failure the out flags keep the empty vector assigned at the start.
            if (r.resultMesh == IntPtr.Zero)
                return null;

            var cmesh = new CMesh(r.resultMesh);
            // The native side returns the flags per face of the result mesh; they are wrapped into
            // a fresh vector that replaces the empty one.
            newFaceFlags = new TalmeroVector<FaceId, int>(r.dividedFaceFlags.ToArray());

            return cmesh;
        }

        public static CMesh? GenerateInnerDentalMesh(CMesh model, double expand, double shrink, double cellSize, bool removeBottom, IProgress<float>? progress = null)
        {
            if (model == null || model.Disposed) throw new ArgumentNullException(nameof(model));

            ProgressCallback? cb = null;
            if (progress != null)
            {
                cb = new ProgressCallback((value) => { progress.Report(value); });
            }

            var r = Talmero_GenerateInnerDentalModel(model.Handle, expand, shrink, cellSize, removeBottom, cb);
            GC.KeepAlive(cb);

            if (r == IntPtr.Zero)
                return null;

            return new CMesh(r);
        }

        public static CMesh? AutoWaxupInnerMesh(CMesh inner, VertId[] gingivaVerts, VertId[] interProxymalVerts, double gFactor, double iFactor, IProgress<float>? progress = null)
        {
            if (inner == null || inner.Disposed) throw new ArgumentNullException(nameof(inner));

            ProgressCallback? cb = null;
            if (progress != null)
            {
                cb = new ProgressCallback((value) => { progress.Report(value); });
            }

            // Both vertex id arrays are pinned for the duration of the native call and released
            // when the method returns.
            using var gingiva = new TalmeroPinnedArray<VertId>(gingivaVerts);
            using var proximal = new TalmeroPinnedArray<VertId>(interProxymalVerts);
            var r = Talmero_AutoWaxUpInnerModel(inner.Handle, gingiva, proximal, gFactor, iFactor, cb);
            GC.KeepAlive(cb);

            if (r == IntPtr.Zero)
                return null;

            return new CMesh(r);
        }

        public static CMesh? BlockOutMesh(CMesh model, System.Collections.Generic.List<CMesh> beforeBlock, System.Collections.Generic.List<CMesh> afterBlocks, double expandShrink, double cellSize, IProgress<float>? progress = null)
        {
            // Handles are gathered in list order, so the native side sees the blocks in the same
            // order as the caller's lists; an empty list yields an empty array.
            var beforeHandles = beforeBlock.Select(item => item.Handle).ToArray();
            var afterHandles = afterBlocks.Select(item => item.Handle).ToArray();
            using var beforeBlockHandles = new TalmeroPinnedArray<IntPtr>(beforeHandles);
            using var afterBlockHandles = new TalmeroPinnedArray<IntPtr>(afterHandles);
            ProgressCallback? cb = null;
            if (progress != null)
            {
                cb = new ProgressCallback((value) => { progress.Report(value); });
            }

            var r = Talmero_BlockOutDentalMesh(model.Handle, beforeBlockHandles.ToWrapper(), afterBlockHandles.ToWrapper(), expandShrink, cellSize, cb);
            GC.KeepAlive(cb);

            if (r == IntPtr.Zero)
                return null;

            return new CMesh(r);
        }

        public static System.Collections.Generic.List<MeshTrianglePoint>? FindDentalModelCuttingLine(CMesh mesh, System.Collections.Generic.List<VertId> teethBoundaries, double dist)
        {

            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            // The boundary list is pinned and passed as a wrapper; the native result is turned
            // into a list before the using scope disposes it.
            using var boundaries = new TalmeroPinnedArray<VertId>(teethBoundaries);

            using var result = Talmero_FindDentalModelCuttingline(mesh.Handle, boundaries.ToWrapper(), dist);
            return result.ToList();
        }

        public static System.Collections.Generic.List<Vector3d>? FindDentalModelTrimline(CMesh mesh, int[] vertFlags, int[] faceFlags, double bOffset, double lOffset, double bWaveOffset, double lWaveOffset, double lastRatio, double pathWidth, int smoothIter, double smoothFactor)
        {

            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));

            using var ptrVertFlags = new TalmeroPinnedArray<int>(vertFlags);
            using var ptrFaceFlags = new TalmeroPinnedArray<int>(faceFlags);
            // The option struct only carries wrappers of the pinned flag arrays, so those arrays
            // must stay undisposed until the native call below has returned, which the
            // method-scoped using declarations ensure.
            var option = new CFindDentalModelTrimlineOptions();
            option.vertFlags = ptrVertFlags.ToWrapper();
            option.faceFlags = ptrFaceFlags.ToWrapper();
            option.buccalOffset = bOffset;
            option.lingualOffset = lOffset;
            option.buccalWaveOffset = bWaveOffset;
            option.lingualWaveOffset = lWaveOffset;
            option.lastTeethRatio = lastRatio;
            option.pathWidth = pathWidth;
            option.smoothIter = smoothIter;
            option.smoothFactor = smoothFactor;
            using var result = Talmero_FindDentalModelTrimline(mesh.Handle, option);
            return result.ToList();
        }

        public static CMesh? CreateShellFromDentalModel(CMesh mesh, IEnumerable<Vector3d> cuttingLinePoints, double thickness, double gap, double cellSize, double boundaryGap, double radiusRatio, double innerChamfer, double outerChamfer, Vector3d modelDir, IProgress<float>? cb = null)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            using var arrPoints = new TalmeroPinnedArray<Vector3d>(cuttingLinePoints);

            // Here the names are reversed: cb is the caller's IProgress and progress is the native
            // callback built from it.
            ProgressCallback? progress = null;
            if (cb != null)
            {
                progress = new ProgressCallback((value) => { cb.Report(value); });
            }

            var r = Talmero_GenerateShellFromDentalModel(mesh.Handle, arrPoints.ToWrapper(), thickness, gap, cellSize, boundaryGap, radiusRatio, innerChamfer, outerChamfer, modelDir, progress);
            // The native callback is the one kept alive here, since it is what native code calls
            // into.
            GC.KeepAlive(progress);

            if (r == IntPtr.Zero)
                return null;
            return new CMesh(r);
        }

        public static (CMesh?, int) CreateBasedDentalModel(CMesh mesh, IEnumerable<Vector3d> controlPoints, IEnumerable<Vector3d> curvePoints, CMesh studyModel, Vector3d modelDir, IProgress<float>? progress = null)
        {
            if (mesh == null || mesh.Disposed) throw new ArgumentNullException(nameof(mesh));
            if (studyModel == null || studyModel.Disposed) throw new ArgumentNullException(nameof(studyModel));

            using var arrCtrPoints = new TalmeroPinnedArray<Vector3d>(controlPoints);
            using var arrCrvPoints = new TalmeroPinnedArray<Vector3d>(curvePoints);

            ProgressCallback? cb = null;
            if (progress != null)
            {
                cb = new ProgressCallback((value) => { progress.Report(value); });
            }

            // The native call returns both a mesh pointer and an integer result code in one
            // struct.
            CMeshWithResult r = Talmero_CreateBasedDentalModel(mesh.Handle, arrCtrPoints.ToWrapper(), arrCrvPoints.ToWrapper(), studyModel.Handle, modelDir, cb);
            GC.KeepAlive(cb);

            // The result code is returned even when no mesh was produced, so the caller can still
            // inspect it on failure.
            if (r.mesh == IntPtr.Zero)
                return (null, r.result);
            return (new CMesh(r.mesh), r.result);
        }

        public static CMesh? UnionWithBlockout(CMesh mesh, CMesh blockoutMesh, CUnionBlockoutSetting option, IProgress<float>? progress = null)
        {
            if (mesh == null || mesh.Disposed) throw new System.ArgumentNullException("mesh", "The mesh cannot be null or disposed.");
            if (blockoutMesh == null || blockoutMesh.Disposed) throw new System.ArgumentNullException("blockoutMesh", "The blockoutMesh cannot be null or disposed.");

            ProgressCallback? cbProgress = null;
            if (progress != null)
            {
                cbProgress = new ProgressCallback((value) => { progress.Report(value); });
            }

            // The option struct is passed by ref, but it is this method's by-value copy, so any
            // native changes to it do not reach the caller.
            var r = CMethod.Talmero_MeshUnionWithBlockout(mesh.Handle, blockoutMesh.Handle, ref option, cbProgress);
            GC.KeepAlive(cbProgress);

            // Success is judged by the result code rather than by the pointer; any nonzero code
            // returns null without wrapping r.mesh.
            if (r.result != 0)
                return null;

            return new CMesh(r.mesh);
        }
    }
}
