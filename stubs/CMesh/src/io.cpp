// Stand-in for the native mesh engine CMesh.dll that the project's P/Invoke declarations name,
// written from its C# callers. Mesh file formats:
//   STL  read binary and ASCII (identical corner positions merged so the mesh is connected), write binary.
//   OBJ  read v/f lines (f i, i/j, i/j/k, i//k, negative indices; polygons fanned), write v/f.
//   PLY  read ASCII and binary (little- and big-endian), write ASCII.
//   VTM  chosen form: the plainest VTK multiblock that reads back what it wrote. NAME.vtm is a
//        vtkMultiBlockDataSet XML file with one <DataSet index="0" file="NAME_0.vtp"/>, and
//        NAME_0.vtp beside it is a VTK XML PolyData file with ASCII DataArrays (Points Float64 x3,
//        Polys connectivity/offsets Int64). Reading follows every DataSet file= of a .vtm (or reads
//        a PolyData file directly) and accepts only format="ascii" arrays.
#include "mesh.h"

#include <algorithm>
#include <cstdio>
#include <memory>
#include <unordered_map>

namespace {

bool readFile(const std::string& path, std::string& out) {
    FILE* f = std::fopen(path.c_str(), "rb");
    if (!f) return false;
    out.clear();
    char buf[1 << 16];
    size_t n;
    while ((n = std::fread(buf, 1, sizeof buf, f)) > 0) out.append(buf, n);
    std::fclose(f);
    return true;
}

bool fileExists(const std::string& path) {
    FILE* f = std::fopen(path.c_str(), "rb");
    if (f) std::fclose(f);
    return f != nullptr;
}

std::string lower(std::string s) {
    for (char& c : s) c = (char)std::tolower((unsigned char)c);
    return s;
}

std::string extensionOf(const std::string& path) {
    size_t dot = path.find_last_of('.'), slash = path.find_last_of("/\\");
    if (dot == std::string::npos || (slash != std::string::npos && dot < slash)) return "";
    return lower(path.substr(dot + 1));
}

// Splits text into whitespace-separated tokens (views into the string).
struct Tokens {
    const char* p;
    const char* end;
    explicit Tokens(const std::string& s, size_t from = 0) : p(s.data() + from), end(s.data() + s.size()) {}
    explicit Tokens(std::string&&, size_t = 0) = delete;   // would point into a temporary
    bool next(std::string& tok) {
        while (p < end && std::isspace((unsigned char)*p)) ++p;
        if (p >= end) return false;
        const char* b = p;
        while (p < end && !std::isspace((unsigned char)*p)) ++p;
        tok.assign(b, p);
        return true;
    }
};

bool toDouble(const std::string& s, double& v) {
    char* e = nullptr;
    v = std::strtod(s.c_str(), &e);
    return e && e != s.c_str();
}

// Fans the polygon c[0..n) into triangles (c[0], c[k], c[k+1]), each corner offset by base.
template <class T> void fanPolygon(const T* c, size_t n, int base, std::vector<Idx3>& tris) {
    for (size_t k = 1; k + 1 < n; ++k) tris.push_back({base + (int)c[0], base + (int)c[k], base + (int)c[k + 1]});
}

// Collects corners, merging identical positions (used for STL, which stores corners per face).
struct CornerMerger {
    std::vector<Vec3d> pts;
    std::unordered_map<Key3, int, Key3Hash> index;
    int add(Vec3d p) {
        auto it = index.emplace(exactKey(p), (int)pts.size());
        if (it.second) pts.push_back(p);
        return it.first->second;
    }
};

// ------------------------------------------------------------------------------------ STL
Mesh* readSTL(const std::string& path) {
    std::string d;
    if (!readFile(path, d)) return nullptr;
    CornerMerger cm;
    std::vector<Idx3> tris;
    bool binary = false;
    uint32_t n = 0;
    if (d.size() >= 84) {
        std::memcpy(&n, d.data() + 80, 4);
        binary = 84 + 50ull * n == d.size() || d.compare(0, 5, "solid") != 0;
    }
    if (binary) {
        n = (uint32_t)std::min<uint64_t>(n, (d.size() - 84) / 50);
        for (uint32_t i = 0; i < n; ++i) {
            const char* r = d.data() + 84 + 50ull * i + 12;   // skip the stored normal
            int c[3];
            for (int k = 0; k < 3; ++k) {
                float xyz[3];
                std::memcpy(xyz, r + 12 * k, 12);
                c[k] = cm.add({xyz[0], xyz[1], xyz[2]});
            }
            tris.push_back({c[0], c[1], c[2]});
        }
    } else {
        if (d.compare(0, 5, "solid") != 0) return nullptr;
        Tokens t(d);
        std::string tok;
        std::vector<int> corners;
        while (t.next(tok)) {
            if (tok != "vertex") continue;
            double xyz[3];
            std::string s;
            for (double& x : xyz)
                if (!t.next(s) || !toDouble(s, x)) return nullptr;
            corners.push_back(cm.add({xyz[0], xyz[1], xyz[2]}));
            if (corners.size() == 3) { tris.push_back({corners[0], corners[1], corners[2]}); corners.clear(); }
        }
    }
    return Mesh::build(cm.pts, tris);
}

bool writeSTL(const std::vector<Vec3d>& v, const std::vector<Idx3>& t, FILE* f) {
    char header[80] = {};
    std::snprintf(header, sizeof header, "binary STL written by the CMesh stand-in");
    uint32_t n = (uint32_t)t.size();
    bool ok = std::fwrite(header, 1, 80, f) == 80 && std::fwrite(&n, 4, 1, f) == 1;
    for (const Idx3& tri : t) {
        Vec3d a = v[tri.a], b = v[tri.b], c = v[tri.c];
        Vec3d nn = normalized(cross(b - a, c - a));
        float rec[12] = {(float)nn.x, (float)nn.y, (float)nn.z, (float)a.x, (float)a.y, (float)a.z,
                         (float)b.x, (float)b.y, (float)b.z, (float)c.x, (float)c.y, (float)c.z};
        uint16_t attr = 0;
        ok = ok && std::fwrite(rec, 4, 12, f) == 12 && std::fwrite(&attr, 2, 1, f) == 1;
    }
    return ok;
}

// ------------------------------------------------------------------------------------ OBJ
Mesh* readOBJ(const std::string& path) {
    std::string d;
    if (!readFile(path, d)) return nullptr;
    std::vector<Vec3d> pts;
    std::vector<Idx3> tris;
    size_t pos = 0;
    std::string line, tok;
    while (pos < d.size()) {
        size_t eol = d.find('\n', pos);
        if (eol == std::string::npos) eol = d.size();
        line.assign(d, pos, eol - pos);
        pos = eol + 1;
        Tokens t(line);
        if (!t.next(tok)) continue;
        if (tok == "v") {
            double xyz[3] = {0, 0, 0};
            for (double& x : xyz) if (!t.next(tok) || !toDouble(tok, x)) return nullptr;
            pts.push_back({xyz[0], xyz[1], xyz[2]});
        } else if (tok == "f") {
            std::vector<int> poly;
            while (t.next(tok)) {
                long i = std::strtol(tok.c_str(), nullptr, 10);   // stops at '/'
                if (i == 0) return nullptr;
                poly.push_back(i > 0 ? (int)(i - 1) : (int)pts.size() + (int)i);
            }
            fanPolygon(poly.data(), poly.size(), 0, tris);
        }
    }
    return Mesh::build(pts, tris);
}

bool writeOBJ(const std::vector<Vec3d>& v, const std::vector<Idx3>& t, FILE* f) {
    bool ok = std::fprintf(f, "# written by the CMesh stand-in\n") > 0;
    for (const Vec3d& p : v) ok = ok && std::fprintf(f, "v %.17g %.17g %.17g\n", p.x, p.y, p.z) > 0;
    for (const Idx3& tri : t) ok = ok && std::fprintf(f, "f %d %d %d\n", tri.a + 1, tri.b + 1, tri.c + 1) > 0;
    return ok;
}

// ------------------------------------------------------------------------------------ PLY
struct PlyProp { std::string name, type, countType; bool list = false; };
struct PlyElement { std::string name; size_t count = 0; std::vector<PlyProp> props; };

int plySize(const std::string& t) {
    if (t == "char" || t == "uchar" || t == "int8" || t == "uint8") return 1;
    if (t == "short" || t == "ushort" || t == "int16" || t == "uint16") return 2;
    if (t == "int" || t == "uint" || t == "int32" || t == "uint32" || t == "float" || t == "float32") return 4;
    if (t == "double" || t == "float64") return 8;
    return 0;
}

struct PlyReader {
    const std::string& d;
    size_t at;
    bool ascii, bigEndian;
    Tokens toks;
    PlyReader(const std::string& data, size_t start, bool a, bool be) : d(data), at(start), ascii(a), bigEndian(be), toks(data, start) {}
    bool read(const std::string& type, double& out) {
        if (ascii) { std::string s; return toks.next(s) && toDouble(s, out); }
        int n = plySize(type);
        if (n == 0 || at + n > d.size()) return false;
        unsigned char b[8];
        std::memcpy(b, d.data() + at, n);
        at += n;
        if (bigEndian) std::reverse(b, b + n);
        if (type == "char" || type == "int8") out = (int8_t)b[0];
        else if (type == "uchar" || type == "uint8") out = b[0];
        else if (type == "short" || type == "int16") { int16_t x; std::memcpy(&x, b, 2); out = x; }
        else if (type == "ushort" || type == "uint16") { uint16_t x; std::memcpy(&x, b, 2); out = x; }
        else if (type == "int" || type == "int32") { int32_t x; std::memcpy(&x, b, 4); out = x; }
        else if (type == "uint" || type == "uint32") { uint32_t x; std::memcpy(&x, b, 4); out = x; }
        else if (type == "float" || type == "float32") { float x; std::memcpy(&x, b, 4); out = x; }
        else { double x; std::memcpy(&x, b, 8); out = x; }
        return true;
    }
};

Mesh* readPLY(const std::string& path) {
    std::string d;
    if (!readFile(path, d) || d.compare(0, 3, "ply") != 0) return nullptr;
    size_t headerEnd = d.find("end_header");
    if (headerEnd == std::string::npos) return nullptr;
    size_t dataStart = d.find('\n', headerEnd);
    dataStart = dataStart == std::string::npos ? d.size() : dataStart + 1;
    std::vector<PlyElement> elems;
    std::string format;
    size_t pos = 0;
    while (pos < headerEnd) {
        size_t eol = d.find('\n', pos);
        std::string line = d.substr(pos, eol - pos);
        Tokens t(line);
        pos = eol + 1;
        std::string kw, a, b, c, e;
        if (!t.next(kw)) continue;
        if (kw == "format") t.next(format);
        else if (kw == "element" && t.next(a) && t.next(b)) elems.push_back({a, (size_t)std::strtoull(b.c_str(), nullptr, 10), {}});
        else if (kw == "property" && !elems.empty() && t.next(a)) {
            PlyProp p;
            if (a == "list") { p.list = true; t.next(p.countType); t.next(p.type); t.next(p.name); }
            else { p.type = a; t.next(p.name); }
            elems.back().props.push_back(p);
        }
    }
    if (format != "ascii" && format != "binary_little_endian" && format != "binary_big_endian") return nullptr;
    PlyReader r(d, dataStart, format == "ascii", format == "binary_big_endian");
    std::vector<Vec3d> pts;
    std::vector<Idx3> tris;
    for (const PlyElement& el : elems) {
        bool isVertex = el.name == "vertex", isFace = el.name == "face";
        for (size_t i = 0; i < el.count; ++i) {
            Vec3d p{0, 0, 0};
            std::vector<int> poly;
            bool polyTaken = false;
            for (const PlyProp& pr : el.props) {
                double v;
                if (pr.list) {
                    if (!r.read(pr.countType, v)) return nullptr;
                    int n = (int)v;
                    bool take = isFace && !polyTaken;   // the face's first list: vertex_indices
                    for (int k = 0; k < n; ++k) {
                        if (!r.read(pr.type, v)) return nullptr;
                        if (take) poly.push_back((int)v);
                    }
                    polyTaken |= take;
                } else {
                    if (!r.read(pr.type, v)) return nullptr;
                    if (isVertex) {
                        if (pr.name == "x") p.x = v;
                        else if (pr.name == "y") p.y = v;
                        else if (pr.name == "z") p.z = v;
                    }
                }
            }
            if (isVertex) pts.push_back(p);
            fanPolygon(poly.data(), poly.size(), 0, tris);
        }
    }
    return Mesh::build(pts, tris);
}

bool writePLY(const std::vector<Vec3d>& v, const std::vector<Idx3>& t, FILE* f) {
    bool ok = std::fprintf(f,
                           "ply\nformat ascii 1.0\ncomment written by the CMesh stand-in\n"
                           "element vertex %zu\nproperty double x\nproperty double y\nproperty double z\n"
                           "element face %zu\nproperty list uchar int vertex_indices\nend_header\n",
                           v.size(), t.size()) > 0;
    for (const Vec3d& p : v) ok = ok && std::fprintf(f, "%.17g %.17g %.17g\n", p.x, p.y, p.z) > 0;
    for (const Idx3& tri : t) ok = ok && std::fprintf(f, "3 %d %d %d\n", tri.a, tri.b, tri.c) > 0;
    return ok;
}

// ------------------------------------------------------------------------------------ VTM / VTP
std::string attribute(const std::string& tag, const std::string& name) {
    size_t p = tag.find(" " + name + "=\"");
    if (p == std::string::npos) return "";
    p += name.size() + 3;
    size_t e = tag.find('"', p);
    return e == std::string::npos ? "" : tag.substr(p, e - p);
}

// Reads the ASCII DataArray whose opening tag is the first "<DataArray" at or after `from` (and
// before `limit`) and, if name is given, has Name="name".
bool readDataArray(const std::string& d, size_t from, size_t limit, const std::string& name, std::vector<double>& out) {
    for (size_t p = d.find("<DataArray", from); p != std::string::npos && p < limit; p = d.find("<DataArray", p + 1)) {
        size_t close = d.find('>', p);
        if (close == std::string::npos) return false;
        std::string tag = d.substr(p, close - p);
        if (!name.empty() && attribute(tag, "Name") != name) continue;
        std::string fmt = attribute(tag, "format");
        if (!fmt.empty() && fmt != "ascii") return false;
        out.clear();
        if (tag.back() == '/') return true;   // empty array
        size_t end = d.find("</DataArray>", close);
        if (end == std::string::npos) return false;
        std::string body = d.substr(close + 1, end - close - 1);
        Tokens t(body);
        std::string tok;
        double v;
        while (t.next(tok)) { if (!toDouble(tok, v)) return false; out.push_back(v); }
        return true;
    }
    return false;
}

bool readVTP(const std::string& path, std::vector<Vec3d>& pts, std::vector<Idx3>& tris) {
    std::string d;
    if (!readFile(path, d) || d.find("type=\"PolyData\"") == std::string::npos) return false;
    for (size_t piece = d.find("<Piece"); piece != std::string::npos; piece = d.find("<Piece", piece + 1)) {
        size_t pieceEnd = d.find("</Piece>", piece);
        if (pieceEnd == std::string::npos) return false;
        int base = (int)pts.size();
        size_t pt = d.find("<Points>", piece);
        std::vector<double> xyz, conn, offs;
        if (pt == std::string::npos || pt > pieceEnd || !readDataArray(d, pt, pieceEnd, "", xyz)) return false;
        for (size_t i = 0; i + 2 < xyz.size(); i += 3) pts.push_back({xyz[i], xyz[i + 1], xyz[i + 2]});
        size_t polys = d.find("<Polys>", piece);
        if (polys == std::string::npos || polys > pieceEnd) continue;
        size_t polysEnd = d.find("</Polys>", polys);
        if (!readDataArray(d, polys, polysEnd, "connectivity", conn) || !readDataArray(d, polys, polysEnd, "offsets", offs)) return false;
        size_t start = 0;
        for (double o : offs) {
            size_t stop = std::min((size_t)o, conn.size());
            fanPolygon(conn.data() + start, stop > start ? stop - start : 0, base, tris);
            start = stop;
        }
    }
    return true;
}

Mesh* readVTM(const std::string& path) {
    std::string d;
    if (!readFile(path, d)) return nullptr;
    std::vector<Vec3d> pts;
    std::vector<Idx3> tris;
    if (d.find("type=\"vtkMultiBlockDataSet\"") != std::string::npos) {
        size_t slash = path.find_last_of("/\\");
        std::string dir = slash == std::string::npos ? "" : path.substr(0, slash + 1);
        bool any = false;
        for (size_t p = d.find("<DataSet"); p != std::string::npos; p = d.find("<DataSet", p + 1)) {
            std::string file = attribute(d.substr(p, d.find('>', p) - p), "file");
            if (file.empty()) continue;
            if (!readVTP(file[0] == '/' ? file : dir + file, pts, tris)) return nullptr;
            any = true;
        }
        if (!any) return nullptr;
    } else if (!readVTP(path, pts, tris)) {
        return nullptr;
    }
    return Mesh::build(pts, tris);
}

bool writeVTP(const std::vector<Vec3d>& v, const std::vector<Idx3>& t, FILE* f) {
    bool ok = std::fprintf(f,
                           "<?xml version=\"1.0\"?>\n<VTKFile type=\"PolyData\" version=\"1.0\" byte_order=\"LittleEndian\">\n"
                           "  <PolyData>\n    <Piece NumberOfPoints=\"%zu\" NumberOfVerts=\"0\" NumberOfLines=\"0\" NumberOfStrips=\"0\" NumberOfPolys=\"%zu\">\n"
                           "      <Points>\n        <DataArray type=\"Float64\" NumberOfComponents=\"3\" format=\"ascii\">\n",
                           v.size(), t.size()) > 0;
    for (const Vec3d& p : v) ok = ok && std::fprintf(f, "          %.17g %.17g %.17g\n", p.x, p.y, p.z) > 0;
    ok = ok && std::fprintf(f, "        </DataArray>\n      </Points>\n      <Polys>\n"
                               "        <DataArray type=\"Int64\" Name=\"connectivity\" format=\"ascii\">\n") > 0;
    for (const Idx3& tri : t) ok = ok && std::fprintf(f, "          %d %d %d\n", tri.a, tri.b, tri.c) > 0;
    ok = ok && std::fprintf(f, "        </DataArray>\n        <DataArray type=\"Int64\" Name=\"offsets\" format=\"ascii\">\n") > 0;
    for (size_t i = 0; i < t.size(); ++i) ok = ok && std::fprintf(f, "          %zu\n", 3 * (i + 1)) > 0;
    ok = ok && std::fprintf(f, "        </DataArray>\n      </Polys>\n    </Piece>\n  </PolyData>\n</VTKFile>\n") > 0;
    return ok;
}

using Writer = bool (*)(const std::vector<Vec3d>&, const std::vector<Idx3>&, FILE*);

bool writeWith(Writer w, const std::vector<Vec3d>& v, const std::vector<Idx3>& t, const std::string& path, const char* mode) {
    FILE* f = std::fopen(path.c_str(), mode);
    if (!f) return false;
    bool ok = w(v, t, f);
    return std::fclose(f) == 0 && ok;
}

}  // namespace

