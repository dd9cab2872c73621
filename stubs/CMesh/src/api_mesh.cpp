// Stand-in for the native mesh engine CMesh.dll that the project's P/Invoke declarations name,
// written from its C# callers. The C exports that do real work: allocator hooks, logging, mesh
// creation/extraction/copy, file reading and writing, queries (CMeshQueryMethod.cs), edits
// (CMeshEditMethod.cs), render buffer filling and append. Plain stand-ins are in api_standins.cpp.
// Bool parameters are 4-byte ints (default C# marshalling); bool results are 1-byte (MarshalAs I1).
#include "mesh.h"

#include <atomic>
#include <cstdarg>
#include <cstdio>
#include <memory>
#include <mutex>
#include <string>

// ============================================================ allocator hooks
void* cmAlloc(size_t count, size_t size) { return (count && size) ? std::calloc(count, size) : nullptr; }
void cmFree(void* p) { std::free(p); }

CM_API void* Talmero_ArrayAllocate(int size, int typeSize) {
    return (size > 0 && typeSize > 0) ? cmAlloc((size_t)size, (size_t)typeSize) : nullptr;
}
CM_API void Talmero_ArrayDestroy(void* ptr) { cmFree(ptr); }
CM_API void Talmero_MemCpy(const void* src, void* dst, int size, int typeSize) {   // note: (src, dst)
    if (src && dst && size > 0 && typeSize > 0) std::memmove(dst, src, (size_t)size * (size_t)typeSize);
}
CM_API void Talmero_ReleaseVectorArrayOutput(VectorArray<uint8_t> array) {
    if (array.deleteFunc && array.vecPtr) array.deleteFunc(array.vecPtr);
}

// ============================================================ logging
namespace {
std::mutex g_logMutex;
LogCallback g_intercept = nullptr, g_second = nullptr;
std::atomic<bool> g_logging{false};
}  // namespace

// When logging is on, a line goes to the intercept callback if one is set, else to stderr, and
// also to the second-output callback if one is set.
void cmLog(int level, const char* fmt, ...) {
    if (!g_logging) return;
    char buf[1024];
    va_list ap;
    va_start(ap, fmt);
    int n = std::vsnprintf(buf, sizeof buf, fmt, ap);
    va_end(ap);
    if (n < 0) return;
    CString s{buf, (int)std::min<size_t>((size_t)n, sizeof buf - 1), 1};
    LogCallback intercept, second;
    {
        std::lock_guard<std::mutex> lock(g_logMutex);
        intercept = g_intercept;
        second = g_second;
    }
    if (intercept) intercept(level, s);
    else std::fprintf(stderr, "[CMesh %d] %s\n", level, buf);
    if (second) second(level, s);
}

CM_API void Talmero_SetInterceptLogCallback(LogCallback callback) { std::lock_guard<std::mutex> l(g_logMutex); g_intercept = callback; }
CM_API void Talmero_SetSecondOutputLogCallback(LogCallback callback) { std::lock_guard<std::mutex> l(g_logMutex); g_second = callback; }
CM_API void Talmero_SetLogging(int enable) {
    g_logging = enable != 0;
    cmLog(2, "CMesh stand-in: logging enabled");
}

// ============================================================ creation, copy, extraction
// R built from each element's x, y, z (Vec3f points, Vec3i triangles).
template <class R, class T> static std::vector<R> fromXYZ(const ArrayView<T>& a) {
    std::vector<R> r;
    for (int i = 0; i < viewCount(a); ++i) r.push_back({a.handle[i].x, a.handle[i].y, a.handle[i].z});
    return r;
}
// R built from each run of three values (flat coordinate or index arrays; a partial run is dropped).
template <class R, class T> static std::vector<R> fromFlat(const ArrayView<T>& a) {
    std::vector<R> r;
    for (int i = 0; i + 2 < viewCount(a); i += 3) r.push_back({a.handle[i], a.handle[i + 1], a.handle[i + 2]});
    return r;
}
static std::vector<Vec3d> toPoints(const ArrayView<Vec3d>& a) { return std::vector<Vec3d>(a.handle, a.handle + viewCount(a)); }
static std::vector<Vec3d> toPoints(const ArrayView<Vec3f>& a) { return fromXYZ<Vec3d>(a); }
static std::vector<Vec3d> toPoints(const ArrayView<double>& a) { return fromFlat<Vec3d>(a); }
static std::vector<Vec3d> toPoints(const ArrayView<float>& a) { return fromFlat<Vec3d>(a); }
static std::vector<Idx3> toTris(const ArrayView<Vec3i>& a) { return fromXYZ<Idx3>(a); }
static std::vector<Idx3> toTris(const ArrayView<int>& a) { return fromFlat<Idx3>(a); }
template <class V, class F> static void* createFrom(const CMeshGenerationData<V, F>& d) {
    return Mesh::build(toPoints(d.vertices), toTris(d.faces));
}

