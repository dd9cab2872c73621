// Stand-in for the native mesh engine CMesh.dll that the project's P/Invoke declarations name,
// written from its C# callers. Half-edge mesh: construction, topology and edits.
#include "mesh.h"

#include <algorithm>
#include <atomic>
#include <unordered_map>

namespace {
std::atomic<int> g_shapeClock{0};

void eraseValue(std::vector<int>& v, int x) {
    auto it = std::find(v.begin(), v.end(), x);
    if (it != v.end()) v.erase(it);
}
}  // namespace

// ---------------------------------------------------------------- construction
Mesh::Mesh() { touch(); }

Mesh::Mesh(const Mesh& o)
    : pos(o.pos), vAlive(o.vAlive), vOut(o.vOut), heOrg(o.heOrg), heFace(o.heFace), eAlive(o.eAlive),
      fHe(o.fHe), fAlive(o.fAlive), nV(o.nV), nE(o.nE), nF(o.nF) {
    touch();
}

void Mesh::takeFrom(Mesh&& o) {
    pos = std::move(o.pos); vAlive = std::move(o.vAlive); vOut = std::move(o.vOut);
    heOrg = std::move(o.heOrg); heFace = std::move(o.heFace); eAlive = std::move(o.eAlive);
    fHe = std::move(o.fHe); fAlive = std::move(o.fAlive);
    nV = o.nV; nE = o.nE; nF = o.nF;
    touch();
}

void Mesh::touch() { shapeTime = ++g_shapeClock; }

Mesh* Mesh::build(const std::vector<Vec3d>& pts, const std::vector<Idx3>& tris, const std::vector<uint8_t>* alive) {
    Mesh* m = new Mesh();
    m->pos = pts;
    m->vAlive.assign(pts.size(), 1);
    if (alive) for (size_t i = 0; i < pts.size() && i < alive->size(); ++i) m->vAlive[i] = (*alive)[i];
    m->vOut.assign(pts.size(), {});
    m->nV = (int)std::count(m->vAlive.begin(), m->vAlive.end(), 1);
    m->fHe.reserve(tris.size());
    m->fAlive.reserve(tris.size());
    m->heOrg.reserve(tris.size() * 3);
    m->heFace.reserve(tris.size() * 3);
    for (const Idx3& t : tris) {
        bool ok = m->validV(t.a) && m->validV(t.b) && m->validV(t.c) && t.a != t.b && t.b != t.c && t.a != t.c;
        if (!ok) {   // keep the slot so that face i stays triangle i
            m->fHe.push_back({-1, -1, -1});
            m->fAlive.push_back(0);
            continue;
        }
        m->attachFace(m->newFaceSlot(), t.a, t.b, t.c);
    }
    m->touch();
    return m;
}

void Mesh::extractCompact(std::vector<Vec3d>& pts, std::vector<Idx3>& tris, std::vector<int>* vMap, std::vector<int>* fMap) const {
    std::vector<int> vm(rawV(), -1), fm(rawF(), -1);
    pts.clear();
    tris.clear();
    for (int v = 0; v < rawV(); ++v)
        if (vAlive[v]) { vm[v] = (int)pts.size(); pts.push_back(pos[v]); }
    for (int f = 0; f < rawF(); ++f) {
        if (!fAlive[f]) continue;
        Idx3 t = faceVerts(f);
        fm[f] = (int)tris.size();
        tris.push_back({vm[t.a], vm[t.b], vm[t.c]});
    }
    if (vMap) *vMap = std::move(vm);
    if (fMap) *fMap = std::move(fm);
}

// ---------------------------------------------------------------- low-level topology
int Mesh::newFaceSlot() {
    fHe.push_back({-1, -1, -1});
    fAlive.push_back(1);
    ++nF;
    return rawF() - 1;
}

int Mesh::newEdge(int a, int b) {
    int e = rawE();
    heOrg.push_back(a); heOrg.push_back(b);
    heFace.push_back(-1); heFace.push_back(-1);
    eAlive.push_back(1);
    vOut[a].push_back(2 * e);
    vOut[b].push_back(2 * e + 1);
    ++nE;
    return e;
}