Mesh* readMeshFile(const std::string& path, const std::string& format) {
    std::string fmt = format.empty() ? extensionOf(path) : format;
    Mesh* m = nullptr;
    if (fmt == "stl") m = readSTL(path);
    else if (fmt == "obj") m = readOBJ(path);
    else if (fmt == "ply") m = readPLY(path);
    else if (fmt == "vtm" || fmt == "vtp") m = readVTM(path);
    if (!m) cmLog(0, "CMesh: cannot read '%s' as %s", path.c_str(), fmt.empty() ? "(unknown format)" : fmt.c_str());
    return m;
}

bool writeMeshFile(const Mesh& m, const std::string& path, const std::string& format, bool overwrite) {
    std::string fmt = format.empty() ? extensionOf(path) : format;
    if (!overwrite && fileExists(path)) return false;
    std::vector<Vec3d> v;
    std::vector<Idx3> t;
    m.extractCompact(v, t);
    bool ok = false;
    if (fmt == "stl") ok = writeWith(writeSTL, v, t, path, "wb");
    else if (fmt == "obj") ok = writeWith(writeOBJ, v, t, path, "w");
    else if (fmt == "ply") ok = writeWith(writePLY, v, t, path, "w");
    else if (fmt == "vtp") ok = writeWith(writeVTP, v, t, path, "w");
    else if (fmt == "vtm") {
        size_t dot = path.find_last_of('.');
        std::string stem = path.substr(0, dot), sidecar = stem + "_0.vtp";
        size_t slash = sidecar.find_last_of("/\\");
        std::string rel = slash == std::string::npos ? sidecar : sidecar.substr(slash + 1);
        if (!overwrite && fileExists(sidecar)) return false;
        FILE* f = std::fopen(path.c_str(), "w");
        if (f) {
            ok = std::fprintf(f,
                              "<?xml version=\"1.0\"?>\n<VTKFile type=\"vtkMultiBlockDataSet\" version=\"1.0\" byte_order=\"LittleEndian\">\n"
                              "  <vtkMultiBlockDataSet>\n    <DataSet index=\"0\" file=\"%s\"/>\n  </vtkMultiBlockDataSet>\n</VTKFile>\n",
                              rel.c_str()) > 0;
            ok = std::fclose(f) == 0 && ok && writeWith(writeVTP, v, t, sidecar, "w");
        }
    }
    if (!ok) cmLog(0, "CMesh: cannot write '%s' as %s", path.c_str(), fmt.empty() ? "(unknown format)" : fmt.c_str());
    return ok;
}