CM_API void* Talmero_CreateEmptyMesh() { return new Mesh(); }
CM_API void* Talmero_CreateMesh1(CMeshGenerationData<Vec3d, Vec3i> d) { return createFrom(d); }
CM_API void* Talmero_CreateMesh2(CMeshGenerationData<Vec3d, int> d) { return createFrom(d); }
CM_API void* Talmero_CreateMesh3(CMeshGenerationData<Vec3f, Vec3i> d) { return createFrom(d); }
CM_API void* Talmero_CreateMesh4(CMeshGenerationData<Vec3f, int> d) { return createFrom(d); }
CM_API void* Talmero_CreateMesh5(CMeshGenerationData<double, Vec3i> d) { return createFrom(d); }
CM_API void* Talmero_CreateMesh6(CMeshGenerationData<double, int> d) { return createFrom(d); }
CM_API void* Talmero_CreateMesh7(CMeshGenerationData<float, Vec3i> d) { return createFrom(d); }
CM_API void* Talmero_CreateMesh8(CMeshGenerationData<float, int> d) { return createFrom(d); }

// New compact mesh made of the listed valid faces (in list order) and the vertices they use.
CM_API void* Talmero_CreateMeshWithFaces(void* mesh, ArrayView<int> faces) {
    Mesh* m = M(mesh);
    if (!m) return nullptr;
    std::vector<int> vMap(m->rawV(), -1);
    std::vector<uint8_t> used(m->rawF(), 0);
    std::vector<Vec3d> pts;
    std::vector<Idx3> tris;
    for (int i = 0; i < viewCount(faces); ++i) {
        int f = faces.handle[i];
        if (!m->validF(f) || used[f]) continue;
        used[f] = 1;
        Idx3 t = m->faceVerts(f);
        int* c[3] = {&t.a, &t.b, &t.c};
        for (int* v : c) {
            if (vMap[*v] < 0) { vMap[*v] = (int)pts.size(); pts.push_back(m->pos[*v]); }
            *v = vMap[*v];
        }
        tris.push_back(t);
    }
    return tris.empty() ? nullptr : Mesh::build(pts, tris);
}

// Valid vertices and faces, renumbered densely (identical to the ids on a compact mesh).
CM_API CMeshExtractionDataType Talmero_ExtractMeshData(void* mesh) {
    std::vector<Vec3d> pts;
    std::vector<Idx3> tris;
    if (M(mesh)) M(mesh)->extractCompact(pts, tris);
    std::vector<Vec3i> faces;
    for (const Idx3& t : tris) faces.push_back({t.a, t.b, t.c});
    return {makeNativeArray(pts), makeNativeArray(faces)};
}

CM_API void* Talmero_MeshDeepCopy(void* mesh) { return M(mesh) ? new Mesh(*M(mesh)) : nullptr; }
CM_API bool Talmero_MeshDestroy(void* mesh) {
    if (!mesh) return false;
    delete M(mesh);
    return true;
}

CM_API CMeshAppendResult Talmero_MeshAppend(void* dst, void* src, int merge) {
    CMeshAppendResult r{{nullptr, 0, 4}, {nullptr, 0, 4}};
    if (!M(dst) || !M(src)) return r;
    std::unique_ptr<Mesh> self(dst == src ? new Mesh(*M(src)) : nullptr);
    std::vector<int> vMap, fMap;
    M(dst)->append(self ? *self : *M(src), merge != 0, vMap, fMap);
    if (self) {   // the C# caller sizes the maps by the source's raw counts read after the append
        vMap.resize(M(dst)->rawV(), -1);
        fMap.resize(M(dst)->rawF(), -1);
    }
    return {makeNativeArray(vMap), makeNativeArray(fMap)};
}