void Mesh::killEdge(int e) {
    if (!validE(e)) return;
    eraseValue(vOut[heOrg[2 * e]], 2 * e);
    eraseValue(vOut[heOrg[2 * e + 1]], 2 * e + 1);
    heFace[2 * e] = heFace[2 * e + 1] = -1;
    eAlive[e] = 0;
    --nE;
}

void Mesh::killVertex(int v) {
    if (!validV(v)) return;
    vAlive[v] = 0;
    vOut[v].clear();
    --nV;
}

// Binds face slot f to corners a,b,c, reusing a free half-edge a->b etc. when one exists.
void Mesh::attachFace(int f, int a, int b, int c) {
    int v[3] = {a, b, c};
    for (int k = 0; k < 3; ++k) {
        int h = findHalfEdge(v[k], v[(k + 1) % 3], true);
        if (h < 0) h = 2 * newEdge(v[k], v[(k + 1) % 3]);
        heFace[h] = f;
        fHe[f][k] = h;
    }
}

void Mesh::detachFace(int f) {
    for (int h : fHe[f]) if (h >= 0) heFace[h] = -1;
}

void Mesh::dropFreeEdges(const std::vector<int>& edges) {
    for (int e : edges)
        if (validE(e) && heFace[2 * e] < 0 && heFace[2 * e + 1] < 0) killEdge(e);
}

int Mesh::faceNext(int h) const {
    const auto& t = fHe[heFace[h]];
    for (int k = 0; k < 3; ++k) if (t[k] == h) return t[(k + 1) % 3];
    return -1;
}

int Mesh::facePrev(int h) const {
    const auto& t = fHe[heFace[h]];
    for (int k = 0; k < 3; ++k) if (t[k] == h) return t[(k + 2) % 3];
    return -1;
}

int Mesh::next(int h) const {
    if (!validH(h)) return -1;
    if (heFace[h] >= 0) return faceNext(h);
    // Along a hole: turn around dest(h) from Sym(h) across faces to the next outgoing
    // half-edge that has no face on its left.
    int g = h ^ 1;
    for (size_t guard = 0; guard <= vOut[heOrg[g]].size() + 1; ++guard) {
        if (heFace[g] < 0) return g;
        int p = facePrev(g);
        if (p < 0) return -1;
        g = p ^ 1;
    }
    return -1;
}

int Mesh::prev(int h) const {
    if (!validH(h)) return -1;
    if (heFace[h] >= 0) return facePrev(h);
    // Along a hole: turn around org(h) the other way to the incoming half-edge without face.
    int g = h;
    for (size_t guard = 0; guard <= vOut[heOrg[h]].size() + 1; ++guard) {
        int s = g ^ 1;
        if (heFace[s] < 0) return s;
        g = faceNext(s);
        if (g < 0) return -1;
    }
    return -1;
}

Idx3 Mesh::faceVerts(int f) const {
    if (!validF(f)) return {-1, -1, -1};
    return {heOrg[fHe[f][0]], heOrg[fHe[f][1]], heOrg[fHe[f][2]]};
}

int Mesh::findHalfEdge(int a, int b, bool freeOnly) const {
    if (!validV(a)) return -1;
    for (int h : vOut[a])
        if (heOrg[h ^ 1] == b && (!freeOnly || heFace[h] < 0)) return h;
    return -1;
}

bool Mesh::isBoundaryVertex(int v) const {
    if (!validV(v)) return false;
    for (int h : vOut[v]) if (heFace[h] < 0 || heFace[h ^ 1] < 0) return true;
    return false;
}

bool Mesh::isClosed() const {
    if (nF == 0) return false;
    for (int e = 0; e < rawE(); ++e) if (isBoundaryEdge(e)) return false;
    return true;
}

// ---------------------------------------------------------------- edits
int Mesh::addVertex(Vec3d p) {
    pos.push_back(p);
    vAlive.push_back(1);
    vOut.emplace_back();
    ++nV;
    touch();
    return rawV() - 1;
}

int Mesh::addFace(int a, int b, int c, bool allowNonManifold) {
    if (!validV(a) || !validV(b) || !validV(c) || a == b || b == c || a == c) return -1;
    if (!allowNonManifold) {   // refuse a half-edge that another face already uses
        int v[3] = {a, b, c};
        for (int k = 0; k < 3; ++k)
            if (findHalfEdge(v[k], v[(k + 1) % 3]) >= 0 && findHalfEdge(v[k], v[(k + 1) % 3], true) < 0) return -1;
    }
    int f = newFaceSlot();
    attachFace(f, a, b, c);
    touch();
    return f;
}

