// Stand-in for the native mesh engine CMesh.dll that the project's P/Invoke declarations name
// (src/Talmero/CMesh/CMethod.cs, CMeshQueryMethod.cs, CMeshEditMethod.cs, CMeshAppInterface.cs),
// written from those C# callers. This header mirrors the C# structs field for field (sequential
// layout, default packing) and holds the small helpers shared by the exports.
#pragma once
#include <cmath>
#include <cstdint>
#include <cstdlib>
#include <cstring>
#include <utility>
#include <vector>

#if defined(_WIN32)
#define CM_API extern "C" __declspec(dllexport)
#else
#define CM_API extern "C" __attribute__((visibility("default")))
#endif

// ---- math types (Talmero.Core) ----
struct Vec3d { double x, y, z; };
struct Vec3f { float x, y, z; };
struct Vec3i { int x, y, z; };
struct Vec2i { int x, y; };
struct Box3d { Vec3d min, max; };
struct Ray3d { Vec3d origin, direction; };
struct Plane3d { Vec3d normal; double constant; };   // points p with dot(normal, p) == constant
struct Mat4d { double m[16]; };                       // m11..m44 row by row; column vectors, translation m14,m24,m34
struct Idx3 { int a, b, c; };                         // Index3<VertId/EdgeId/HEdgeId/FaceId>
struct Idx2 { int a, b; };                            // Index2<FaceId>