// ============================================================ files
static std::string pathOf(const char* p) { return p ? std::string(p) : std::string(); }

CM_API void* Talmero_ReadMesh(const char* path) { return readMeshFile(pathOf(path), ""); }
CM_API void* Talmero_ReadSTL(const char* path) { return readMeshFile(pathOf(path), "stl"); }
CM_API void* Talmero_ReadVTM(const char* path) { return readMeshFile(pathOf(path), "vtm"); }
CM_API void* Talmero_ReadPLY(const char* path) { return readMeshFile(pathOf(path), "ply"); }
CM_API void* Talmero_ReadOBJ(const char* path) { return readMeshFile(pathOf(path), "obj"); }
CM_API bool Talmero_WriteMesh(void* mesh, const char* path, int overwrite) { return M(mesh) && path && writeMeshFile(*M(mesh), path, "", overwrite != 0); }
CM_API bool Talmero_WriteSTL(void* mesh, const char* path, int overwrite) { return M(mesh) && path && writeMeshFile(*M(mesh), path, "stl", overwrite != 0); }
CM_API bool Talmero_WriteVTM(void* mesh, const char* path, int overwrite) { return M(mesh) && path && writeMeshFile(*M(mesh), path, "vtm", overwrite != 0); }
CM_API bool Talmero_WritePLY(void* mesh, const char* path, int overwrite) { return M(mesh) && path && writeMeshFile(*M(mesh), path, "ply", overwrite != 0); }
CM_API bool Talmero_WriteOBJ(void* mesh, const char* path, int overwrite) { return M(mesh) && path && writeMeshFile(*M(mesh), path, "obj", overwrite != 0); }

// ============================================================ queries
CM_API CMeshInfo Talmero_MeshInfo(void* mesh) {
    Mesh* m = M(mesh);
    if (!m) return {};
    return {m->rawV(), m->rawE(), m->rawF(), m->nV, m->nE, m->nF, m->isClosed() ? 1 : 0, m->isCompact() ? 1 : 0};
}
CM_API MeshSimpleInfo Talmero_MeshInfoSimple(void* mesh) {
    Mesh* m = M(mesh);
    return m ? MeshSimpleInfo{m->rawV(), m->rawF(), m->nV, m->nF} : MeshSimpleInfo{};
}
CM_API int Talmero_ShapeTime(void* mesh) { return M(mesh) ? M(mesh)->shapeTime : 0; }
CM_API Box3d Talmero_GetBounds(void* mesh) { return M(mesh) ? M(mesh)->bounds() : Box3d{}; }
CM_API Vec3d Talmero_GetVertexPos(void* mesh, int vid) { return M(mesh) && M(mesh)->validV(vid) ? M(mesh)->pos[vid] : Vec3d{}; }
CM_API Vec3d Talmero_GetVertexNormal(void* mesh, int vid, int /*cached: always computed*/) { return M(mesh) ? M(mesh)->vertexNormal(vid) : Vec3d{}; }
CM_API Vec3d Talmero_GetFaceNormal(void* mesh, int fid) { return M(mesh) ? M(mesh)->faceNormal(fid) : Vec3d{}; }
CM_API Vec3d Talmero_GetPseudoNormal(void* mesh, int fid, Vec3d point) { return M(mesh) ? M(mesh)->pseudoNormal(fid, point) : Vec3d{}; }

