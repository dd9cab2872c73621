/*
 * Drives the program's data jobs end to end against a ServerSetup fixture that answers the service
 * requests and records each one as a "METHOD path -> status" line. The tests cover case import
 * from the PMS and from the OMS, saving the edited plan and uploading it, the update check,
 * download, resume, verification and launch, and copying PMS records into a local database. Each
 * test opens its own ServerSetup from a query string that picks the service, and disposes of it at
 * the end. Commands run through ServerSetup.Invoke, whose result is compared with the error texts
 * shown, so an empty result means the command succeeded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using StringTables;

namespace Talmero.Tests.Data
{
    /// <summary>
    /// The data jobs against the local servers, through the program's own code: importing a case
    /// from the PMS and the OMS, saving and uploading the edited plan to each, the update, and the
    /// offline PMS records.
    /// </summary>
    public class DataJobTests
    {
        /// <summary>
        /// Query for a PMS case: patient p1 and case c1, with the fixture's sign-in details, so the
        /// import signs in, as the login POST assertion shows.
        /// </summary>
        private const string Pms = "apiVariant=PMS&patientId=p1&alternateApiName=c1&mockEmail=" + ServerSetup.Email + "&mockPassword=" + ServerSetup.Password;
        /// <summary>
        /// Query for an OMS case: the prescription name rx1 and an exchange code that the import
        /// trades at the token exchange endpoint.
        /// </summary>
        private const string Oms = "apiVariant=OMS&standardApiName=rx1&exchangeCode=" + ServerSetup.ExchangeCode;

        /// <summary>
        /// SHA-256 of a file through the program's own hashing, used to compare the served, kept
        /// and uploaded copies.
        /// </summary>
        private static string Sha256(string file) => IOUtils.GetFileHash(file, HashType.SHA256);

        [Test]
        public void ImportFromThePmsSignsInAndShowsThePatient()
        {
            using var setup = new ServerSetup(Pms);

            // The served case holds two plans, and the plan list and the patient fields come from
            // it.
            Assert.That(setup.Import().Data.treatmentData.PlanCount, Is.EqualTo(2));
            Assert.That(Logic.ProgramSetup.Plans.Plans.Count, Is.EqualTo(2));
            Assert.That(Logic.ProgramSetup.Plans.PatientSerialText.Text, Is.EqualTo("S-1"));
            Assert.That(Logic.ProgramSetup.Plans.PatientNameText.Text, Does.StartWith("Kim"));
            Assert.That(setup.Servers.Requests, Has.Some.EqualTo("POST /iam/members/login -> 200"));
            // A birthdate keeps its calendar day, whatever its offset.
            Assert.That(TalmeroPMSNetworkUtils.ConvertToLocalTime("1990-05-01T00:00:00+09:00", false), Is.EqualTo(new DateTime(1990, 5, 1)));
        }

        [Test]
        public void ImportFromTheOmsExchangesTheCodeAndShowsThePatient()
        {
            using var setup = new ServerSetup(Oms);

            Assert.That(setup.Import().Data.treatmentData.PlanCount, Is.EqualTo(2));
            Assert.That(Logic.ProgramSetup.Plans.PatientSerialText.Text, Is.EqualTo("C-7"));
            Assert.That(Logic.ProgramSetup.Plans.PatientNameText.Text, Does.StartWith("Lee"));
            Assert.That(setup.Servers.Requests, Has.Some.EqualTo("POST /token/exchange -> 200"));
            // Once the code has been traded, the stored login holds no exchange code.
            Assert.That(SingletonBase<AppData>.Instance.GetOmsLoginInfo().exchangeCode, Is.Null);
            // As with the PMS, a midnight date at +09:00 keeps its calendar day when the second
            // argument is false.
            Assert.That(TalmeroOMSNetworkUtils.ConvertToLocalTime("1985-02-03T00:00:00+09:00", false), Is.EqualTo(new DateTime(1985, 2, 3)));
        }

        [Test]
        public void SavingKeepsThePlanAndUploadsItToThePmsIn20MiBParts()
        {
            // Access tokens last one second here, so the save after the 1.1 s sleep must go
            // through the refresh request.
            using var setup = new ServerSetup(Pms, accessTokenSeconds: 1);
            setup.Import();
            // The plan being edited: a copy of the first plan, edited and accepted.
            ServerSetup.Invoke(PlanCommand.CreateItemSelect(Logic.ProgramSetup.Plans.Plans[0]));
            // These button commands act on the selected first plan, and the saved case later holds
            // three plans, one more than the two imported.
            ServerSetup.Invoke(Logic.ProgramSetup.Plans.DeletePlanButton.ButtonClickedCommand());
            ServerSetup.Invoke(Logic.ProgramSetup.Plans.SharePlanButton.ButtonClickedCommand());
            // A large scan in the case folder makes the saved case take two parts.
            var scan = new byte[21 << 20];
            // 21 MiB of seeded random bytes barely compress, so the zipped case stays above 20 MiB
            // and is sent in two parts; the seed keeps the bytes the same on every run.
            new Random(1).NextBytes(scan);
            File.WriteAllBytes(Path.Combine(ServerSetup.WorkFile(StringTable.GetString108()), "scan.bin"), scan);
            // Hash of the served working file before any save, used to show that the mock save
            // leaves it untouched.
            var served = Sha256(setup.PmsWorkingFile);

            // With mock=true the save stays local: the work-folder file checked below appears, and
            // the server copy keeps its hash.
            ApiSettings.InitializeConfig("talmero://open?mock=true");
            ServerSetup.Invoke(new SilentCommand());
            Assert.That(File.Exists(ServerSetup.WorkFile(StringTable.GetString124())), Is.True);
            Assert.That(Sha256(setup.PmsWorkingFile), Is.EqualTo(served));

            Thread.Sleep(1100); // the access token expires
            // With mock=false the save uploads: the server copy then matches the kept local case
            // file and the hash text written beside it.
            ApiSettings.InitializeConfig("talmero://open?mock=false");
            ServerSetup.Invoke(new SilentCommand());
            var kept = ServerSetup.WorkFile(StringTable.GetString32());
            Assert.That(Sha256(setup.PmsWorkingFile), Is.EqualTo(Sha256(kept)).And.EqualTo(File.ReadAllText(ServerSetup.WorkFile(StringTable.GetString109()))));
            // Two PUTs under /uploads/ are the two parts of the 21 MiB case.
            Assert.That(setup.Servers.Requests.Count(r => r.StartsWith("PUT /uploads/")), Is.EqualTo(2));
            Assert.That(setup.Servers.Requests, Has.Some.EqualTo("POST /iam/auth/access-token/refresh -> 200"));
            using var zip = ZipFile.OpenRead(setup.PmsWorkingFile);
            Assert.That(zip.GetEntry("scan.bin"), Is.Not.Null);
            using var plans = new StreamReader(zip.GetEntry("TreatmentData.json").Open());
            // Three plans: the two imported plus the one added before saving.
            Assert.That(JObject.Parse(plans.ReadToEnd())["AS_treatment_plan_container"], Has.Count.EqualTo(3));
        }

        [Test]
        public void SavingUploadsThePlanToTheOmsAsItsWorkingFile()
        {
            using var setup = new ServerSetup(Oms, accessTokenSeconds: 1);
            setup.Import();

            Thread.Sleep(1100); // the access token expires
            ServerSetup.Invoke(new SilentCommand());

            // The prescription lists one file, of the working type, with an id other than f1, the
            // id the assertion rules out.
            var working = JObject.Parse(File.ReadAllText(setup.OmsPrescription))["files"].Single();
            Assert.That((string)working["fileType"], Is.EqualTo(StringTable.GetString31()));
            Assert.That((string)working["id"], Is.Not.EqualTo("f1"));
            Assert.That(setup.Servers.Requests.Count(r => r.StartsWith("PUT /uploads/")), Is.EqualTo(1));
            // The upload is stored in a folder named by its id, and its hash matches the local
            // case file.
            var uploaded = Directory.GetFiles(Path.Combine(setup.Data, "oms", "files", (string)working["id"])).Single();
            Assert.That(Sha256(uploaded), Is.EqualTo(Sha256(ServerSetup.WorkFile(StringTable.GetString32()))));
            Assert.That(setup.Servers.Requests, Has.Some.EqualTo("POST /access-token/refresh -> 200"));
        }

        [Test]
        public void AnUpdateIsFoundDownloadedResumedVerifiedAndLaunched()
        {
            // Only the service is given; the update test imports no case.
            using var setup = new ServerSetup("apiVariant=PMS");
            // The running version is 1.0.0, and each release the fixture publishes is checked
            // against it.
            TalmeroAppInfo.InitializeVersioning("1.0.0", "", "", "Talmero", "DefaultCompany");
            var installer = new byte[300_000];
            new Random(2).NextBytes(installer);
            string served = null;
            void Release(string version)
            {
                served = Path.Combine(setup.Data, $"cdn/products/sellafen-ortho/releases/{version}/windows/x64/Setup.exe");
                Directory.CreateDirectory(Path.GetDirectoryName(served));
                File.WriteAllBytes(served, installer);
                setup.Write($"cdn/products/sellafen-ortho/releases/{version}/windows/x64/manifest.json",
                    new JObject { ["applicationVersion"] = version, ["applicationSetupHash"] = new JObject { ["Setup.exe"] = Sha256(served) }, ["hashType"] = "sha256" });
                setup.Write("cdn/products/sellafen-ortho/channels/stable/windows/x64/latest.json",
                    new JObject { ["applicationVersion"] = version, ["installerFiles"] = new JArray("Setup.exe"), ["minimumVersion"] = "1.0.0.0" });
            }
            // The release-notes view model carries the update state; its Visible flag, toggles and
            // labels are what the checks read.
            var model = SingletonBase<ViewModelManager>.Instance.GetViewModel<ReleaseNotesViewModel>();

            // Up to date: no dialog, and the files of any earlier download are removed.
            Release("1.0.0.0");
            ServerSetup.Invoke(UpdateCommand.CheckUpdateCommand());
            Assert.That(model.Visible, Is.False);

            // A version that the check cannot read ends it as Failed, back on the main thread.
            Release("2.0.0-beta");
            // Frames.Run drives the async check until it completes and returns its result.
            Assert.That(Frames.Run(async () => await AppUpdator.Instance.CheckUpdateAsync()), Is.EqualTo(UpdateCheckResult.Failed));

            Release("2.0.0.0");
            ServerSetup.Invoke(UpdateCommand.CheckUpdateCommand());
            // A newer version shows the dialog with its first toggle on and the second label
            // ending in 2.0.0.0.
            Assert.That((model.Visible, model.ToggleOne.IsOn, model.SecondLabelText.Text), Is.EqualTo((true, true, StringTable.GetString157() + "2.0.0.0")));

            // ButtonTwo starts the download; when it finishes, the third toggle is on and the file
            // at InstallerPath holds the served bytes.
            ServerSetup.Invoke(model.ButtonTwo.ButtonClickedCommand());
            var path = AppUpdator.Instance.InstallerPath;
            Assert.That(model.ToggleThree.IsOn, Is.True);
            Assert.That(File.ReadAllBytes(path), Is.EqualTo(installer));

            // A download stopped halfway (its .part left behind) goes on from where it stopped.
            File.WriteAllBytes(path + ".part", installer[..150_000]);
            // With only the first 150 000 bytes in the .part file, the download asks for Range
            // bytes=150000- and the server answers 206.
            File.Delete(path);
            ServerSetup.Invoke(model.ButtonTwo.ButtonClickedCommand());
            Assert.That(File.ReadAllBytes(path), Is.EqualTo(installer));
            Assert.That(setup.Servers.Requests, Has.Some.EndsWith("[Range bytes=150000-] -> 206"));

            // A file that does not match the manifest's hash is not kept, and the error is shown.
            File.Delete(path);
            // Flipping one bit changes the served file's hash while the manifest keeps the old
            // one, so the downloaded file fails verification.
            installer[0] ^= 1;
            File.WriteAllBytes(served, installer);
            Assert.That(ServerSetup.Invoke(model.ButtonTwo.ButtonClickedCommand()), Is.EqualTo(new[] { StringTable.GetString150() }));
            Assert.That(File.Exists(path), Is.False);

            // The launch, the last step, checks the space and the hash again, then starts the
            // installer; this system has no way to start a Windows installer, so the error shows.
            installer[0] ^= 1;
            // Restoring the bit makes the served file match the manifest again, so the download
            // ends with no error.
            File.WriteAllBytes(served, installer);
            Assert.That(ServerSetup.Invoke(model.ButtonTwo.ButtonClickedCommand()), Is.Empty);
            Assert.That(Sha256(path), Is.EqualTo(Sha256(served)));
            Assert.That(ServerSetup.Invoke(model.ButtonFive.ButtonClickedCommand()), Is.EqualTo(new[] { StringTable.GetString150() }));

            // Once up to date, the downloaded files are removed.
            Release("1.0.0.0");
            ServerSetup.Invoke(UpdateCommand.CheckUpdateCommand());
            Assert.That(Directory.Exists(Path.GetDirectoryName(path)), Is.False);
            Assert.That(setup.Servers.Requests, Has.Some.StartsWith("GET /products/sellafen-ortho/channels/stable/windows/x64/latest.json"));
        }

        [Test]
        public void PmsRecordsAreKeptOfflineInTheLocalDatabase()
        {
            using var setup = new ServerSetup(Pms);
            // Fetches the organizations with their patients; each pair is an organization and its
            // patient list.
            var (result, organizations) = Frames.Run(async () => await SingletonBase<TalmeroPMSApiManager>.Instance.GetPatientsAsync());
            Assert.That(result, Is.EqualTo(PMSRestResult.Success));

            // A new database under the fixture's root; the factory lists the four record types it
            // stores.
            var db = new AppLocalDB(Path.Combine(setup.Root, "db"), "SellafenOrtho.db", () => new List<Type>
                { typeof(PMSLocalOrganizationInfo), typeof(PMSLocalPatientInfo), typeof(PMSLocalCaseInfo), typeof(PMSLocalFileInfo) });
            // Initialize runs before any insert.
            db.Initialize();
            foreach (var (organization, patients) in organizations)
            {
                var localOrganization = new PMSLocalOrganizationInfo();
                localOrganization.CopyFrom(organization);
                Assert.That(db.InsertData(localOrganization), Is.True);
                foreach (var patient in patients)
                {
                    // Each child record takes its parent's ID after the parent has been inserted,
                    // so parents go in before their children.
                    var localPatient = new PMSLocalPatientInfo { OrgID = localOrganization.ID };
                    localPatient.UpdateFromServerInfo(patient);
                    Assert.That(db.InsertData(localPatient), Is.True);
                    foreach (var @case in patient.Cases)
                    {
                        var localCase = new PMSLocalCaseInfo { PatientID = localPatient.ID };
                        localCase.UpdateFromServer(@case);
                        Assert.That(db.InsertData(localCase), Is.True);
                        foreach (var file in @case.Files)
                        {
                            var localFile = new PMSLocalFileInfo { CaseID = localCase.ID };
                            localFile.UpdateFromServer(file);
                            Assert.That(db.InsertData(localFile), Is.True);
                        }
                    }
                }
            }

            // One case is stored; FillFilesFromDB loads its files by CaseID before Files is read.
            var stored = db.ReadAll<PMSLocalCaseInfo>().Single();
            stored.FillFilesFromDB();
            Assert.That((stored.PatientServerID, stored.CaseServerID, stored.Note), Is.EqualTo(("p1", "c1", "aligners")));
            Assert.That(stored.Files.Select(f => (f.FileName, f.FileType, f.FileHash)),
                Is.EqualTo(new[] { (StringTable.GetString32(), "Working", Sha256(setup.PmsWorkingFile)) }));
            Assert.That(db.ReadAll<PMSLocalPatientInfo>().Single().SerialNumber, Is.EqualTo("S-1"));
        }
    }
}
