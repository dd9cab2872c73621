// Stand-in for the native mesh engine CMesh.dll that the project's P/Invoke declarations name,
// written from its C# callers. Geometry and spatial queries on the half-edge mesh: normals,
// bounds, raycast and closest face/point/vertex (through a small AABB tree over the faces, rebuilt
// lazily after each shape change), Dijkstra path and boundary loops.
#include "mesh.h"

#include <algorithm>
#include <limits>
#include <queue>

namespace {
const double kInf = std::numeric_limits<double>::infinity();
}  // namespace

// ---------------------------------------------------------------- AABB tree over faces
struct Bvh {
    struct Node { Box3d box; int first, count, left, right; };
    std::vector<Node> nodes;
    std::vector<int> faces;
};

static Box3d triBox(const Mesh& m, int f) {
    Box3d b{m.facePoint(f, 0), m.facePoint(f, 0)};
    for (int k = 1; k < 3; ++k) {
        Vec3d p = m.facePoint(f, k);
        b.min = {std::min(b.min.x, p.x), std::min(b.min.y, p.y), std::min(b.min.z, p.z)};
        b.max = {std::max(b.max.x, p.x), std::max(b.max.y, p.y), std::max(b.max.z, p.z)};
    }
    return b;
}
static Box3d merge(Box3d a, Box3d b) {
    return {{std::min(a.min.x, b.min.x), std::min(a.min.y, b.min.y), std::min(a.min.z, b.min.z)},
            {std::max(a.max.x, b.max.x), std::max(a.max.y, b.max.y), std::max(a.max.z, b.max.z)}};
}

static int buildNode(Bvh& t, const std::vector<Box3d>& boxes, const std::vector<Vec3d>& cents, int lo, int hi) {
    int id = (int)t.nodes.size();
    t.nodes.push_back({boxes[t.faces[lo]], lo, hi - lo, -1, -1});
    Box3d cb{cents[t.faces[lo]], cents[t.faces[lo]]};
    for (int i = lo; i < hi; ++i) {
        t.nodes[id].box = merge(t.nodes[id].box, boxes[t.faces[i]]);
        cb = merge(cb, Box3d{cents[t.faces[i]], cents[t.faces[i]]});
    }
    if (hi - lo <= 4) return id;
    Vec3d ext = cb.max - cb.min;
    int axis = (ext.x >= ext.y && ext.x >= ext.z) ? 0 : (ext.y >= ext.z ? 1 : 2);
    int mid = (lo + hi) / 2;
    std::nth_element(t.faces.begin() + lo, t.faces.begin() + mid, t.faces.begin() + hi, [&](int a, int b) {
        Vec3d ca = cents[a], cb2 = cents[b];
        return comp(ca, axis) < comp(cb2, axis);
    });
    int l = buildNode(t, boxes, cents, lo, mid);
    int r = buildNode(t, boxes, cents, mid, hi);
    t.nodes[id].left = l;
    t.nodes[id].right = r;
    t.nodes[id].count = 0;
    return id;
}

std::shared_ptr<const Bvh> Mesh::getBvh() const {
    std::lock_guard<std::mutex> lock(bvhMutex_);
    if (bvh_ && bvhTime_ == shapeTime) return bvh_;
    auto t = std::make_shared<Bvh>();
    std::vector<Box3d> boxes(rawF());
    std::vector<Vec3d> cents(rawF());
    for (int f = 0; f < rawF(); ++f) {
        if (!fAlive[f]) continue;
        boxes[f] = triBox(*this, f);
        cents[f] = (boxes[f].min + boxes[f].max) * 0.5;
        t->faces.push_back(f);
    }
    if (!t->faces.empty()) buildNode(*t, boxes, cents, 0, (int)t->faces.size());
    bvh_ = t;
    bvhTime_ = shapeTime;
    return bvh_;
}

// ---------------------------------------------------------------- geometry
Vec3d Mesh::faceNormal(int f) const {
    if (!validF(f)) return {0, 0, 0};
    Vec3d a = facePoint(f, 0), b = facePoint(f, 1), c = facePoint(f, 2);
    return normalized(cross(b - a, c - a));
}