bool Mesh::deleteFace(int f, bool keepVerts) {
    if (!validF(f)) return false;
    Idx3 v = faceVerts(f);
    std::vector<int> edges = {fHe[f][0] >> 1, fHe[f][1] >> 1, fHe[f][2] >> 1};
    detachFace(f);
    fAlive[f] = 0;
    --nF;
    dropFreeEdges(edges);
    if (!keepVerts)
        for (int x : {v.a, v.b, v.c})
            if (validV(x) && vOut[x].empty()) killVertex(x);
    touch();
    return true;
}

bool Mesh::deleteVertex(int v) {
    if (!validV(v)) return false;
    std::vector<int> faces;
    for (int h : vOut[v]) if (heFace[h] >= 0) faces.push_back(heFace[h]);
    for (int f : faces) deleteFace(f, true);
    std::vector<int> edges;
    for (int h : vOut[v]) edges.push_back(h >> 1);
    for (int e : edges) killEdge(e);
    killVertex(v);
    touch();
    return true;
}

int Mesh::deleteEdge(int e, bool keepVerts) {
    if (!validE(e)) return 0;
    int removed = 0;
    int f1 = heFace[2 * e], f2 = heFace[2 * e + 1];
    if (f1 >= 0 && deleteFace(f1, keepVerts)) ++removed;
    if (f2 >= 0 && deleteFace(f2, keepVerts)) ++removed;
    if (validE(e)) killEdge(e);
    touch();
    return removed;
}

void Mesh::reverseFaces() {
    for (int e = 0; e < rawE(); ++e)
        if (eAlive[e]) std::swap(heFace[2 * e], heFace[2 * e + 1]);
    for (int f = 0; f < rawF(); ++f) {
        if (!fAlive[f]) continue;
        auto t = fHe[f];
        fHe[f] = {t[2] ^ 1, t[1] ^ 1, t[0] ^ 1};
    }
    touch();
}

void Mesh::transform(const Mat4d& M) {
    const double* m = M.m;
    for (Vec3d& p : pos) {
        Vec3d q{m[0] * p.x + m[1] * p.y + m[2] * p.z + m[3],
                m[4] * p.x + m[5] * p.y + m[6] * p.z + m[7],
                m[8] * p.x + m[9] * p.y + m[10] * p.z + m[11]};
        double w = m[12] * p.x + m[13] * p.y + m[14] * p.z + m[15];
        if (w != 0 && w != 1) q = q * (1.0 / w);
        p = q;
    }
    touch();
}

void Mesh::compact(std::vector<int>* vMap, std::vector<int>* fMap) {
    std::vector<Vec3d> pts;
    std::vector<Idx3> tris;
    extractCompact(pts, tris, vMap, fMap);
    std::unique_ptr<Mesh> m(build(pts, tris));
    takeFrom(std::move(*m));
}

void Mesh::removeDuplicateVertices(double eps) {
    std::vector<int> rep(rawV(), -1);
    bool merged = false;
    if (eps <= 0) {
        std::unordered_map<Key3, int, Key3Hash> seen;
        for (int v = 0; v < rawV(); ++v) {
            if (!vAlive[v]) continue;
            auto it = seen.emplace(exactKey(pos[v]), v).first;
            rep[v] = it->second;
            merged |= rep[v] != v;
        }
    } else {   // grid of cell size eps; a vertex joins the first earlier one within eps
        std::unordered_map<Key3, std::vector<int>, Key3Hash> grid;
        for (int v = 0; v < rawV(); ++v) {
            if (!vAlive[v]) continue;
            Vec3d p = pos[v];
            auto cell = [eps](double x) { return (int64_t)std::max(-4e18, std::min(4e18, std::floor(x / eps))); };
            Key3 k{cell(p.x), cell(p.y), cell(p.z)};
            int found = -1;
            for (int dx = -1; dx <= 1 && found < 0; ++dx)
                for (int dy = -1; dy <= 1 && found < 0; ++dy)
                    for (int dz = -1; dz <= 1 && found < 0; ++dz) {
                        auto it = grid.find({k.x + dx, k.y + dy, k.z + dz});
                        if (it == grid.end()) continue;
                        for (int r : it->second)
                            if (length(pos[r] - p) <= eps) { found = r; break; }
                    }
            if (found >= 0) { rep[v] = found; merged = true; }
            else { rep[v] = v; grid[k].push_back(v); }
        }
    }
    if (!merged) return;
    // Same vertex and face slots; merged vertices and collapsed faces become deleted slots.
    std::vector<uint8_t> alive(rawV(), 0);
    for (int v = 0; v < rawV(); ++v) alive[v] = vAlive[v] && rep[v] == v;
    std::vector<Idx3> tris(rawF(), Idx3{-1, -1, -1});
    for (int f = 0; f < rawF(); ++f) {
        if (!fAlive[f]) continue;
        Idx3 t = faceVerts(f);
        tris[f] = {rep[t.a], rep[t.b], rep[t.c]};
    }
    std::unique_ptr<Mesh> m(build(pos, tris, &alive));
    takeFrom(std::move(*m));
}

