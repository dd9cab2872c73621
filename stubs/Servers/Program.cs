// Stand-in for the servers the program talks to, which can't be had here: the PMS and OMS web APIs,
// the update CDN and the support-ticket API, on one address of this machine (the program is pointed
// at it by its setting serverBase). It keeps what it is given in a data folder and answers from it:
//   accounts.json                          sign-in, see README.md ("Local servers")
//   pms/patients/ID/patient.json           {serialNumber, name, gender, birthdate, organizationId, organizationName}
//   pms/patients/ID/cases/ID/case.json     {note, treatmentDate}
//   pms/patients/ID/cases/ID/files/TYPE/NAME   the case's files
//   oms/prescriptions/ID.json              {clinicalNote, patient: {...}, files: [{id, fileType}]}
//   oms/files/ID/NAME                      an OMS file
//   cdn/products/...                       the update channels, served as files
//   tickets/N.json                         the support tickets received
// Sign-in is plain: tokens are random and kept in memory; a wrong password or exchange code is
// refused. Errors are {"errorCode": NAME} with a status below 500, as the clients read them.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Talmero.Servers
{
    public static class Program
    {
        /// <summary>
        /// Servers --data DIR [--urls http://127.0.0.1:5080]
        /// </summary>
        public static void Main(string[] args)
        {
            var servers = LocalServers.Create(args);
            servers.App.Lifetime.ApplicationStarted.Register(() => Console.WriteLine("Servers listening on " + string.Join(", ", servers.App.Urls)));
            servers.App.Run();
        }
    }

    public sealed class LocalServers
    {
        private sealed record Token(string Kind, string Account, DateTime Expires);

        private readonly string _data;
        private readonly ConcurrentDictionary<string, Token> _tokens = new();
        private readonly ConcurrentDictionary<string, string> _uploads = new();   // upload id -> target file
        private readonly ConcurrentDictionary<string, string> _downloads = new(); // download key -> file

        public WebApplication App { get; }

        /// <summary>
        /// Each request answered, as "METHOD /path?query [Range] -> status".
        /// </summary>
        public ConcurrentQueue<string> Requests { get; } = new();

        public static LocalServers Create(string[] args) => new LocalServers(args);

        private LocalServers(string[] args)
        {
            var builder = WebApplication.CreateSlimBuilder(args);
            _data = Path.GetFullPath(builder.Configuration["data"] ?? throw new ArgumentException("Usage: Servers --data DIR [--urls http://127.0.0.1:PORT]"));
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = null);
            var app = App = builder.Build();
            if (builder.Configuration["urls"] == null) app.Urls.Add("http://127.0.0.1:5080");

            app.Use(Answer);
            var cdn = Directory.CreateDirectory(Path.Combine(_data, "cdn")).FullName;
            app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(cdn), ServeUnknownFileTypes = true });
            app.MapGet("/storage/{key}", (string key) => _downloads.TryGetValue(key, out var file) && File.Exists(file)
                ? Results.File(file, "application/octet-stream", enableRangeProcessing: true) : Err("DATA_NOT_FOUND", 404));
            app.MapPut("/uploads/{uploadId}/{part:int}", PutPart);

            // Sign-in.
            app.MapPost("/iam/members/login", async (HttpRequest r) =>
            {
                var body = await JsonNode.ParseAsync(r.Body);
                var account = Accounts()["pms"]?.AsArray().FirstOrDefault(a => (string)a["email"] == (string)body["email"]);
                if (account == null) return Err("DATA_NOT_FOUND", 404);
                return (string)account["password"] == (string)body["password"] ? Issue("pms:" + body["email"]) : Err("PASSWORD_NOT_MATCH");
            });
            app.MapPost("/token/exchange", async (HttpRequest r) =>
            {
                var code = (string)(await JsonNode.ParseAsync(r.Body))["exchangeCode"];
                bool known = Accounts()["oms"]?["exchangeCodes"]?.AsArray().Any(c => (string)c == code) == true;
                return known ? Issue("oms:" + code) : Err("INVALID_EXCHANGE_TOKEN");
            });
            app.MapPost("/iam/auth/access-token/refresh", Refresh);
            app.MapPost("/access-token/refresh", Refresh);
            app.MapPost("/graphql", Ticket);

            // Everything else takes an access token.
            var api = app.MapGroup("").AddEndpointFilter(async (c, next) =>
                Check(c.HttpContext.Request, "access", out _) is string error ? Err(error, 401) : await next(c));
            api.MapPost("/iam/members/logout", (HttpRequest r) => Ok(_tokens.TryRemove(r.Headers.Authorization.ToString().Substring(7), out _)));
            api.MapGet("/iam/members/profile", (HttpRequest r) =>
            {
                Check(r, "access", out var token);
                var account = Accounts()["pms"]?.AsArray().FirstOrDefault(a => "pms:" + a["email"] == token.Account);
                return account == null ? Err("DATA_NOT_FOUND", 404) : Ok(new { email = account["email"], name = account["name"] });
            });
            api.MapGet("/iam/auth/cs-key", () => Accounts()["support"] is JsonObject support ? Ok(support) : Err("DATA_NOT_FOUND", 404));

            // PMS: patients, cases and their files.
            api.MapGet("/patients", () => Ok(new JsonArray(Dirs(Path.Combine(_data, "pms", "patients")).Select(Patient)
                .GroupBy(p => (string)p["organizationId"])
                .Select(g => (JsonNode)new JsonObject { ["organizationId"] = g.Key, ["organizationName"] = g.First()["organizationName"]?.DeepClone(), ["patients"] = new JsonArray(g.ToArray()) })
                .ToArray())));
            api.MapGet("/patients/{pid}", (string pid) => Ok(Patient(PatientDir(pid))));
            api.MapPost("/patients", async (HttpRequest r) =>
            {
                var id = NewId();
                var now = await Save(Path.Combine(PatientDir(id), "patient.json"), r, true);
                return Ok(new { id, createdAt = now, updatedAt = now });
            });
            api.MapPatch("/patients/{pid}", async (string pid, HttpRequest r) => Ok(new { updatedAt = await Save(Path.Combine(PatientDir(pid), "patient.json"), r, false) }));
            api.MapDelete("/patients/{pid}", (string pid) => { Directory.Delete(PatientDir(pid), true); return Ok(null); });
            api.MapPost("/patients/{pid}/cases", async (string pid, HttpRequest r) =>
            {
                if (!File.Exists(Path.Combine(PatientDir(pid), "patient.json"))) return Err("DATA_NOT_FOUND", 404);
                var id = NewId();
                var path = Path.Combine(CaseDir(pid, id), "case.json");
                var now = await Save(path, r, true);
                var saved = Read(path);
                return Ok(new { id, note = saved["note"], treatmentDate = saved["treatmentDate"], createdAt = now, updatedAt = now });
            });
            api.MapPatch("/patients/{pid}/cases/{cid}", async (string pid, string cid, HttpRequest r) => Ok(new { updatedAt = await Save(Path.Combine(CaseDir(pid, cid), "case.json"), r, false) }));
            api.MapDelete("/patients/{pid}/cases/{cid}", (string pid, string cid) => { Directory.Delete(CaseDir(pid, cid), true); return Ok(null); });
            api.MapGet("/patients/{pid}/cases/{cid}/{type}/{name}", (string pid, string cid, string type, string name, HttpRequest r) =>
                Ok(new { url = DownloadUrl(r, CaseFile(pid, cid, type, name)) }));
            api.MapDelete("/patients/{pid}/cases/{cid}/{type}/{name}", (string pid, string cid, string type, string name) =>
            {
                var file = CaseFile(pid, cid, type, name);
                if (!File.Exists(file)) return Err("DATA_NOT_FOUND", 404);
                File.Delete(file);
                return Ok(null);
            });
            api.MapPost("/patients/{pid}/cases/{cid}/upload", async (string pid, string cid, HttpRequest r) =>
            {
                var body = await JsonNode.ParseAsync(r.Body);
                if (!Directory.Exists(CaseDir(pid, cid))) return Err("DATA_NOT_FOUND", 404);
                return Ok(new { uploadId = BeginUpload(CaseFile(pid, cid, (string)body["type"], (string)body["name"])) });
            });
            api.MapGet("/patients/{pid}/cases/{cid}/upload/{uploadId}", (string uploadId, int partNumber, HttpRequest r) => PartUrl(r, uploadId, partNumber));
            api.MapPost("/patients/{pid}/cases/{cid}/upload/{uploadId}", async (string uploadId, HttpRequest r) =>
            {
                var body = await JsonNode.ParseAsync(r.Body);
                var time = CompleteUpload(uploadId, body["partList"].AsArray(), (string)body["hash"], null);
                return Ok(new { createdAt = time, updatedAt = time });
            });

            // OMS: prescriptions and their files.
            api.MapGet("/prescriptions/{id}/application-detail", (string id) =>
            {
                var path = PrescriptionPath(id);
                var detail = Read(path, true);
                detail["id"] = id;
                Stamp(detail, path);
                detail["files"] = new JsonArray((detail["files"]?.AsArray() ?? new JsonArray()).Select(f =>
                {
                    var file = OmsFile((string)f["id"]);
                    var info = Stamp(new JsonObject { ["id"] = (string)f["id"], ["name"] = Path.GetFileName(file), ["size"] = new FileInfo(file).Length, ["hash"] = Sha256(file), ["fileType"] = (string)f["fileType"] }, file);
                    return (JsonNode)info;
                }).ToArray());
                return Ok(detail);
            });
            api.MapGet("/files/download", (string fileId, HttpRequest r) => Ok(new[] { new { downloadUrl = DownloadUrl(r, OmsFile(fileId)) } }));
            api.MapPost("/files/uploads/init", async (HttpRequest r) =>
            {
                var name = Safe((string)(await JsonNode.ParseAsync(r.Body))["name"]);
                var fileId = NewId();
                return Ok(new { uploadId = BeginUpload(Path.Combine(_data, "oms", "files", fileId, name)), objectKey = $"files/{fileId}/{name}", fileId });
            });
            api.MapGet("/files/{fileId}/uploads", (string uploadId, int partNumber, HttpRequest r) => PartUrl(r, uploadId, partNumber));
            api.MapPost("/files/{fileId}/uploads/complete", async (string fileId, HttpRequest r) =>
            {
                var body = await JsonNode.ParseAsync(r.Body);
                CompleteUpload((string)body["uploadId"], body["parts"].AsArray(), (string)body["hash"], (string)body["size"]);
                return Ok(new { fileId });
            });
            // The file becomes the prescription's: it takes the place (and type) of the listed file
            // with its name, or is added as a Working file.
            api.MapPatch("/prescriptions/{id}/file-working", async (string id, HttpRequest r) =>
            {
                var fileId = (string)(await JsonNode.ParseAsync(r.Body))["fileId"];
                var name = Path.GetFileName(OmsFile(fileId));
                var path = PrescriptionPath(id);
                var prescription = Read(path, true);
                var files = prescription["files"]?.AsArray() ?? new JsonArray();
                var old = files.FirstOrDefault(f => Path.GetFileName(OmsFile((string)f["id"])) == name);
                files.Remove(old);
                files.Add(new JsonObject { ["id"] = fileId, ["fileType"] = (string)old?["fileType"] ?? "Working" });
                prescription["files"] = files.DeepClone();
                prescription["updatedAt"] = Now();
                Write(path, prescription);
                return Ok(null);
            });
        }

        /* Answers, errors and the request log ------------------------------------------------ */

        private static IResult Ok(object result) => Results.Json(new { result });

        private static IResult Err(string code, int status = 400) => Results.Json(new { errorCode = code }, statusCode: status);

        private async Task Answer(HttpContext c, RequestDelegate next)
        {
            string failure = null;
            try
            {
                await next(c);
            }
            catch (Exception e) when (!c.Response.HasStarted)
            {
                failure = " (" + e.Message + ")";
                bool missing = e is FileNotFoundException or DirectoryNotFoundException or InvalidOperationException;
                await Err(missing ? "DATA_NOT_FOUND" : "INVALID_PARAMETER", missing ? 404 : 400).ExecuteAsync(c);
            }
            var range = c.Request.Headers.Range.Count > 0 ? " [Range " + c.Request.Headers.Range + "]" : "";
            var line = $"{c.Request.Method} {c.Request.Path}{c.Request.QueryString}{range} -> {c.Response.StatusCode}{failure}";
            Requests.Enqueue(line);
            Console.WriteLine("[Servers] " + line);
        }

        /* Sign-in ---------------------------------------------------------------------------- */

        private JsonNode Accounts() => Read(Path.Combine(_data, "accounts.json"));

        private IResult Issue(string account, string refresh = null)
        {
            var seconds = (double?)Accounts()["accessTokenSeconds"] ?? 3600;
            var access = NewId();
            _tokens[access] = new Token("access", account, DateTime.UtcNow.AddSeconds(seconds));
            if (refresh == null) _tokens[refresh = NewId()] = new Token("refresh", account, DateTime.MaxValue);
            return Ok(new { accessToken = access, refreshToken = refresh });
        }

        /// <summary>
        /// A new access token for the refresh token in the Authorization header, which stays valid.
        /// </summary>
        private IResult Refresh(HttpRequest r) => Check(r, "refresh", out var token) is string error
            ? Err(error, 401) : Issue(token.Account, r.Headers.Authorization.ToString().Substring(7));

        private string Check(HttpRequest r, string kind, out Token token)
        {
            token = null;
            string header = r.Headers.Authorization;
            if (string.IsNullOrEmpty(header)) return "AUTHORIZATION_HEADER_NOT_FOUND";
            if (!header.StartsWith("Bearer ") || !_tokens.TryGetValue(header.Substring(7), out token)) return "INVALID_TOKEN";
            if (token.Kind != kind) return "INVALID_TOKEN_TYPE";
            return token.Expires < DateTime.UtcNow ? "EXPIRED_TOKEN" : null;
        }

        /// <summary>
        /// The support-ticket call: the key in the Authorization header (no scheme) must be the
        /// support apiKey; the ticket is kept in tickets/.
        /// </summary>
        private async Task<IResult> Ticket(HttpRequest r)
        {
            if ((string)Accounts()["support"]?["apiKey"] is not string key || r.Headers.Authorization != key)
                return Results.Json(new { errors = new[] { new { message = "Authentication required" } } });
            var input = (await JsonNode.ParseAsync(r.Body))["variables"]["input"];
            var dir = Directory.CreateDirectory(Path.Combine(_data, "tickets")).FullName;
            var id = (Directory.GetFiles(dir).Length + 1).ToString();
            Write(Path.Combine(dir, id + ".json"), input);
            return Results.Json(new { data = new { issueCreate = new { success = true, issue = new { id, title = (string)input["title"] } } } });
        }

        /* Files ------------------------------------------------------------------------------ */

        private string DownloadUrl(HttpRequest r, string file)
        {
            if (!File.Exists(file)) throw new FileNotFoundException(file);
            var key = NewId();
            _downloads[key] = file;
            return $"{r.Scheme}://{r.Host}/storage/{key}";
        }

        private string BeginUpload(string target)
        {
            var id = NewId();
            _uploads[id] = target;
            return id;
        }

        private IResult PartUrl(HttpRequest r, string uploadId, int partNumber) => _uploads.ContainsKey(uploadId)
            ? Ok(new { presignedUrl = $"{r.Scheme}://{r.Host}/uploads/{uploadId}/{partNumber}" }) : Err("DATA_NOT_FOUND", 404);

        /// <summary>
        /// A part's bytes, answered with its ETag (the quoted MD5, as object stores do).
        /// </summary>
        private async Task<IResult> PutPart(HttpContext c, string uploadId, int part)
        {
            if (!_uploads.ContainsKey(uploadId)) return Err("DATA_NOT_FOUND", 404);
            var file = Path.Combine(Directory.CreateDirectory(Path.Combine(_data, "uploads", uploadId)).FullName, part.ToString());
            await using (var stream = File.Create(file)) await c.Request.Body.CopyToAsync(stream);
            c.Response.Headers.ETag = ETag(file);
            return Results.Ok();
        }

        /// <summary>
        /// Joins the listed parts, in their order, into the upload's file, after checking each ETag
        /// and the whole file's SHA-256 and size when given. Returns the file's time.
        /// </summary>
        private string CompleteUpload(string uploadId, JsonArray parts, string hash, string size)
        {
            if (!_uploads.TryGetValue(uploadId, out var target)) throw new FileNotFoundException(uploadId);
            var dir = Path.Combine(_data, "uploads", uploadId);
            var joined = Path.Combine(dir, "joined");
            using (var output = File.Create(joined))
            {
                foreach (var part in parts)
                {
                    var file = Path.Combine(dir, part["partNumber"].ToString());
                    if (ETag(file) != (string)part["eTag"]) throw new ArgumentException("ETag mismatch: part " + part["partNumber"]);
                    using var input = File.OpenRead(file);
                    input.CopyTo(output);
                }
            }
            if ((!string.IsNullOrEmpty(hash) && !string.Equals(Sha256(joined), hash, StringComparison.OrdinalIgnoreCase))
                || (size != null && new FileInfo(joined).Length.ToString() != size))
                throw new ArgumentException("The joined file does not match its hash or size");
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Move(joined, target, true);
            Directory.Delete(dir, true);
            _uploads.TryRemove(uploadId, out _);
            return Time(File.GetLastWriteTimeUtc(target));
        }

        /* The data folder -------------------------------------------------------------------- */

        private string PatientDir(string pid) => Path.Combine(_data, "pms", "patients", Safe(pid));

        private string CaseDir(string pid, string cid) => Path.Combine(PatientDir(pid), "cases", Safe(cid));

        private string CaseFile(string pid, string cid, string type, string name) => Path.Combine(CaseDir(pid, cid), "files", Safe(type), Safe(name));

        private string PrescriptionPath(string id) => Path.Combine(_data, "oms", "prescriptions", Safe(id) + ".json");

        private string OmsFile(string id) => Directory.GetFiles(Path.Combine(_data, "oms", "files", Safe(id))).Single();

        /// <summary>
        /// A patient as the PMS sends it, with its cases and their files.
        /// </summary>
        private JsonNode Patient(string dir)
        {
            var patient = Stamp(Read(Path.Combine(dir, "patient.json"), true), Path.Combine(dir, "patient.json"));
            patient["id"] = Path.GetFileName(dir);
            patient["cases"] = new JsonArray(Dirs(Path.Combine(dir, "cases")).Select(caseDir =>
            {
                var json = Path.Combine(caseDir, "case.json");
                var item = Stamp(Read(json), json);
                item["id"] = Path.GetFileName(caseDir);
                item["files"] = new JsonArray(Dirs(Path.Combine(caseDir, "files")).SelectMany(Directory.GetFiles).Select(file =>
                    (JsonNode)Stamp(new JsonObject { ["name"] = Path.GetFileName(file), ["type"] = Path.GetFileName(Path.GetDirectoryName(file)), ["hash"] = Sha256(file) }, file)).ToArray());
                return (JsonNode)item;
            }).ToArray());
            return patient;
        }

        /// <summary>
        /// Writes a new record from the request's fields, or merges them into the stored one; returns
        /// the time written.
        /// </summary>
        private async Task<string> Save(string path, HttpRequest r, bool create)
        {
            var record = create ? new JsonObject() : Read(path, true);
            foreach (var field in (await JsonNode.ParseAsync(r.Body)).AsObject()) record[field.Key] = field.Value?.DeepClone();
            var now = Now();
            if (create) record["createdAt"] = now;
            record["updatedAt"] = now;
            Write(path, record);
            return now;
        }

        private static JsonObject Read(string path, bool required = false) =>
            File.Exists(path) || required ? JsonNode.Parse(File.ReadAllText(path)).AsObject() : new JsonObject();

        private static void Write(string path, JsonNode json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json.ToJsonString());
        }

        /// <summary>
        /// Gives a record written by hand the time of its file.
        /// </summary>
        private static JsonObject Stamp(JsonObject json, string file)
        {
            json["createdAt"] ??= Time(File.GetLastWriteTimeUtc(file));
            json["updatedAt"] ??= Time(File.GetLastWriteTimeUtc(file));
            return json;
        }

        private static string[] Dirs(string path) => Directory.Exists(path) ? Directory.GetDirectories(path).OrderBy(d => d, StringComparer.Ordinal).ToArray() : Array.Empty<string>();

        private static string Safe(string name) =>
            !string.IsNullOrEmpty(name) && name == Path.GetFileName(name) && name != ".." ? name : throw new ArgumentException("Bad name: " + name);

        private static string Sha256(string file)
        {
            using var stream = File.OpenRead(file);
            return Convert.ToHexStringLower(SHA256.HashData(stream));
        }

        private static string ETag(string file)
        {
            using var stream = File.OpenRead(file);
            return "\"" + Convert.ToHexStringLower(MD5.HashData(stream)) + "\"";
        }

        private static string Time(DateTime utc) => new DateTimeOffset(utc, TimeSpan.Zero).ToString("yyyy-MM-ddTHH:mm:sszzz");

        private static string Now() => Time(DateTime.UtcNow);

        private static string NewId() => Guid.NewGuid().ToString("N");
    }
}
