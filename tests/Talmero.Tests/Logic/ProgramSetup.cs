using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.App.Render;
using Talmero.Core;
using Talmero.IData;
using Talmero.Servers;
using UnityEngine;

namespace Talmero.Tests.Logic
{
    /// <summary>
    /// Joins the program's parts as AppEntryPoint.Awake does, without the views, and imports the
    /// sample case through the command bus: the OMS variant, pointed at local servers that know no
    /// case, with the case file as the manual target. Done once per test run; the program's parts
    /// are singletons.
    /// </summary>
    public static class ProgramSetup
    {
        private static bool _done;

        public static OrthoSession Session => SingletonBase<OrthoSessionManager>.Instance.GetFirst();

        public static TreatmentPlanListViewModel Plans => SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentPlanListViewModel>();

        public static TreatmentViewModel Header => SingletonBase<ViewModelManager>.Instance.GetViewModel<TreatmentViewModel>();

        public static ViewOptionsViewModel Options => SingletonBase<ViewModelManager>.Instance.GetViewModel<ViewOptionsViewModel>();

        public static void Run()
        {
            if (_done) return;
            _done = true;
            var root = Directory.CreateTempSubdirectory("talmero-program").FullName;
            var caseFile = SampleCase.WriteFile(Path.Combine(root, "case"), Path.Combine(root, "case.wk"));
            MeshWriter.WriteMesh(IData.MeshTests.Tetrahedron(), Path.Combine(Directory.CreateDirectory(Path.Combine(root, StringTables.LazyStringTable.GetLiteral15(), "mesh")).FullName, "Rect_3x2.stl"), true);

            // The servers the program would ask first answer from an empty folder here.
            var servers = StartServers(Path.Combine(root, "server"));
            ApiSettings.InitializeConfig($"talmero://open?apiVariant=OMS&standardApiName=case1&targetFile={caseFile}&serverBase={servers.App.Urls.First()}");
            SingletonBase<AppData>.Instance.Configure(root, root, root);
            // The tests start the mesh engine once (MeshTests.InitializeOnce); the rest of
            // MeshBootstrap.InitializeMesh is the dispatcher context.
            EventDispatcher.SetSynchronizationContext(FrameLoop.MainThreadContext);
            InputSystemSetup.InitializeInputHandlers(new GameObject("input").AddComponent<TalmeroUnityInputSystem>(), SingletonBase<AppData>.Instance.InputSettings);
            SingletonBase<AttachManager>.Instance.SetAttachDirectory(Path.Combine(root, StringTables.LazyStringTable.GetLiteral15()));
            TalmeroPhysicsInjector.Inject();
            // The scene's main camera, which the key edits take their directions from.
            if (SingletonBase<TalmeroCameraManager>.Instance.GetCamera(0) == null)
                SingletonBase<TalmeroCameraManager>.Instance.RegisterCamera(new TalmeroUnityCamera(new GameObject("Camera0").AddComponent<Camera>(), "Camera0"));
            ViewModelRegistration.RegisterAllViewModelsAgain();
            CommandHandlerRegistry.RegisterDefaultCommandHandlers();
            Frames.Run(async () => await CommandInvoker.InvokeCommand(new FlagCommand(true)));
        }

        /// <summary>
        /// The local servers on a free port of this machine, answering from the data folder.
        /// </summary>
        public static LocalServers StartServers(string data)
        {
            var servers = LocalServers.Create(new[] { "--data", data, "--urls", "http://127.0.0.1:0" });
            servers.App.StartAsync().GetAwaiter().GetResult();
            return servers;
        }

        /// <summary>
        /// Runs a command to its end, answering with its first button each message box it shows;
        /// returns the boxes' messages (their string-table keys).
        /// </summary>
        public static List<string> Invoke(ICommand command, int maxFrames = 2000)
        {
            var answered = new List<string>();
            Frames.Run(async () =>
            {
                var run = Run();
                async System.Threading.Tasks.Task Run() => await CommandInvoker.InvokeCommand(command);
                var boxes = SingletonBase<ViewModelManager>.Instance.GetViewModel<MessageBoxVM>();
                while (!run.IsCompleted)
                {
                    if (boxes.BoxItems.Count > 0)
                    {
                        answered.Add(boxes.BoxItems[0].messageText.LocaleKey);
                        await CommandInvoker.InvokeCommand(boxes.BoxItems[0].button1.ButtonClickedCommand());
                    }
                    await UniTask.Yield();
                }
                await run;
            }, maxFrames);
            return answered;
        }

        /// <summary>
        /// Places a "Rect_3x2" attachment of the given source on the tooth at the local position,
        /// unturned and at scale 1.
        /// </summary>
        public static void AddAttachment(ToothId tooth, AttachSource source, Vector3d position) => Invoke(new AttachEditCommand(new AttachAddInfo
        {
            toothId = tooth, attachSource = source, attachName = "Rect_3x2",
            localPosition = position, localRotation = Quaterniond.Identity, localScale = Vector3d.One,
        }));

        /// <summary>
        /// What a click on the control's view sends.
        /// </summary>
        public static void Click(TalmeroButtonVM button) => Invoke(button.ButtonClickedCommand());

        public static void Click(TalmeroToggleVM toggle) => Invoke(toggle.ClickedCommand);
    }
}