CM_API Idx3 Talmero_GetFaceVerts(void* mesh, int fid) { return M(mesh) ? M(mesh)->faceVerts(fid) : Idx3{-1, -1, -1}; }
CM_API Idx3 Talmero_GetFaceHEdges(void* mesh, int fid) {
    Mesh* m = M(mesh);
    if (!m || !m->validF(fid)) return {-1, -1, -1};
    return {m->fHe[fid][0], m->fHe[fid][1], m->fHe[fid][2]};
}
CM_API Idx3 Talmero_GetFaceEdges(void* mesh, int fid) {
    Idx3 h = Talmero_GetFaceHEdges(mesh, fid);
    return h.a < 0 ? h : Idx3{h.a >> 1, h.b >> 1, h.c >> 1};
}
CM_API Idx3 Talmero_GetFaceNeigborFaces(void* mesh, int fid) {   // the face across each half-edge
    Idx3 h = Talmero_GetFaceHEdges(mesh, fid);
    if (h.a < 0) return h;
    Mesh* m = M(mesh);
    return {m->right(h.a), m->right(h.b), m->right(h.c)};
}
CM_API Idx2 Talmero_GetEdgeFaces(void* mesh, int eid) {
    Mesh* m = M(mesh);
    if (!m || !m->validE(eid)) return {-1, -1};
    return {m->heFace[2 * eid], m->heFace[2 * eid + 1]};
}
CM_API int Talmero_GetVertEdgeCount(void* mesh, int vid) { return M(mesh) && M(mesh)->validV(vid) ? (int)M(mesh)->vOut[vid].size() : 0; }
CM_API int Talmero_GetVertEdgeWithIdx(void* mesh, int vid, int idx) {
    Mesh* m = M(mesh);
    if (!m || !m->validV(vid) || idx < 0 || idx >= (int)m->vOut[vid].size()) return -1;
    return m->vOut[vid][idx] >> 1;
}

CM_API int Talmero_HalfEdgeFromOrgEdge(void* mesh, int vid, int eid) {
    Mesh* m = M(mesh);
    if (!m || !m->validE(eid)) return -1;
    return m->heOrg[2 * eid] == vid ? 2 * eid : (m->heOrg[2 * eid + 1] == vid ? 2 * eid + 1 : -1);
}
CM_API int Talmero_HalfEdgeFromFace(void* mesh, int fid, int localIdx) {
    Mesh* m = M(mesh);
    return (m && m->validF(fid) && localIdx >= 0 && localIdx < 3) ? m->fHe[fid][localIdx] : -1;
}
CM_API int Talmero_HalfEdgeFromFaceEdge(void* mesh, int fid, int eid) {
    Mesh* m = M(mesh);
    if (!m || !m->validF(fid)) return -1;
    for (int h : m->fHe[fid]) if ((h >> 1) == eid) return h;
    return -1;
}
CM_API int Talmero_HalfEdgeFromOrgDest(void* mesh, int v1, int v2) { return M(mesh) ? M(mesh)->findHalfEdge(v1, v2) : -1; }
CM_API int Talmero_HEOrg(void* mesh, int he) { return M(mesh) ? M(mesh)->org(he) : -1; }
CM_API int Talmero_HEDest(void* mesh, int he) { return M(mesh) ? M(mesh)->dest(he) : -1; }
CM_API Vec3d Talmero_HEOrgPos(void* mesh, int he) { return Talmero_GetVertexPos(mesh, Talmero_HEOrg(mesh, he)); }
CM_API Vec3d Talmero_HEDestPos(void* mesh, int he) { return Talmero_GetVertexPos(mesh, Talmero_HEDest(mesh, he)); }
CM_API int Talmero_HEPrev(void* mesh, int he) { return M(mesh) ? M(mesh)->prev(he) : -1; }
CM_API int Talmero_HENext(void* mesh, int he) { return M(mesh) ? M(mesh)->next(he) : -1; }
CM_API int Talmero_HEPrevOneRing(void* mesh, int he) { return M(mesh) ? M(mesh)->prevOneRing(he) : -1; }
CM_API int Talmero_HENextOneRing(void* mesh, int he) { return M(mesh) ? M(mesh)->nextOneRing(he) : -1; }
CM_API int Talmero_HELeft(void* mesh, int he) { return M(mesh) ? M(mesh)->left(he) : -1; }
CM_API int Talmero_HERight(void* mesh, int he) { return M(mesh) ? M(mesh)->right(he) : -1; }