// Angle at corner p of the triangle (p, a, b): the weight of a face normal at a vertex.
static double cornerAngle(Vec3d p, Vec3d a, Vec3d b) {
    Vec3d e1 = normalized(a - p), e2 = normalized(b - p);
    return std::acos(std::max(-1.0, std::min(1.0, dot(e1, e2))));
}

Vec3d Mesh::vertexNormal(int v) const {   // angle-weighted mean of the face normals around v
    if (!validV(v)) return {0, 0, 0};
    Vec3d n{0, 0, 0};
    for (int h : vOut[v]) {
        int f = heFace[h];
        if (f < 0) continue;
        n = n + faceNormal(f) * cornerAngle(pos[v], pos[heOrg[h ^ 1]], pos[heOrg[facePrev(h)]]);
    }
    return normalized(n);
}

std::vector<Vec3d> Mesh::vertexNormals() const {
    std::vector<Vec3d> n(rawV(), Vec3d{0, 0, 0});
    for (int f = 0; f < rawF(); ++f) {
        if (!fAlive[f]) continue;
        Vec3d fn = faceNormal(f);
        for (int k = 0; k < 3; ++k) {
            int v = heOrg[fHe[f][k]];
            n[v] = n[v] + fn * cornerAngle(facePoint(f, k), facePoint(f, (k + 1) % 3), facePoint(f, (k + 2) % 3));
        }
    }
    for (Vec3d& x : n) x = normalized(x);
    return n;
}

Vec3d Mesh::pseudoNormal(int f, Vec3d p) const {   // vertex, edge or face normal by where p lies
    if (!validF(f)) return {0, 0, 0};
    Vec3d bary;
    closestPointOnTriangle(p, facePoint(f, 0), facePoint(f, 1), facePoint(f, 2), bary);
    const double eps = 1e-6;
    double w[3] = {bary.x, bary.y, bary.z};
    for (int k = 0; k < 3; ++k)
        if (w[k] > 1.0 - eps) return vertexNormal(heOrg[fHe[f][k]]);
    for (int k = 0; k < 3; ++k) {
        if (w[k] < eps) {   // on the edge opposite corner k: half-edge (k+1) -> (k+2)
            int h = fHe[f][(k + 1) % 3];
            int g = heFace[h ^ 1];
            return g >= 0 ? normalized(faceNormal(f) + faceNormal(g)) : faceNormal(f);
        }
    }
    return faceNormal(f);
}

Box3d Mesh::bounds() const {
    Box3d b{{kInf, kInf, kInf}, {-kInf, -kInf, -kInf}};
    bool any = false;
    for (int v = 0; v < rawV(); ++v) {
        if (!vAlive[v]) continue;
        any = true;
        b = merge(b, Box3d{pos[v], pos[v]});
    }
    return any ? b : Box3d{{0, 0, 0}, {0, 0, 0}};
}

Vec3d closestPointOnTriangle(Vec3d p, Vec3d a, Vec3d b, Vec3d c, Vec3d& bary) {
    Vec3d ab = b - a, ac = c - a, ap = p - a;
    double d1 = dot(ab, ap), d2 = dot(ac, ap);
    if (d1 <= 0 && d2 <= 0) { bary = {1, 0, 0}; return a; }
    Vec3d bp = p - b;
    double d3 = dot(ab, bp), d4 = dot(ac, bp);
    if (d3 >= 0 && d4 <= d3) { bary = {0, 1, 0}; return b; }
    double vc = d1 * d4 - d3 * d2;
    if (vc <= 0 && d1 >= 0 && d3 <= 0) {
        double v = d1 / (d1 - d3);
        bary = {1 - v, v, 0};
        return a + ab * v;
    }
    Vec3d cp = p - c;
    double d5 = dot(ab, cp), d6 = dot(ac, cp);
    if (d6 >= 0 && d5 <= d6) { bary = {0, 0, 1}; return c; }
    double vb = d5 * d2 - d1 * d6;
    if (vb <= 0 && d2 >= 0 && d6 <= 0) {
        double w = d2 / (d2 - d6);
        bary = {1 - w, 0, w};
        return a + ac * w;
    }
    double va = d3 * d6 - d5 * d4;
    if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0) {
        double w = (d4 - d3) / ((d4 - d3) + (d5 - d6));
        bary = {0, 1 - w, w};
        return b + (c - b) * w;
    }
    double sum = va + vb + vc;
    if (sum == 0) { bary = {1, 0, 0}; return a; }   // degenerate triangle
    double v = vb / sum, w = vc / sum;
    bary = {1 - v - w, v, w};
    return a + ab * v + ac * w;
}

