// Stand-in for the native mesh engine CMesh.dll that the project's P/Invoke declarations name,
// written from its C# callers. This file holds the PLAIN STAND-INS: the algorithms that would
// outgrow all their callers (shells, booleans, offsets, decimation, smoothing, hole filling,
// intersection contours, plane cut, the dental-model steps of CMeshAppInterface.cs) and the
// stateful geodesic-path, deformation, engrave-text and brushing objects. Each export says what it
// returns. They never fail: a new mesh is a deep copy of the input, int results are the success
// code 0 that the C# callers check for, arrays and lists are valid and empty, positions are left
// unchanged, and the objects store what is set and hand it back (or a copy of their mesh); the
// deformation object keeps nothing.
#include "mesh.h"

#include <memory>
#include <string>

static void* copyOf(void* mesh) { return M(mesh) ? new Mesh(*M(mesh)) : new Mesh(); }
static void done(ProgressCallback cb) { if (cb) cb(1.0f); }
static void note(const char* what) { cmLog(1, "CMesh stand-in: %s is a plain stand-in", what); }

// ============================================================ mesh algorithms (CMethod.cs)
// Plain stand-in: returns {deep copy of the input, 0}; no shell is built.
CM_API CMeshWithResult Talmero_GenerateShell(void* mesh, CShellSetting*, ProgressCallback cb) { note("GenerateShell"); done(cb); return {copyOf(mesh), 0}; }
// Plain stand-in: returns a deep copy of the input; no thickening.
CM_API void* Talmero_GenerateThick(void* mesh, float, float, int, ProgressCallback cb) { note("GenerateThick"); done(cb); return copyOf(mesh); }
// Plain stand-in: returns 0 (success) and leaves the mesh unchanged.
CM_API int Talmero_MeshClean(void*, ProgressCallback cb) { note("MeshClean"); done(cb); return 0; }
// Plain stand-in: returns {deep copy of the first mesh, 0}; the blockout is not united.
CM_API CMeshWithResult Talmero_MeshUnionWithBlockout(void* mesh, void*, CUnionBlockoutSetting*, ProgressCallback cb) { note("MeshUnionWithBlockout"); done(cb); return {copyOf(mesh), 0}; }
// Plain stand-in: leaves the positions unchanged.
CM_API void Talmero_MeshRelax(void*, int, double, ProgressCallback cb) { note("MeshRelax"); done(cb); }
// Plain stand-in: leaves the positions unchanged.
CM_API void Talmero_MeshRelaxWithFixed(void*, int, double, ArrayView<int>, ProgressCallback cb) { note("MeshRelaxWithFixed"); done(cb); }
// Plain stand-in: returns 0 (success); no hole is filled.
CM_API int Talmero_HoleFillWithHEdge(void*, int, int, int, ProgressCallback cb) { note("HoleFillWithHEdge"); done(cb); return 0; }
// Plain stand-in: returns 0 (success); no hole is filled.
CM_API int Talmero_HoleFillWithEdge(void*, int, int, int, ProgressCallback cb) { note("HoleFillWithEdge"); done(cb); return 0; }
// Plain stand-in: returns 0 (success); nothing is stitched.
CM_API int Talmero_StitchHoleFillWithEdge(void*, int, int, int, int, ProgressCallback cb) { note("StitchHoleFillWithEdge"); done(cb); return 0; }
// Plain stand-in: returns 0 (success); nothing is stitched.
CM_API int Talmero_StitchHoleFillWithHEdge(void*, int, int, int, int, ProgressCallback cb) { note("StitchHoleFillWithHEdge"); done(cb); return 0; }
// Plain stand-in: returns (face count before, face count after) = (n, n); the mesh is unchanged.
CM_API Vec2i Talmero_MeshDecimation(void* mesh, int, int, int, int, ProgressCallback cb) {
    note("MeshDecimation");
    done(cb);
    int n = M(mesh) ? M(mesh)->nF : 0;
    return {n, n};
}
// Plain stand-in: returns {deep copy of mesh A, 0}; no boolean is computed.
CM_API CMeshWithResult Talmero_MeshBoolean(void* meshA, void*, int, ProgressCallback cb) { note("MeshBoolean"); done(cb); return {copyOf(meshA), 0}; }
// Plain stand-in: leaves the positions unchanged.
CM_API void Talmero_MeshSimpleOffset(void*, float, ProgressCallback cb) { note("MeshSimpleOffset"); done(cb); }
// Plain stand-in: returns an empty array (no path).
CM_API NativeArray<Vec3d> Talmero_MeshFindGeodesicShooting(void*, int, Vec3d, Vec3d, double) { note("MeshFindGeodesicShooting"); return {nullptr, 0, (int)sizeof(Vec3d)}; }
// Plain stand-in: returns an empty list of loops.
CM_API VectorArray2D<Vec3d> Talmero_MeshIntersectionLoops(void*, void*) { note("MeshIntersectionLoops"); return {nullptr, 0}; }
// Plain stand-in: returns an empty list of loops.
CM_API VectorArray2D<Vec3d> Talmero_MeshIntersectionLoopsWithTrs(void*, void*, Mat4d) { note("MeshIntersectionLoopsWithTrs"); return {nullptr, 0}; }