CM_API bool Talmero_IsValidVertex(void* mesh, int vid) { return M(mesh) && M(mesh)->validV(vid); }
CM_API bool Talmero_IsValidEdge(void* mesh, int eid) { return M(mesh) && M(mesh)->validE(eid); }
CM_API bool Talmero_IsValidHEdge(void* mesh, int he) { return M(mesh) && M(mesh)->validH(he); }
CM_API bool Talmero_IsValidFace(void* mesh, int fid) { return M(mesh) && M(mesh)->validF(fid); }
CM_API bool Talmero_IsBoundaryVertex(void* mesh, int vid) { return M(mesh) && M(mesh)->isBoundaryVertex(vid); }
CM_API bool Talmero_IsBoundaryEdge(void* mesh, int eid) { return M(mesh) && M(mesh)->isBoundaryEdge(eid); }
CM_API bool Talmero_IsBoundaryHEdge(void* mesh, int he) { return M(mesh) && M(mesh)->validH(he) && M(mesh)->heFace[he] < 0; }   // no face on its left
CM_API bool Talmero_IsBoundaryFace(void* mesh, int fid) {
    Mesh* m = M(mesh);
    if (!m || !m->validF(fid)) return false;
    for (int h : m->fHe[fid]) if (m->heFace[h ^ 1] < 0) return true;
    return false;
}
CM_API bool Talmero_IsCompact(void* mesh) { return M(mesh) && M(mesh)->isCompact(); }
CM_API int Talmero_RawVertexCount(void* mesh) { return M(mesh) ? M(mesh)->rawV() : 0; }
CM_API int Talmero_RawEdgeCount(void* mesh) { return M(mesh) ? M(mesh)->rawE() : 0; }
CM_API int Talmero_RawFaceCount(void* mesh) { return M(mesh) ? M(mesh)->rawF() : 0; }
CM_API int Talmero_ValidVertexCount(void* mesh) { return M(mesh) ? M(mesh)->nV : 0; }
CM_API int Talmero_ValidEdgeCount(void* mesh) { return M(mesh) ? M(mesh)->nE : 0; }
CM_API int Talmero_ValidFaceCount(void* mesh) { return M(mesh) ? M(mesh)->nF : 0; }

CM_API Vec3d Talmero_MeshHEdgePoint(void* mesh, MeshHEdgePoint p) {   // org + t * (dest - org)
    Mesh* m = M(mesh);
    if (!m || !m->validH(p.id)) return {};
    Vec3d a = m->pos[m->org(p.id)], b = m->pos[m->dest(p.id)];
    return a + (b - a) * p.t;
}

// leftBoundary: the half-edges with no face on their left (walking the hole); otherwise the
// face-side half-edges of the same boundary, chained along their faces.
CM_API VectorArray<int> Talmero_GetBoundaryLoop(void* mesh, int he, int leftBoundary) {
    return makeVectorArray(M(mesh) ? M(mesh)->boundaryLoop(he, leftBoundary != 0) : std::vector<int>());
}
CM_API VectorArray2D<int> Talmero_GetBoundaryLoops(void* mesh, int leftBoundary) {
    return makeVectorArray2D(M(mesh) ? M(mesh)->boundaryLoops(leftBoundary != 0) : std::vector<std::vector<int>>());
}

CM_API int Talmero_ClosestFace(void* mesh, Vec3d point) { return M(mesh) ? M(mesh)->closestFace(point) : -1; }
CM_API Vec3d Talmero_ProjectedPoint(void* mesh, Vec3d point) {
    Vec3d q = point;
    if (M(mesh)) M(mesh)->closestFace(point, &q);
    return q;
}
CM_API int Talmero_ClosestVertex(void* mesh, Vec3d point) { return M(mesh) ? M(mesh)->closestVertex(point) : -1; }

// Nearest hit at or beyond the origin (front or back face) within maxDist along the normalised
// direction; hit_info is written only on a hit.
static bool raycast(void* mesh, Ray3d ray, CRaycastHit* hit, double maxDist, bool bruteForce) {
    CRaycastHit h{};
    if (!M(mesh) || !M(mesh)->raycast(ray, maxDist, bruteForce, h)) return false;
    if (hit) *hit = h;
    return true;
}
CM_API bool Talmero_Raycast(void* mesh, Ray3d ray, CRaycastHit* hit, double maxDist) { return raycast(mesh, ray, hit, maxDist, false); }
CM_API bool Talmero_RaycastBruteForce(void* mesh, Ray3d ray, CRaycastHit* hit, double maxDist) { return raycast(mesh, ray, hit, maxDist, true); }