CFlipEdgeInfo Mesh::flipEdge(int e) {
    CFlipEdgeInfo r{false, e, -1, -1, -1, -1, -1, -1};
    if (!validE(e)) return r;
    int h = 2 * e, s = 2 * e + 1;
    int t1 = heFace[h], t2 = heFace[s];
    if (t1 < 0 || t2 < 0) return r;
    int h1 = faceNext(h), h2 = faceNext(h1), s1 = faceNext(s), s2 = faceNext(s1);
    int a = heOrg[h], b = heOrg[s], c = heOrg[h2], d = heOrg[s2];
    r.v1 = a; r.v2 = b; r.ov1 = c; r.ov2 = d; r.t1 = t1; r.t2 = t2;
    if (c == d || findHalfEdge(c, d) >= 0) return r;
    // edge e becomes c-d; t1 = (c,d,b), t2 = (d,c,a)
    eraseValue(vOut[a], h);
    eraseValue(vOut[b], s);
    heOrg[h] = c; heOrg[s] = d;
    vOut[c].push_back(h);
    vOut[d].push_back(s);
    fHe[t1] = {h, s2, h1};
    fHe[t2] = {s, h2, s1};
    heFace[s2] = t1;
    heFace[h2] = t2;
    touch();
    r.success = true;
    return r;
}

CSplitEdgeInfo Mesh::splitEdge(int e) {
    CSplitEdgeInfo r{false, -1, -1, -1, -1, -1, -1, -1, -1, -1};
    if (!validE(e)) return r;
    int h = heFace[2 * e] >= 0 ? 2 * e : 2 * e + 1, s = h ^ 1;
    int a = heOrg[h], b = heOrg[s], t1 = heFace[h], t2 = heFace[s];
    int c = t1 >= 0 ? heOrg[facePrev(h)] : -1, d = t2 >= 0 ? heOrg[facePrev(s)] : -1;
    int m = addVertex((pos[a] + pos[b]) * 0.5);
    if (t1 >= 0) detachFace(t1);
    if (t2 >= 0) detachFace(t2);
    eraseValue(vOut[b], s);   // edge e now runs a-m
    heOrg[s] = m;
    vOut[m].push_back(s);
    int n1 = -1, n2 = -1;
    if (t1 >= 0) { attachFace(t1, a, m, c); n1 = newFaceSlot(); attachFace(n1, m, b, c); }
    if (t2 >= 0) { attachFace(t2, m, a, d); n2 = newFaceSlot(); attachFace(n2, b, m, d); }
    touch();
    auto edgeOf = [&](int x, int y) { int g = findHalfEdge(x, y); return g < 0 ? -1 : g >> 1; };
    r = {true, t1, t2, n1, n2, e, edgeOf(m, b), c >= 0 ? edgeOf(m, c) : -1, d >= 0 ? edgeOf(m, d) : -1, m};
    return r;
}