// ============================================================ dental model (CMeshAppInterface.cs)
// Plain stand-in: returns an empty face array.
CM_API NativeArray<int> Talmero_FindTeethModelBaseFaces(void*, double, int) { note("FindTeethModelBaseFaces"); return {nullptr, 0, 4}; }
// Plain stand-in: returns an empty vertex array.
CM_API NativeArray<int> Talmero_FindTeethModelBaseVerts(void*, double, int) { note("FindTeethModelBaseVerts"); return {nullptr, 0, 4}; }
// Plain stand-in: returns a deep copy of the input.
CM_API void* Talmero_HollowTeethModelBase(void* mesh, double, ProgressCallback cb) { note("HollowTeethModelBase"); done(cb); return copyOf(mesh); }
// Plain stand-in: returns a deep copy of the input.
CM_API void* Talmero_AutoWaxUpModel(void* mesh, double, double, ProgressCallback cb) { note("AutoWaxUpModel"); done(cb); return copyOf(mesh); }
// Plain stand-in: returns a deep copy of the input and the input face flags (one per raw face of
// the copy, 0 where none was given).
CM_API CWaterTightDentalModelResult Talmero_CreateWaterTightDentalModel(void* mesh, ArrayView<int> faceFlags, ProgressCallback cb) {
    note("CreateWaterTightDentalModel");
    done(cb);
    Mesh* copy = static_cast<Mesh*>(copyOf(mesh));
    std::vector<int> flags(copy->rawF(), 0);
    for (int i = 0; i < (int)flags.size() && i < viewCount(faceFlags); ++i) flags[i] = faceFlags.handle[i];
    return {copy, makeNativeArray(flags)};
}
// Plain stand-in: returns a deep copy of the input; the blocks are ignored.
CM_API void* Talmero_BlockOutDentalMesh(void* mesh, ArrayView<void*>, ArrayView<void*>, double, double, ProgressCallback cb) { note("BlockOutDentalMesh"); done(cb); return copyOf(mesh); }
// Plain stand-in: returns a deep copy of the input.
CM_API void* Talmero_GenerateInnerDentalModel(void* mesh, double, double, double, int, ProgressCallback cb) { note("GenerateInnerDentalModel"); done(cb); return copyOf(mesh); }
// Plain stand-in: returns a deep copy of the input.
CM_API void* Talmero_AutoWaxUpInnerModel(void* mesh, ArrayView<int>, ArrayView<int>, double, double, ProgressCallback cb) { note("AutoWaxUpInnerModel"); done(cb); return copyOf(mesh); }
// Plain stand-in: returns an empty point list.
CM_API VectorArray<MeshTrianglePoint> Talmero_FindDentalModelCuttingline(void*, ArrayView<int>, double) { note("FindDentalModelCuttingline"); return makeVectorArray(std::vector<MeshTrianglePoint>()); }
// Plain stand-in: returns an empty point list.
CM_API VectorArray<Vec3d> Talmero_FindDentalModelTrimline(void*, CFindDentalModelTrimlineOptions) { note("FindDentalModelTrimline"); return makeVectorArray(std::vector<Vec3d>()); }
// Plain stand-in: returns a deep copy of the input.
CM_API void* Talmero_GenerateShellFromDentalModel(void* mesh, ArrayView<Vec3d>, double, double, double, double, double, double, double, Vec3d, ProgressCallback cb) {
    note("GenerateShellFromDentalModel");
    done(cb);
    return copyOf(mesh);
}
// Plain stand-in: returns {deep copy of the input, 0}.
CM_API CMeshWithResult Talmero_CreateBasedDentalModel(void* mesh, ArrayView<Vec3d>, ArrayView<Vec3d>, void*, Vec3d, ProgressCallback cb) { note("CreateBasedDentalModel"); done(cb); return {copyOf(mesh), 0}; }
// Plain stand-in: returns a deep copy of the input; nothing is cut.
CM_API void* Talmero_MeshCutWithPlane(void* mesh, Plane3d, double) { note("MeshCutWithPlane"); return copyOf(mesh); }