// Render buffers, sized by the caller from MeshSimpleInfo (001 RenderingMeshType):
//   0 SharedVertexMesh        vertices[rawVertexCount], faces[validFaceCount] with vertex ids
//   1 SharedVertexNormalMesh  as 0, plus normals[rawVertexCount] (vertex normals)
//   2 UniqueVertexMesh        vertices[3 * validFaceCount], three own corners per face
//   3 UniqueVertexNormalMesh  as 2, plus normals[3 * validFaceCount] (vertex normal of each corner)
// Render face r is the r-th valid face: fMapRtoM[r] = face id, fMapMtoR[face id] = r (-1 for
// deleted faces); each map is written only within its own length. leftCoordinate mirrors z
// (positions and normals), as the C# side converts positions for the engine (MathExtension), and
// reverses the winding, for a left-handed renderer. Returns false
// when the type is unknown or a required buffer is missing or too short.
CM_API bool Talmero_FillRenderMeshData(void* mesh, CMeshRenderingData d, int type, int leftCoordinate) {
    Mesh* m = M(mesh);
    if (!m || type < 0 || type > 3) return false;
    bool unique = type >= 2, withNormals = type == 1 || type == 3, left = leftCoordinate != 0;
    int nVerts = unique ? 3 * m->nF : m->rawV();
    if (viewCount(d.vertices) < nVerts || viewCount(d.faces) < m->nF) return false;
    if (withNormals && viewCount(d.normals) < nVerts) return false;
    auto out = [&](Vec3d p) { return Vec3f{(float)p.x, (float)p.y, (float)(left ? -p.z : p.z)}; };
    std::vector<Vec3d> vn;
    if (withNormals) vn = m->vertexNormals();
    if (!unique) {
        for (int v = 0; v < m->rawV(); ++v) {
            d.vertices.handle[v] = m->vAlive[v] ? out(m->pos[v]) : Vec3f{0, 0, 0};
            if (withNormals) d.normals.handle[v] = out(vn[v]);
        }
    }
    for (int f = 0; f < viewCount(d.fMapMtoR); ++f) d.fMapMtoR.handle[f] = -1;
    int r = 0;
    for (int f = 0; f < m->rawF(); ++f) {
        if (!m->fAlive[f]) continue;
        Idx3 t = m->faceVerts(f);
        Vec3i tri{t.a, t.b, t.c};
        if (unique) {
            int c[3] = {t.a, t.b, t.c};
            for (int k = 0; k < 3; ++k) {
                d.vertices.handle[3 * r + k] = out(m->pos[c[k]]);
                if (withNormals) d.normals.handle[3 * r + k] = out(vn[c[k]]);
            }
            tri = {3 * r, 3 * r + 1, 3 * r + 2};
        }
        if (left) std::swap(tri.y, tri.z);
        d.faces.handle[r] = tri;
        if (f < viewCount(d.fMapMtoR)) d.fMapMtoR.handle[f] = r;
        if (r < viewCount(d.fMapRtoM)) d.fMapRtoM.handle[r] = f;
        ++r;
    }
    return true;
}

// Shortest path along edges (Euclidean edge lengths) as half-edges from startVert to endVert;
// empty when they are the same, invalid or not connected.
CM_API VectorArray<int> Talmero_FindDijkstraPath(void* mesh, int startVert, int endVert) {
    return makeVectorArray(M(mesh) ? M(mesh)->dijkstra(startVert, endVert) : std::vector<int>());
}

