// Stand-in for the native mesh engine CMesh.dll that the project's P/Invoke declarations name,
// written from its C# callers. The mesh model: a half-edge triangle mesh with tombstoned
// (deletable) vertices, edges and faces, so raw counts (slots) and valid counts can differ until
// Compact. Edge e owns half-edges 2e and 2e+1 (Sym = h ^ 1, Eid = h >> 1), as in HEdgeId.cs.
#pragma once
#include "abi.h"

#include <array>
#include <memory>
#include <mutex>
#include <string>

struct Bvh;

// Exact-position key (bit pattern of the coordinates, +0 and -0 folded) for merging vertices.
struct Key3 {
    int64_t x, y, z;
    bool operator==(const Key3& o) const { return x == o.x && y == o.y && z == o.z; }
};
struct Key3Hash {
    size_t operator()(const Key3& k) const {
        uint64_t h = (uint64_t)k.x * 0x9E3779B97F4A7C15ull;
        h ^= (uint64_t)k.y + 0x7F4A7C159E3779B9ull + (h << 6) + (h >> 2);
        h ^= (uint64_t)k.z + 0x94D049BB133111EBull + (h << 6) + (h >> 2);
        return (size_t)h;
    }
};
inline Key3 exactKey(Vec3d p) {
    Key3 k{};
    double c[3] = {p.x + 0.0, p.y + 0.0, p.z + 0.0};
    std::memcpy(&k.x, &c[0], 8); std::memcpy(&k.y, &c[1], 8); std::memcpy(&k.z, &c[2], 8);
    return k;
}

class Mesh {
public:
    // vertices
    std::vector<Vec3d> pos;
    std::vector<uint8_t> vAlive;
    std::vector<std::vector<int>> vOut;   // outgoing half-edges of each vertex
    // edges / half-edges
    std::vector<int> heOrg;               // origin vertex of each half-edge
    std::vector<int> heFace;              // left face of each half-edge, -1 on a hole
    std::vector<uint8_t> eAlive;
    // faces: three half-edges in order a->b, b->c, c->a
    std::vector<std::array<int, 3>> fHe;
    std::vector<uint8_t> fAlive;
    int nV = 0, nE = 0, nF = 0;           // valid counts
    int shapeTime = 0;

    Mesh();
    Mesh(const Mesh& o);
    Mesh& operator=(const Mesh&) = delete;

    // Builds from points and triangles. Face i of the result is triangle i; a triangle whose
    // corners are out of range, dead (alive[v] == 0) or repeated keeps its slot as a deleted face.
    static Mesh* build(const std::vector<Vec3d>& pts, const std::vector<Idx3>& tris, const std::vector<uint8_t>* alive = nullptr);
    // Valid vertices and faces renumbered densely (what writers and ExtractMeshData output).
    void extractCompact(std::vector<Vec3d>& pts, std::vector<Idx3>& tris, std::vector<int>* vMap = nullptr, std::vector<int>* fMap = nullptr) const;

    void touch();   // marks a shape change (new ShapeTime)

    int rawV() const { return (int)pos.size(); }
    int rawE() const { return (int)eAlive.size(); }
    int rawF() const { return (int)fHe.size(); }
    bool validV(int v) const { return v >= 0 && v < rawV() && vAlive[v]; }
    bool validE(int e) const { return e >= 0 && e < rawE() && eAlive[e]; }
    bool validH(int h) const { return h >= 0 && validE(h >> 1); }
    bool validF(int f) const { return f >= 0 && f < rawF() && fAlive[f]; }

    int org(int h) const { return validH(h) ? heOrg[h] : -1; }
    int dest(int h) const { return validH(h) ? heOrg[h ^ 1] : -1; }
    int left(int h) const { return validH(h) ? heFace[h] : -1; }
    int right(int h) const { return validH(h) ? heFace[h ^ 1] : -1; }
    int next(int h) const;          // along the face, or along the hole for a half-edge without face
    int prev(int h) const;
    int nextOneRing(int h) const { int p = prev(h); return p < 0 ? -1 : (p ^ 1); }
    int prevOneRing(int h) const { return validH(h) ? next(h ^ 1) : -1; }
    Idx3 faceVerts(int f) const;
    int findHalfEdge(int a, int b, bool freeOnly = false) const;
    bool isBoundaryEdge(int e) const { return validE(e) && (heFace[2 * e] < 0 || heFace[2 * e + 1] < 0); }
    bool isBoundaryVertex(int v) const;
    bool isClosed() const;
    bool isCompact() const { return rawV() == nV && rawE() == nE && rawF() == nF; }   // no deleted slots

    // geometry
    Vec3d facePoint(int f, int k) const { return pos[heOrg[fHe[f][k]]]; }
    Vec3d faceNormal(int f) const;
    Vec3d vertexNormal(int v) const;
    std::vector<Vec3d> vertexNormals() const;   // vertexNormal of every slot, in one pass over the faces
    Vec3d pseudoNormal(int f, Vec3d p) const;
    Box3d bounds() const;

    // edits (each one touches the shape time when it changes something)
    int addVertex(Vec3d p);
    int addFace(int a, int b, int c, bool allowNonManifold = false);
    bool deleteFace(int f, bool keepVerts);
    bool deleteVertex(int v);
    int deleteEdge(int e, bool keepVerts);
    void reverseFaces();
    void transform(const Mat4d& m);
    void compact(std::vector<int>* vMap = nullptr, std::vector<int>* fMap = nullptr);
    void removeDuplicateVertices(double eps);
    CFlipEdgeInfo flipEdge(int e);
    CSplitEdgeInfo splitEdge(int e);
    CCollapseEdgeInfo collapseEdge(int e);
    CDivideFaceInfo divideFace(int f, const Vec3d* p);
    void append(const Mesh& src, bool merge, std::vector<int>& vMap, std::vector<int>& fMap);

    // queries on the whole mesh
    bool raycast(const Ray3d& ray, double maxDist, bool bruteForce, CRaycastHit& hit) const;
    int closestFace(Vec3d p, Vec3d* closest = nullptr, Vec3d* bary = nullptr) const;
    int closestVertex(Vec3d p) const;
    std::vector<int> dijkstra(int from, int to) const;
    std::vector<int> boundaryLoop(int h, bool leftBoundary) const;
    std::vector<std::vector<int>> boundaryLoops(bool leftBoundary) const;

private:
    void takeFrom(Mesh&& o);
    int newFaceSlot();
    int faceNext(int h) const;
    int facePrev(int h) const;
    int newEdge(int a, int b);
    void killEdge(int e);
    void killVertex(int v);
    void attachFace(int f, int a, int b, int c);
    void detachFace(int f);
    void dropFreeEdges(const std::vector<int>& edges);
    std::shared_ptr<const Bvh> getBvh() const;

    mutable std::mutex bvhMutex_;
    mutable std::shared_ptr<const Bvh> bvh_;
    mutable int bvhTime_ = -1;
};

// The mesh behind an opaque handle of the exports.
inline Mesh* M(void* p) { return static_cast<Mesh*>(p); }

// Closest point on triangle (a,b,c) to p, with barycentric weights of a,b,c.
Vec3d closestPointOnTriangle(Vec3d p, Vec3d a, Vec3d b, Vec3d c, Vec3d& bary);

// File formats (io.cpp). Paths are UTF-8; readers return nullptr on failure.
Mesh* readMeshFile(const std::string& path, const std::string& format);   // format "" = by extension
bool writeMeshFile(const Mesh& m, const std::string& path, const std::string& format, bool overwrite);