// ============================================================ geodesic path object
struct GeodesicPath {
    std::unique_ptr<Mesh> mesh;   // copy taken at creation, so the cutting meshes never touch a released handle
    std::vector<MeshFacePoint> points;
    std::vector<Vec3d> path;
    bool excludeStart = false, excludeEnd = false, loop = false;
    int reduceIter = 0, method = 0;
};
static GeodesicPath* G(void* h) { return static_cast<GeodesicPath*>(h); }

// Plain stand-in object: stores its settings and a copy of the mesh.
CM_API void* Talmero_CreateCMeshGeodesicPath(void* mesh) {
    if (!M(mesh)) return nullptr;
    note("CMeshGeodesicPath");
    GeodesicPath* g = new GeodesicPath();
    g->mesh.reset(new Mesh(*M(mesh)));
    return g;
}
// Plain stand-in: frees the object.
CM_API void Talmero_DestroyCMeshGeodesicPath(void* h) { delete G(h); }
// Plain stand-in: stores the two points; true when both name valid faces.
CM_API bool Talmero_CMeshGeodesicPath_SetStartEnd(void* h, MeshFacePoint start, MeshFacePoint end) {
    if (!G(h)) return false;
    G(h)->points = {start, end};
    return G(h)->mesh->validF(start.id) && G(h)->mesh->validF(end.id);
}
// Plain stand-in: stores the points; true when there is at least one and all name valid faces.
CM_API bool Talmero_CMeshGeodesicPath_SetPoints(void* h, ArrayView<MeshFacePoint> pts) {
    if (!G(h)) return false;
    G(h)->points.assign(pts.handle, pts.handle + viewCount(pts));
    bool ok = !G(h)->points.empty();
    for (const MeshFacePoint& p : G(h)->points) ok = ok && G(h)->mesh->validF(p.id);
    return ok;
}
// Plain stand-in: stores the flag.
CM_API void Talmero_CMeshGeodesicPath_SetExcludeStart(void* h, int set) { if (G(h)) G(h)->excludeStart = set != 0; }
// Plain stand-in: stores the flag.
CM_API void Talmero_CMeshGeodesicPath_SetExcludeEnd(void* h, int set) { if (G(h)) G(h)->excludeEnd = set != 0; }
// Plain stand-in: stores the flag.
CM_API void Talmero_CMeshGeodesicPath_SetLoop(void* h, int set) { if (G(h)) G(h)->loop = set != 0; }
// Plain stand-in: stores the value.
CM_API void Talmero_CMeshGeodesicPath_SetReduceIter(void* h, int iter) { if (G(h)) G(h)->reduceIter = iter; }
// Plain stand-in: stores the value.
CM_API void Talmero_CMeshGeodesicPath_SetPathFindMethod(void* h, int method) { if (G(h)) G(h)->method = method; }
// Plain stand-in: returns the path of the last ComputePath (empty before the first one).
CM_API NativeArray<Vec3d> Talmero_CMeshGeodesicPath_GetPathPoints(void* h) {
    return G(h) ? makeNativeArray(G(h)->path) : NativeArray<Vec3d>{nullptr, 0, (int)sizeof(Vec3d)};
}
// Plain stand-in: the "path" is the set points' positions in order (the first repeated at the end
// for a loop); true when at least two points are set.
CM_API bool Talmero_CMeshGeodesicPath_ComputePath(void* h) {
    if (!G(h)) return false;
    G(h)->path.clear();
    for (const MeshFacePoint& p : G(h)->points) G(h)->path.push_back(p.position);
    if (G(h)->loop && !G(h)->path.empty()) G(h)->path.push_back(G(h)->path.front());
    return G(h)->points.size() >= 2;
}
// Plain stand-in: returns a deep copy of the mesh; nothing is cut.
CM_API void* Talmero_CMeshGeodesicPath_GetInsideCuttingMesh(void* h, int) { return G(h) ? new Mesh(*G(h)->mesh) : nullptr; }
// Plain stand-in: returns a deep copy of the mesh; nothing is cut.
CM_API void* Talmero_CMeshGeodesicPath_GetOutsideCuttingMesh(void* h, int) { return G(h) ? new Mesh(*G(h)->mesh) : nullptr; }