// ============================================================ edits
CM_API int Talmero_AddVertex(void* mesh, Vec3d pos) { return M(mesh) ? M(mesh)->addVertex(pos) : -1; }
// -1 when a corner is invalid or repeated, or a half-edge v1->v2 etc. is already used by a face.
CM_API int Talmero_AddFace(void* mesh, int v1, int v2, int v3) { return M(mesh) ? M(mesh)->addFace(v1, v2, v3) : -1; }
CM_API void Talmero_SetVertexPosition(void* mesh, int vid, Vec3d pos) {
    if (!M(mesh) || !M(mesh)->validV(vid)) return;
    M(mesh)->pos[vid] = pos;
    M(mesh)->touch();
}
// Removes the vertex and every face around it (the other corners stay).
CM_API bool Talmero_DeleteVertex(void* mesh, int vid) { return M(mesh) && M(mesh)->deleteVertex(vid); }
// Removes the edge with its faces; returns the number of faces removed (0 for an invalid edge).
CM_API int Talmero_DeleteEdge(void* mesh, int eid, int remainVertex) { return M(mesh) ? M(mesh)->deleteEdge(eid, remainVertex != 0) : 0; }
// Without remainVertex, corners left without any edge are removed too.
CM_API bool Talmero_DeleteFace(void* mesh, int fid, int remainVertex) { return M(mesh) && M(mesh)->deleteFace(fid, remainVertex != 0); }
CM_API int Talmero_DeleteFaces(void* mesh, ArrayView<int> faces, int remainVertex) {   // number removed
    int n = 0;
    for (int i = 0; M(mesh) && i < viewCount(faces); ++i) n += M(mesh)->deleteFace(faces.handle[i], remainVertex != 0) ? 1 : 0;
    return n;
}
CM_API void Talmero_Transform(void* mesh, Mat4d transform) { if (M(mesh)) M(mesh)->transform(transform); }
CM_API void Talmero_Compact(void* mesh) { if (M(mesh)) M(mesh)->compact(); }
// Maps indexed by old id (raw counts before compaction), -1 for removed elements.
CM_API void Talmero_CompactWithMap(void* mesh, NativeArray<int>* oldToNewVertexMap, NativeArray<int>* oldToNewFaceMap) {
    std::vector<int> vMap, fMap;
    if (M(mesh)) M(mesh)->compact(&vMap, &fMap);
    if (oldToNewVertexMap) *oldToNewVertexMap = makeNativeArray(vMap);
    if (oldToNewFaceMap) *oldToNewFaceMap = makeNativeArray(fMap);
}
CM_API void Talmero_ReverseFaceNormal(void* mesh) { if (M(mesh)) M(mesh)->reverseFaces(); }
CM_API void Talmero_FlipMesh(void* mesh) { if (M(mesh)) M(mesh)->reverseFaces(); }   // same surface flip
// Merges vertices within eps of an earlier vertex (exact duplicates when eps <= 0); ids keep
// their slots, merged vertices and collapsed faces become deleted slots.
CM_API void Talmero_RemoveDuplicateVertices(void* mesh, double eps) { if (M(mesh)) M(mesh)->removeDuplicateVertices(eps); }
CM_API CFlipEdgeInfo Talmero_FlipEdge(void* mesh, int eid) {
    return M(mesh) ? M(mesh)->flipEdge(eid) : CFlipEdgeInfo{false, eid, -1, -1, -1, -1, -1, -1};
}
// New vertex at the middle; edge eid keeps the first half.
CM_API CSplitEdgeInfo Talmero_SplitEdge(void* mesh, int eid) {
    return M(mesh) ? M(mesh)->splitEdge(eid) : CSplitEdgeInfo{false, -1, -1, -1, -1, -1, -1, -1, -1, -1};
}
// Collapses onto the edge's first vertex (org of half-edge 2*eid); refused when the link
// condition fails.
CM_API CCollapseEdgeInfo Talmero_CollapseEdge(void* mesh, int eid) {
    return M(mesh) ? M(mesh)->collapseEdge(eid) : CCollapseEdgeInfo{false, eid, -1, -1, -1, -1, -1, -1, -1, -1};
}
CM_API CDivideFaceInfo Talmero_SplitFace(void* mesh, int fid) {   // new vertex at the centroid
    return M(mesh) ? M(mesh)->divideFace(fid, nullptr) : CDivideFaceInfo{false, -1, fid, -1, -1, -1, -1, -1};
}
CM_API CDivideFaceInfo Talmero_SplitFaceWithPosition(void* mesh, int fid, Vec3d pos) {
    return M(mesh) ? M(mesh)->divideFace(fid, &pos) : CDivideFaceInfo{false, -1, fid, -1, -1, -1, -1, -1};
}