inline Vec3d operator+(Vec3d a, Vec3d b) { return {a.x + b.x, a.y + b.y, a.z + b.z}; }
inline Vec3d operator-(Vec3d a, Vec3d b) { return {a.x - b.x, a.y - b.y, a.z - b.z}; }
inline Vec3d operator*(Vec3d a, double s) { return {a.x * s, a.y * s, a.z * s}; }
inline double dot(Vec3d a, Vec3d b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
inline Vec3d cross(Vec3d a, Vec3d b) { return {a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x}; }
inline double length(Vec3d a) { return std::sqrt(dot(a, a)); }
inline Vec3d normalized(Vec3d a) { double l = length(a); return l > 0 ? a * (1.0 / l) : Vec3d{0, 0, 0}; }
inline double& comp(Vec3d& v, int i) { return i == 0 ? v.x : (i == 1 ? v.y : v.z); }

// ---- arrays ----
// TalmeroNativeArray<T>: output buffer owned by this library, freed by Talmero_ArrayDestroy.
template <class T> struct NativeArray { T* handle; int length; int sizeOf; };
// TalmeroNativeArrayWrapper<T>: non-owning view of caller memory.
template <class T> struct ArrayView { T* handle; int length; int sizeOf; };
// TalmeroVectorArray<T>: a std::vector handed out, freed through _deleteFunc(_vecPtr).
template <class T> struct VectorArray { void* data; int size; int typeSize; void* vecPtr; void (*deleteFunc)(void*); };
// TalmeroVectorArray2D<T>: outer block from the array allocator, each inner freed on its own.
template <class T> struct VectorArray2D { VectorArray<T>* data; int size; };

template <class T> inline int viewCount(const ArrayView<T>& v) { return (v.handle && v.length > 0) ? v.length : 0; }

void* cmAlloc(size_t count, size_t size);   // same allocator as Talmero_ArrayAllocate
void cmFree(void* p);

template <class T> NativeArray<T> makeNativeArray(const std::vector<T>& v) {
    NativeArray<T> a{nullptr, 0, (int)sizeof(T)};
    if (v.empty()) return a;   // a valid empty array: null handle, zero length
    a.handle = (T*)cmAlloc(v.size(), sizeof(T));
    if (!a.handle) return a;
    std::memcpy((void*)a.handle, v.data(), v.size() * sizeof(T));
    a.length = (int)v.size();
    return a;
}
template <class T> void deleteVector(void* p) { delete (std::vector<T>*)p; }
template <class T> VectorArray<T> makeVectorArray(std::vector<T> v) {
    auto* p = new std::vector<T>(std::move(v));
    if (p->capacity() == 0) p->reserve(1);   // non-null data even when empty, so C# ToArray gives []
    return {p->data(), (int)p->size(), (int)sizeof(T), p, &deleteVector<T>};
}
template <class T> VectorArray2D<T> makeVectorArray2D(std::vector<std::vector<T>> vv) {
    VectorArray2D<T> r{nullptr, 0};
    if (vv.empty()) return r;
    r.data = (VectorArray<T>*)cmAlloc(vv.size(), sizeof(VectorArray<T>));
    if (!r.data) return r;
    for (size_t i = 0; i < vv.size(); ++i) r.data[i] = makeVectorArray(std::move(vv[i]));
    r.size = (int)vv.size();
    return r;
}

// ---- structs of Talmero.CMesh ----
struct CString { const char* str; int length; int encoding; };
typedef void (*ProgressCallback)(float);
typedef void (*LogCallback)(int level, CString str);

struct CMeshWithResult { void* mesh; int result; };
struct CMeshInfo { int rawVertexCount, rawEdgeCount, rawFaceCount, validVertexCount, validEdgeCount, validFaceCount, isClosed, isCompact; };
struct MeshSimpleInfo { int rawVertexCount, rawFaceCount, validVertexCount, validFaceCount; };
struct CCollapseEdgeInfo { bool success; int collapseE, keepV, removeV, removeT1, removeT2, removeE1, removeE2, keepE1, keepE2; };
struct CDivideFaceInfo { bool success; int newV, oldT, newT1, newT2, newE1, newE2, newE3; };
struct CFlipEdgeInfo { bool success; int eid, v1, v2, ov1, ov2, t1, t2; };
struct CSplitEdgeInfo { bool success; int oldT1, oldT2, newT1, newT2, eas, ebs, ecs, eds, newV; };
struct CMeshAppendResult { NativeArray<int> vertMap; NativeArray<int> faceMap; };
struct CMeshExtractionDataType { NativeArray<Vec3d> vertices; NativeArray<Vec3i> faces; };
template <class V, class F> struct CMeshGenerationData { ArrayView<V> vertices; ArrayView<F> faces; };
struct CShellSetting { float innerGap, thickness, innerCellSize, outerCellSize; int cellSizeAuto, smoothCount; float smoothRate, chamferSize; int shellMode; };
struct CUnionBlockoutSetting { Vec3d searchDir; int smoothIteration; double smoothFactor; int smoothExpandRing; int maxRetry; double retryOffset; };
struct CWaterTightDentalModelResult { void* resultMesh; NativeArray<int> dividedFaceFlags; };
struct CRaycastHit { double hitDistance; Vec3d hitPoint; int hitFaceIndex; Vec3d hitBarycentric; Vec3d hitNormal; int hitBackFace; };
struct CMeshRenderingData { ArrayView<Vec3f> vertices, normals; ArrayView<Vec3i> faces; ArrayView<int> fMapMtoR, fMapRtoM; };
struct MeshFacePoint { int id; Vec3d position; };
struct MLMeshFacePoint { int id; double a, b; };
struct MeshHEdgePoint { int id; double t; };
struct MeshTrianglePoint { int id; Vec3d position; Vec3d bary; };
struct CFindDentalModelTrimlineOptions {
    ArrayView<int> vertFlags, faceFlags;
    double buccalOffset, lingualOffset, buccalWaveOffset, lingualWaveOffset, pathWidth, lastTeethRatio;
    int smoothIter;
    double smoothFactor;
};

static_assert(sizeof(ArrayView<int>) == 16 && sizeof(VectorArray<int>) == 32, "array layout");
static_assert(sizeof(CRaycastHit) == 96 && sizeof(MeshTrianglePoint) == 56 && sizeof(MeshFacePoint) == 32, "struct layout");
static_assert(sizeof(CFlipEdgeInfo) == 32 && sizeof(CSplitEdgeInfo) == 40 && sizeof(CCollapseEdgeInfo) == 40 && sizeof(CDivideFaceInfo) == 32, "edit info layout");
static_assert(sizeof(CUnionBlockoutSetting) == 56 && sizeof(CFindDentalModelTrimlineOptions) == 96, "setting layout");

// ---- logging (levels as the C# logger reads them: 0 error, 1 warning, 2 info) ----
void cmLog(int level, const char* fmt, ...);
