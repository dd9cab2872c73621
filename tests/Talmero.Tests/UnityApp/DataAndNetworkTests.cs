/*
 * Exercises the local SQLite database and the engine-backed networking against real resources on
 * this machine. The database test runs each row operation in turn on a file in a fresh temp
 * folder, including a round trip under another culture. The network test starts an HttpListener
 * whose task answers exactly two requests, then sends a JSON POST and a file GET through
 * TalmeroUnityNetworking. It checks that the body, header and downloaded bytes arrive intact.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using Talmero.App;
using Talmero.Core;

namespace Talmero.Tests.UnityApp
{
    /// <summary>
    /// Part 009's local database on a real SQLite file, and its networking over the engine's web
    /// requests against a listener on this machine.
    /// </summary>
    public class DataAndNetworkTests
    {
        [Test]
        public void LocalDatabaseCreatesReadsUpdatesAndDeletesRows()
        {
            var dir = Path.Combine(Path.GetTempPath(), "talmero-db-" + Guid.NewGuid());
            // The factory lists the row types whose tables Initialize creates.
            var db = new AppLocalDB(dir, "test.db", () => new List<Type> { typeof(PMSLocalPatientInfo) });
            db.Initialize();
            // A table created fresh has its version stored.
            Assert.That(db.ReadAll<SQLite3VersionTable>().Select(v => (v.TableName, v.TableVersion)), Is.EqualTo(new[] { ("patient_info", 0) }));
            var patient = new PMSLocalPatientInfo { SerialNumber = "S-1", Name = "Kim", BirthDate = new DateTime(1990, 5, 1) };
            Assert.That(db.InsertData(patient), Is.True);

            var read = db.ReadAll<PMSLocalPatientInfo>().Single();
            // BirthDate is nullable, so the expected tuple casts the date to DateTime?.
            Assert.That((read.Name, read.BirthDate), Is.EqualTo(("Kim", (DateTime?)new DateTime(1990, 5, 1))));

            read.Name = "Lee";
            // Update and Delete are called on the row itself, which writes to the database it was
            // read from.
            Assert.That(read.Update(), Is.True);
            // Reads takes a SQL WHERE clause on the column name serial_number.
            Assert.That(db.Reads<PMSLocalPatientInfo>("serial_number = 'S-1'").Single().Name, Is.EqualTo("Lee"));

            Assert.That(read.Delete(), Is.True);
            Assert.That(db.ReadAll<PMSLocalPatientInfo>(), Is.Empty);

            // A new row inserts itself into the database it is given, once.
            var second = new PMSLocalPatientInfo { SerialNumber = "S-2", Name = "Park", BirthDate = new DateTime(1985, 2, 3) };
            Assert.That(second.Insert(db), Is.True);
            // A second Insert of the same row returns false, and the table still holds one row.
            Assert.That(second.Insert(db), Is.False);
            Assert.That(db.ReadAll<PMSLocalPatientInfo>().Single().SerialNumber, Is.EqualTo("S-2"));

            // A machine with another minus sign and time separator stores and reads the same row.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("fi-FI");
            try
            {
                Assert.That(db.InsertData(new PMSLocalPatientInfo { SerialNumber = "S-3", Name = "Choi", BirthDate = new DateTime(1979, 8, 9, 10, 20, 30) }), Is.True);
                // The time part is included so the time separator matters in the round trip.
                Assert.That(db.Reads<PMSLocalPatientInfo>("serial_number = 'S-3'").Single().BirthDate, Is.EqualTo(new DateTime(1979, 8, 9, 10, 20, 30)));
            }
            finally
            {
                // Restored in finally so later tests run in the original culture even when an
                // assert fails.
                CultureInfo.CurrentCulture = culture;
            }
            Assert.That(File.Exists(Path.Combine(dir, "test.db")), Is.True);
            Directory.Delete(dir, true);
        }

        [Test]
        public void RequestAndDownloadReachTheServer()
        {
            var listener = new HttpListener();
            // A random port in 20000–40000 is picked for the listener.
            int port = new Random().Next(20000, 40000);
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var payload = Enumerable.Range(0, 100_000).Select(i => (byte)i).ToArray();
            var server = Task.Run(async () =>
            {
                // The server task answers exactly two requests, in the order the test sends them.
                for (int i = 0; i < 2; i++)
                {
                    var context = await listener.GetContextAsync();
                    byte[] body;
                    if (context.Request.Url.AbsolutePath == "/echo")
                    {
                        var sent = new StreamReader(context.Request.InputStream).ReadToEnd();
                        // Echoes the posted name and the Authorization header back as JSON, so the
                        // test can check both crossed the wire.
                        body = Encoding.UTF8.GetBytes(new JObject { ["got"] = JObject.Parse(sent)["name"], ["auth"] = context.Request.Headers["Authorization"] }.ToString());
                        context.Response.ContentType = "application/json";
                    }
                    else
                    {
                        // Any path other than /echo receives the 100,000-byte payload.
                        body = payload;
                        context.Response.ContentType = "application/octet-stream";
                    }
                    context.Response.OutputStream.Write(body);
                    context.Response.Close();
                }
            });

            var networking = new TalmeroUnityNetworking();
            // Frames.Run pumps frames until the request's task completes and returns its result.
            var response = Frames.Run(() => networking.RequestAsync(new TalmeroRequest
            {
                Url = $"http://127.0.0.1:{port}/echo",
                Method = "POST",
                JsonBody = new JObject { ["name"] = "case-7" },
                Headers = new Dictionary<string, string> { ["Authorization"] = "Bearer t" },
                Tiemout = 10,
            }));
            Assert.That(response.Status, Is.EqualTo(TalmeroRequestStatus.Success));
            Assert.That((string)response.Body["got"], Is.EqualTo("case-7"));
            Assert.That((string)response.Body["auth"], Is.EqualTo("Bearer t"));

            using var file = new MemoryStream();
            // With DownloadFile set, the body is written into DownloadStream rather than parsed
            // into Body.
            var download = Frames.Run(() => networking.RequestAsync(new TalmeroRequest
            {
                Url = $"http://127.0.0.1:{port}/file",
                Method = "GET",
                DownloadFile = true,
                DownloadStream = file,
                Tiemout = 10,
            }));
            Assert.That(download.Status, Is.EqualTo(TalmeroRequestStatus.Success));
            // The payload is the bytes 0 to 255 repeated, so this comparison catches reordered or
            // missing chunks.
            Assert.That(file.ToArray(), Is.EqualTo(payload));
            // Waits up to five seconds for the server task to finish its two answers before
            // stopping the listener.
            server.Wait(5000);
            listener.Stop();
        }
    }
}