// ---------------------------------------------------------------- queries
static bool rayTriangle(Vec3d o, Vec3d d, Vec3d a, Vec3d b, Vec3d c, double& t, double& u, double& v) {
    Vec3d e1 = b - a, e2 = c - a, p = cross(d, e2);
    double det = dot(e1, p);
    if (std::fabs(det) < 1e-300) return false;
    double inv = 1.0 / det;
    Vec3d s = o - a;
    u = dot(s, p) * inv;
    if (u < 0 || u > 1) return false;
    Vec3d q = cross(s, e1);
    v = dot(d, q) * inv;
    if (v < 0 || u + v > 1) return false;
    t = dot(e2, q) * inv;
    return t >= 0;
}

static double rayBox(const Box3d& b, Vec3d o, Vec3d inv, double tmax) {   // entry distance or +inf
    double t0 = 0, t1 = tmax;
    for (int i = 0; i < 3; ++i) {
        Vec3d bmin = b.min, bmax = b.max;
        double oi = comp(o, i), ii = comp(inv, i);
        double ta = (comp(bmin, i) - oi) * ii, tb = (comp(bmax, i) - oi) * ii;
        if (std::isnan(ta) || std::isnan(tb)) { if (oi < comp(bmin, i) || oi > comp(bmax, i)) return kInf; continue; }
        if (ta > tb) std::swap(ta, tb);
        t0 = std::max(t0, ta);
        t1 = std::min(t1, tb);
        if (t0 > t1) return kInf;
    }
    return t0;
}

bool Mesh::raycast(const Ray3d& ray, double maxDist, bool bruteForce, CRaycastHit& hit) const {
    Vec3d d = normalized(ray.direction), o = ray.origin;
    if (length(d) == 0 || !(maxDist >= 0)) return false;
    double best = maxDist;
    int bestF = -1;
    double bu = 0, bv = 0;
    auto test = [&](int f) {
        double t, u, v;
        if (rayTriangle(o, d, facePoint(f, 0), facePoint(f, 1), facePoint(f, 2), t, u, v) && t <= best) {
            best = t; bestF = f; bu = u; bv = v;
        }
    };
    if (bruteForce) {
        for (int f = 0; f < rawF(); ++f) if (fAlive[f]) test(f);
    } else {
        auto tree = getBvh();
        if (!tree->nodes.empty()) {
            Vec3d inv{1.0 / d.x, 1.0 / d.y, 1.0 / d.z};
            std::vector<int> stack{0};
            while (!stack.empty()) {
                const Bvh::Node& n = tree->nodes[stack.back()];
                stack.pop_back();
                if (rayBox(n.box, o, inv, best) == kInf) continue;
                if (n.left < 0) { for (int i = 0; i < n.count; ++i) test(tree->faces[n.first + i]); }
                else { stack.push_back(n.left); stack.push_back(n.right); }
            }
        }
    }
    if (bestF < 0) return false;
    Vec3d n = faceNormal(bestF);
    hit.hitDistance = best;
    hit.hitPoint = o + d * best;
    hit.hitFaceIndex = bestF;
    hit.hitBarycentric = {1 - bu - bv, bu, bv};
    hit.hitNormal = n;
    hit.hitBackFace = dot(d, n) > 0 ? 1 : 0;
    return true;
}

static double boxDist2(const Box3d& b, Vec3d p) {
    double s = 0;
    for (int i = 0; i < 3; ++i) {
        Vec3d bmin = b.min, bmax = b.max;
        double v = comp(p, i), lo = comp(bmin, i), hi = comp(bmax, i);
        double d = v < lo ? lo - v : (v > hi ? v - hi : 0);
        s += d * d;
    }
    return s;
}