// ============================================================ deformation object
struct Deformation {};   // holds nothing: the stand-in never moves a vertex, so nothing set is read
static Deformation* D(void* h) { return static_cast<Deformation*>(h); }

// Plain stand-in object: keeps nothing that is set and never moves a vertex.
CM_API void* Talmero_CreateCMeshDeformation(void* mesh) {
    if (!mesh) return nullptr;
    note("CMeshDeformation");
    return new Deformation();
}
// Plain stand-in: frees the object.
CM_API void Talmero_DestroyCMeshDeformation(void* h) { delete D(h); }
// Plain stand-in: returns true; nothing is precomputed.
CM_API bool Talmero_CMeshDeformation_Precompute(void* h) { return D(h) != nullptr; }
// Plain stand-in: returns true; nothing is prepared.
CM_API bool Talmero_CMeshDeformation_PrepareMesh(void* h) { return D(h) != nullptr; }
// Plain stand-in: returns true; the positions are unchanged.
CM_API bool Talmero_CMeshDeformation_UpdateMesh(void* h) { return D(h) != nullptr; }
// Plain stand-in: returns true and writes nothing.
CM_API bool Talmero_CMeshDeformation_UpdateVerticesF(void* h, ArrayView<Vec3f>) { return D(h) != nullptr; }
// Plain stand-in: returns true and writes nothing.
CM_API bool Talmero_CMeshDeformation_UpdateVerticesD(void* h, ArrayView<Vec3d>) { return D(h) != nullptr; }
// Plain stand-in: nothing to reset (positions were never changed).
CM_API void Talmero_CMeshDeformation_ResetPosition(void*) {}
// Plain stand-in: ignores the indices; returns true.
CM_API bool Talmero_CMeshDeformation_SetControlVertexIndex(void* h, ArrayView<int>) { return D(h) != nullptr; }
// Plain stand-in: ignores the moves; returns true.
CM_API bool Talmero_CMeshDeformation_SetControlVertexMove(void* h, ArrayView<Vec3d>) { return D(h) != nullptr; }
// Plain stand-in: ignores the positions; returns true.
CM_API bool Talmero_CMeshDeformation_SetControlVertexPosition(void* h, ArrayView<Vec3d>) { return D(h) != nullptr; }
// Plain stand-in: returns false (no degenerate faces reported).
CM_API bool Talmero_CMeshDeformation_HasDegenerateFaces(void*) { return false; }
// Plain stand-in: ignores the flag.
CM_API void Talmero_CMeshDeformation_SetIgnoreDegenerateFaces(void*, int) {}