CCollapseEdgeInfo Mesh::collapseEdge(int e) {
    CCollapseEdgeInfo r{false, e, -1, -1, -1, -1, -1, -1, -1, -1};
    if (!validE(e)) return r;
    int h = 2 * e, s = 2 * e + 1;
    int a = heOrg[h], b = heOrg[s], t1 = heFace[h], t2 = heFace[s];   // keep a, remove b
    int h1 = -1, h2 = -1, s1 = -1, s2 = -1, c = -1, d = -1;
    if (t1 >= 0) { h1 = faceNext(h); h2 = faceNext(h1); c = heOrg[h2]; }
    if (t2 >= 0) { s1 = faceNext(s); s2 = faceNext(s1); d = heOrg[s2]; }
    r.keepV = a; r.removeV = b; r.removeT1 = t1; r.removeT2 = t2;
    if (t1 >= 0) { r.removeE1 = h1 >> 1; r.keepE1 = h2 >> 1; }
    if (t2 >= 0) { r.removeE2 = s2 >> 1; r.keepE2 = s1 >> 1; }
    // link condition: a and b may share only the neighbours c and d
    for (int g : vOut[b]) {
        int n = heOrg[g ^ 1];
        if (n != a && n != c && n != d && findHalfEdge(a, n) >= 0) return r;
    }
    if (c >= 0 && c == d) return r;
    if (!isBoundaryEdge(e) && isBoundaryVertex(a) && isBoundaryVertex(b)) return r;
    if (t1 >= 0 && t2 >= 0 && heFace[h1 ^ 1] >= 0 && heFace[h1 ^ 1] == heFace[s2 ^ 1]) return r;   // tetrahedron-like
    for (int t : {t1, t2}) if (t >= 0) { detachFace(t); fAlive[t] = 0; --nF; }
    if (t1 >= 0) {   // the face beyond b-c now uses c->a
        int o = h1 ^ 1, fo = heFace[o];
        if (fo >= 0) { for (int& x : fHe[fo]) if (x == o) x = h2; heFace[h2] = fo; heFace[o] = -1; }
        killEdge(h1 >> 1);
    }
    if (t2 >= 0) {   // the face beyond b-d now uses a->d
        int o = s2 ^ 1, fo = heFace[o];
        if (fo >= 0) { for (int& x : fHe[fo]) if (x == o) x = s1; heFace[s1] = fo; heFace[o] = -1; }
        killEdge(s2 >> 1);
    }
    killEdge(e);
    for (int g : std::vector<int>(vOut[b])) { heOrg[g] = a; vOut[a].push_back(g); }
    vOut[b].clear();
    killVertex(b);
    std::vector<int> keep;
    if (h2 >= 0) keep.push_back(h2 >> 1);
    if (s1 >= 0) keep.push_back(s1 >> 1);
    dropFreeEdges(keep);
    touch();
    r.success = true;
    return r;
}

CDivideFaceInfo Mesh::divideFace(int f, const Vec3d* p) {
    CDivideFaceInfo r{false, -1, f, -1, -1, -1, -1, -1};
    if (!validF(f)) return r;
    Idx3 v = faceVerts(f);
    Vec3d q = p ? *p : (pos[v.a] + pos[v.b] + pos[v.c]) * (1.0 / 3.0);
    int m = addVertex(q);
    detachFace(f);
    attachFace(f, v.a, v.b, m);
    int n1 = newFaceSlot();
    attachFace(n1, v.b, v.c, m);
    int n2 = newFaceSlot();
    attachFace(n2, v.c, v.a, m);
    touch();
    r = {true, m, f, n1, n2, findHalfEdge(m, v.a) >> 1, findHalfEdge(m, v.b) >> 1, findHalfEdge(m, v.c) >> 1};
    return r;
}

void Mesh::append(const Mesh& src, bool merge, std::vector<int>& vMap, std::vector<int>& fMap) {
    vMap.assign(src.rawV(), -1);
    fMap.assign(src.rawF(), -1);
    std::unordered_map<Key3, int, Key3Hash> here;
    if (merge)
        for (int v = 0; v < rawV(); ++v) if (vAlive[v]) here.emplace(exactKey(pos[v]), v);
    for (int v = 0; v < src.rawV(); ++v) {
        if (!src.vAlive[v]) continue;
        auto it = merge ? here.find(exactKey(src.pos[v])) : here.end();
        vMap[v] = it != here.end() ? it->second : addVertex(src.pos[v]);
    }
    for (int f = 0; f < src.rawF(); ++f) {
        if (!src.fAlive[f]) continue;
        Idx3 t = src.faceVerts(f);
        fMap[f] = addFace(vMap[t.a], vMap[t.b], vMap[t.c], true);
    }
    touch();
}