int Mesh::closestFace(Vec3d p, Vec3d* closest, Vec3d* bary) const {
    auto tree = getBvh();
    double best = kInf;
    int bestF = -1;
    Vec3d bestP = p, bestB{0, 0, 0};
    if (!tree->nodes.empty()) {
        std::vector<int> stack{0};
        while (!stack.empty()) {
            const Bvh::Node& n = tree->nodes[stack.back()];
            stack.pop_back();
            if (boxDist2(n.box, p) > best) continue;
            if (n.left < 0) {
                for (int i = 0; i < n.count; ++i) {
                    int f = tree->faces[n.first + i];
                    Vec3d b;
                    Vec3d q = closestPointOnTriangle(p, facePoint(f, 0), facePoint(f, 1), facePoint(f, 2), b);
                    double d2 = dot(q - p, q - p);
                    if (d2 < best) { best = d2; bestF = f; bestP = q; bestB = b; }
                }
            } else {   // visit the nearer child first
                int a = n.left, b = n.right;
                if (boxDist2(tree->nodes[a].box, p) < boxDist2(tree->nodes[b].box, p)) std::swap(a, b);
                stack.push_back(a);
                stack.push_back(b);
            }
        }
    }
    if (closest) *closest = bestP;
    if (bary) *bary = bestB;
    return bestF;
}

int Mesh::closestVertex(Vec3d p) const {
    int best = -1;
    double bd = kInf;
    for (int v = 0; v < rawV(); ++v) {
        if (!vAlive[v]) continue;
        double d = dot(pos[v] - p, pos[v] - p);
        if (d < bd) { bd = d; best = v; }
    }
    return best;
}

std::vector<int> Mesh::dijkstra(int from, int to) const {
    if (!validV(from) || !validV(to) || from == to) return {};
    std::vector<double> dist(rawV(), kInf);
    std::vector<int> via(rawV(), -1);
    using Item = std::pair<double, int>;
    std::priority_queue<Item, std::vector<Item>, std::greater<Item>> q;
    dist[from] = 0;
    q.push({0, from});
    while (!q.empty()) {
        auto [d, u] = q.top();
        q.pop();
        if (d > dist[u]) continue;
        if (u == to) break;
        for (int h : vOut[u]) {
            int w = heOrg[h ^ 1];
            double nd = d + length(pos[w] - pos[u]);
            if (nd < dist[w]) { dist[w] = nd; via[w] = h; q.push({nd, w}); }
        }
    }
    if (via[to] < 0) return {};
    std::vector<int> path;
    for (int v = to; v != from; v = heOrg[via[v]]) path.push_back(via[v]);
    std::reverse(path.begin(), path.end());
    return path;
}

std::vector<int> Mesh::boundaryLoop(int h, bool leftBoundary) const {
    if (!validH(h) || !isBoundaryEdge(h >> 1)) return {};
    int hole = heFace[h] < 0 ? h : h ^ 1;   // the side without a face
    std::vector<int> loop;
    for (int g = hole; g >= 0 && loop.size() <= (size_t)2 * rawE();) {
        loop.push_back(g);
        g = next(g);
        if (g == hole || g < 0 || heFace[g] >= 0) break;
        if (std::find(loop.begin(), loop.end(), g) != loop.end()) break;   // broken (non-manifold) loop
    }
    if (leftBoundary) return loop;
    // the face-side half-edges of the same boundary, chained along the faces
    std::vector<int> out{loop[0] ^ 1};
    for (size_t i = loop.size() - 1; i >= 1; --i) out.push_back(loop[i] ^ 1);
    return out;
}

std::vector<std::vector<int>> Mesh::boundaryLoops(bool leftBoundary) const {
    std::vector<std::vector<int>> loops;
    std::vector<uint8_t> seen(heOrg.size(), 0);
    for (int e = 0; e < rawE(); ++e) {
        if (!eAlive[e]) continue;
        for (int h : {2 * e, 2 * e + 1}) {
            if (heFace[h] >= 0 || seen[h]) continue;
            std::vector<int> loop = boundaryLoop(h, true);
            for (int g : loop) seen[g] = 1;
            if (!leftBoundary) loop = boundaryLoop(h, false);
            loops.push_back(std::move(loop));
        }
    }
    return loops;
}