// ============================================================ engrave-text object
struct EngraveText {
    std::unique_ptr<Mesh> mesh;   // copy of the target mesh; every Get*Mesh returns a copy of it
    Ray3d ray{};
    Vec3d rightAxis{};
    std::string text, font;
    double size = 0, thickness = 0, depth = 0, maxPenetration = 0;
    int placementMode = 0;
    MLMeshFacePoint start{-1, 0, 0}, end{-1, 0, 0};
};
static EngraveText* T(void* h) { return static_cast<EngraveText*>(h); }
static void* engraveCopy(void* h) { return T(h) ? new Mesh(*T(h)->mesh) : new Mesh(); }

// Plain stand-in object: stores what is set and a copy of the mesh; engraves nothing.
CM_API void* Talmero_CreateCMeshEngraveText(void* mesh) {
    if (!M(mesh)) return nullptr;
    note("CMeshEngraveText");
    EngraveText* t = new EngraveText();
    t->mesh.reset(new Mesh(*M(mesh)));
    return t;
}
// Plain stand-in: frees the object.
CM_API void Talmero_DestroyCMeshEngraveText(void* h) { delete T(h); }
// Plain stand-in: stores a copy of the mesh; returns true.
CM_API bool Talmero_CMeshEngraveText_SetMesh(void* h, void* mesh) {
    if (!T(h) || !M(mesh)) return false;
    T(h)->mesh.reset(new Mesh(*M(mesh)));
    return true;
}
// Plain stand-in: stores the ray and axis.
CM_API void Talmero_CMeshEngraveText_SetRay(void* h, Ray3d ray, Vec3d rightAxis) { if (T(h)) { T(h)->ray = ray; T(h)->rightAxis = rightAxis; } }
// Plain stand-in: stores the text.
CM_API void Talmero_CMeshEngraveText_SetText(void* h, const char* text) { if (T(h)) T(h)->text = text ? text : ""; }
// Plain stand-in: stores the value.
CM_API void Talmero_CMeshEngraveText_SetSize(void* h, double v) { if (T(h)) T(h)->size = v; }
// Plain stand-in: stores the value.
CM_API void Talmero_CMeshEngraveText_SetThickness(void* h, double v) { if (T(h)) T(h)->thickness = v; }
// Plain stand-in: stores the value.
CM_API void Talmero_CMeshEngraveText_SetDepth(void* h, double v) { if (T(h)) T(h)->depth = v; }
// Plain stand-in: stores the value.
CM_API void Talmero_CMeshEngraveText_SetPlacementMode(void* h, int mode) { if (T(h)) T(h)->placementMode = mode; }
// Plain stand-in: stores the value.
CM_API void Talmero_CMeshEngraveText_SetMaxPenetration(void* h, double v) { if (T(h)) T(h)->maxPenetration = v; }
// Plain stand-in: stores the font path; no font is loaded.
CM_API void Talmero_CMeshEngraveText_LoadFont(void* h, const char* path) { if (T(h)) T(h)->font = path ? path : ""; }
// Plain stand-in: returns true; nothing is engraved.
CM_API bool Talmero_CMeshEngraveText_UpdateMesh(void* h, ProgressCallback cb) { done(cb); return T(h) != nullptr; }
// Plain stand-in: resets the stored start and end points.
CM_API void Talmero_CMeshEngraveText_ClearPoints(void* h) { if (T(h)) T(h)->start = T(h)->end = MLMeshFacePoint{-1, 0, 0}; }
// Plain stand-in: stores the points.
CM_API void Talmero_CMeshEngraveText_SetStartEndPoints(void* h, MLMeshFacePoint s, MLMeshFacePoint e) { if (T(h)) { T(h)->start = s; T(h)->end = e; } }
// Plain stand-in: returns the stored start point (id -1 when none).
CM_API MLMeshFacePoint Talmero_CMeshEngraveText_GetStartPoint(void* h) { return T(h) ? T(h)->start : MLMeshFacePoint{-1, 0, 0}; }
// Plain stand-in: returns the stored end point (id -1 when none).
CM_API MLMeshFacePoint Talmero_CMeshEngraveText_GetEndPoint(void* h) { return T(h) ? T(h)->end : MLMeshFacePoint{-1, 0, 0}; }
// Plain stand-in: returns a copy of the stored mesh (not engraved).
CM_API void* Talmero_CMeshEngraveText_GetEngravedMesh(void* h) { return engraveCopy(h); }
// Plain stand-in: returns a copy of the stored mesh (no text mesh is built).
CM_API void* Talmero_CMeshEngraveText_GetTextMesh(void* h) { return engraveCopy(h); }
// Plain stand-in: returns a copy of the stored mesh for any index.
CM_API void* Talmero_CMeshEngraveText_GetTextMeshByIndex(void* h, int) { return engraveCopy(h); }
// Plain stand-in: returns a copy of the stored mesh.
CM_API void* Talmero_CMeshEngraveText_GetHitTextMesh(void* h) { return engraveCopy(h); }

