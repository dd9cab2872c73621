using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using Talmero.IData;
using Talmero.Servers;
using UnityEngine;
using StringTables;

namespace Talmero.Tests.Data
{
    /// <summary>
    /// The local servers on a free port of this machine, with a data folder holding one PMS patient
    /// (p1, case c1) and one OMS prescription (rx1), each with the sample case as its working file;
    /// and the program joined to them as AppEntryPoint.Awake joins it, pointed at them by the
    /// serverBase setting. The parts that join once per run (input, mesh engine, view models) are
    /// joined by ProgramSetup; the case it opened is closed here and opened again on Dispose.
    /// </summary>
    public sealed class ServerSetup : IDisposable
    {
        public const string Email = "doctor@clinic.test", Password = "secret", ExchangeCode = "code-1";

        public readonly string Root, Data;
        public readonly LocalServers Servers;
        private readonly string _reopen;

        public string PmsWorkingFile => Path.Combine(Data, "pms", "patients", "p1", "cases", "c1", "files", "Working", StringTable.GetString32());

        public string OmsPrescription => Path.Combine(Data, "oms", "prescriptions", "rx1.json");

        /// <param name="settings">Launch-URL settings, e.g. "apiVariant=PMS&amp;patientId=p1".</param>
        public ServerSetup(string settings, int accessTokenSeconds = 3600)
        {
            Logic.ProgramSetup.Run();
            _reopen = $"apiVariant={ApiSettings.ApiVariant()}&standardApiName={ApiSettings.StandardApiName()}&targetFile={ApiSettings.ManualTargetFile()}";
            CloseCase();

            Root = Directory.CreateTempSubdirectory("talmero-data").FullName;
            Data = Path.Combine(Root, "server");
            Directory.CreateDirectory(Data);
            File.WriteAllText(Path.Combine(Data, "accounts.json"), new JObject
            {
                ["pms"] = new JArray(new JObject { ["email"] = Email, ["password"] = Password, ["name"] = "Dr. Park" }),
                ["oms"] = new JObject { ["exchangeCodes"] = new JArray(ExchangeCode) },
                ["accessTokenSeconds"] = accessTokenSeconds,
            }.ToString());
            Write("pms/patients/p1/patient.json", new JObject { ["serialNumber"] = "S-1", ["name"] = "Kim", ["gender"] = "F", ["birthdate"] = "1990-05-01T00:00:00+00:00", ["organizationId"] = "org1", ["organizationName"] = "Clinic" });
            Write("pms/patients/p1/cases/c1/case.json", new JObject { ["note"] = "aligners", ["treatmentDate"] = "2024-01-02T00:00:00+00:00" });
            Write("oms/prescriptions/rx1.json", new JObject
            {
                ["clinicalNote"] = "crowding",
                ["patient"] = new JObject { ["organizationId"] = "org1", ["id"] = "pt1", ["chartNumber"] = "C-7", ["name"] = "Lee", ["gender"] = "M", ["birthDate"] = "1985-02-03" },
                ["files"] = new JArray(new JObject { ["id"] = "f1", ["fileType"] = StringTable.GetString31() }),
            });
            Directory.CreateDirectory(Path.GetDirectoryName(PmsWorkingFile));
            SampleCase.WriteFile(Path.Combine(Root, "case"), PmsWorkingFile);
            Directory.CreateDirectory(Path.Combine(Data, "oms", "files", "f1"));
            File.Copy(PmsWorkingFile, Path.Combine(Data, "oms", "files", "f1", "case.wk"));

            Servers = Logic.ProgramSetup.StartServers(Data);

            // AppEntryPoint: the settings, networking, the API managers' config and sign-in.
            ApiSettings.InitializeConfig($"talmero://open?serverBase={Servers.App.Urls.First()}&mock=false&beta=false&targetFile=&{settings}");
            TalmeroNetworking.SetNetworking(new TalmeroUnityNetworking());
            SingletonBase<TalmeroPMSApiManager>.Instance.InjectAPIConfigFunc(SingletonBase<AppData>.Instance.GetPmsApiConfig);
            SingletonBase<TalmeroPMSApiManager>.Instance.InjectLoginInfoFunc(SingletonBase<AppData>.Instance.GetPmsLoginInfo);
            SingletonBase<TalmeroOMSApiManager>.Instance.InjectAPIConfigFunc(SingletonBase<AppData>.Instance.GetOmsApiConfig);
            SingletonBase<TalmeroOMSApiManager>.Instance.InjectLoginInfoFunc(SingletonBase<AppData>.Instance.GetOmsLoginInfo);
            var pms = SingletonBase<AppData>.Instance.GetPmsLoginInfo();
            (pms.email, pms.password, pms.accessToken, pms.refreshToken) = (ApiSettings.GetMockEmail(), ApiSettings.GetMockPassword(), null, null);
            var oms = SingletonBase<AppData>.Instance.GetOmsLoginInfo();
            (oms.exchangeCode, oms.accessToken, oms.refreshToken) = (ApiSettings.GetEmbeddedExchangeCode(), null, null);
            // Fresh handlers for each setup: some keep state between commands (the update's
            // check and download, the plan edit), which a test before may have left behind.
            CommandHandlerRegistry.RegisterDefaultCommandHandlers();
        }

        /// <summary>
        /// The import the start runs (FlagCommand).
        /// </summary>
        public OrthoSession Import()
        {
            Invoke(new FlagCommand(true));
            return Logic.ProgramSetup.Session;
        }

        /// <summary>
        /// Runs a command to its end as ProgramSetup.Invoke does, with time for the servers.
        /// </summary>
        public static List<string> Invoke(ICommand command) => Logic.ProgramSetup.Invoke(command, 60000);

        /// <summary>
        /// A file in the open case's work folder (beside its lock file).
        /// </summary>
        public static string WorkFile(string name) => Directory.GetFiles(SingletonBase<AppData>.Instance.AppPaths.BaseDirectory, StringTable.GetString110(), SearchOption.AllDirectories)
            .Select(Path.GetDirectoryName).Where(dir => Path.GetFileName(dir) == ApiNames.CurrentApiName).Select(dir => Path.Combine(dir, name)).Single();

        public void Write(string path, JToken json)
        {
            path = Path.Combine(Data, path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json.ToString());
        }

        private static void CloseCase()
        {
            var sessions = SingletonBase<OrthoSessionManager>.Instance;
            while (!sessions.IsEmpty)
            {
                var session = sessions.GetFirst();
                foreach (var plan in session.Data.treatmentData.PlanList) Logic.ProgramSetup.Plans.RemovePlan(plan);
                sessions.RemoveSession(session);
            }
        }

        public void Dispose()
        {
            CloseCase();
            Servers.App.StopAsync().GetAwaiter().GetResult();
            Directory.Delete(Root, true);
            ApiSettings.InitializeConfig("talmero://open?" + _reopen);
            Invoke(new FlagCommand(true));
        }
    }
}