// ============================================================ brushing object
struct Brushing {
    void* mesh;   // never dereferenced: the stand-in does not brush
    Ray3d ray{};
    double radius = 0, power = 0;
    int mode = 0;   // CBrushMode
    bool active = false;
};
static Brushing* B(void* h) { return static_cast<Brushing*>(h); }

// Plain stand-in object: stores the brush settings and never changes the mesh.
CM_API void* Talmero_CreateCMeshBrushing(void* mesh) {
    if (!mesh) return nullptr;
    note("CMeshBrushing");
    Brushing* b = new Brushing();
    b->mesh = mesh;
    return b;
}
// Plain stand-in: frees the object.
CM_API void Talmero_DestroyCMeshBrushing(void* h) { delete B(h); }
// Plain stand-in: stores the ray.
CM_API void Talmero_CMeshBrushing_SetRay(void* h, Ray3d ray) { if (B(h)) B(h)->ray = ray; }
// Plain stand-in: stores the radius.
CM_API void Talmero_CMeshBrushing_SetBrushRadius(void* h, double r) { if (B(h)) B(h)->radius = r; }
// Plain stand-in: stores the power.
CM_API void Talmero_CMeshBrushing_SetBrushPower(void* h, double p) { if (B(h)) B(h)->power = p; }
// Plain stand-in: stores the mode.
CM_API void Talmero_CMeshBrushing_SetBrushMode(void* h, int mode) { if (B(h)) B(h)->mode = mode; }
// Plain stand-in: returns the stored radius.
CM_API double Talmero_CMeshBrushing_GetBrushRadius(void* h) { return B(h) ? B(h)->radius : 0; }
// Plain stand-in: returns the stored power.
CM_API double Talmero_CMeshBrushing_GetBrushPower(void* h) { return B(h) ? B(h)->power : 0; }
// Plain stand-in: returns the stored mode.
CM_API int Talmero_CMeshBrushing_GetBrushMode(void* h) { return B(h) ? B(h)->mode : 0; }
// Plain stand-in: returns false (no stroke was applied; the mesh is unchanged).
CM_API bool Talmero_CMeshBrushing_RunBrush(void*) { return false; }
// Plain stand-in: marks a stroke as started.
CM_API void Talmero_CMeshBrushing_StartBrush(void* h) { if (B(h)) B(h)->active = true; }
// Plain stand-in: marks the stroke as stopped.
CM_API void Talmero_CMeshBrushing_StopBrush(void* h) { if (B(h)) B(h)->active = false; }
