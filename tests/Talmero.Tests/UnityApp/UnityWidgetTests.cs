/*
 * Exercises the Unity layer by building scenes in code. It covers canvases switched by name and
 * given theme and locale, mouse-driven camera control, key and mouse presses turned into handler
 * events, message boxes, and a plan-list view set up from the settings file. Each created
 * GameObject is recorded and destroyed after the test, with one frame stepped so the destruction
 * takes effect. Private fields that a scene would serialize are filled through Fields.Set before
 * the objects are used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cysharp.Threading.Tasks;
using NUnit.Framework;
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

namespace Talmero.Tests.UnityApp
{
    /// <summary>
    /// Part 009's Unity layer on the engine stand-in: canvases, theme and locale, camera control,
    /// the input system and message boxes.
    /// </summary>
    public class UnityWidgetTests
    {
        /// <summary>
        /// A main canvas whose name is settable, so one class serves both MainFrame and Empty;
        /// start and stop report 1 and initialization finishes at once.
        /// </summary>
        private class Main : MainCanvas<CanvasName>
        {
            public CanvasName Name;
            public override CanvasName CanvasName => Name;
            protected override UniTask<int> CanvasStartImpl() => UniTask.FromResult(1);
            protected override UniTask<int> CanvasStopImpl() => UniTask.FromResult(1);
            protected override UniTask CanvasInitializeImpl() => UniTask.CompletedTask;
        }

        /// <summary>
        /// The one extra canvas, always named MessageBox.
        /// </summary>
        private class Extra : ExtraCanvas<CanvasName>
        {
            public override CanvasName CanvasName => CanvasName.MessageBox;
            protected override UniTask<int> CanvasStartImpl() => UniTask.FromResult(1);
            protected override UniTask<int> CanvasStopImpl() => UniTask.FromResult(1);
            protected override UniTask CanvasInitializeImpl() => UniTask.CompletedTask;
        }

        private class Manager : CanvasManager<CanvasName> { }

        /// <summary>
        /// Holds every object made through Make, so the teardown can destroy them all.
        /// </summary>
        private readonly List<GameObject> _objects = new List<GameObject>();

        private T Make<T>(string name) where T : Component
        {
            var go = new GameObject(name);
            _objects.Add(go);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Gives the canvas a child object holding a TalmeroSimpleView as its private content,
        /// which is where theme and locale are later read.
        /// </summary>
        private T Canvas<T>(string name) where T : CanvasBase<CanvasName>
        {
            var canvas = Make<T>(name);
            var content = new GameObject(name + " Content");
            content.transform.SetParent(canvas.transform);
            content.AddComponent<TalmeroSimpleView>();
            Fields.Set(canvas, "_canvas", content);
            return canvas;
        }

        [TearDown]
        public void TearDown()
        {
            foreach (var go in _objects) UnityEngine.Object.Destroy(go);
            _objects.Clear();
            // Unity destroys objects at the end of a frame, so a frame is stepped before the next
            // test.
            Frames.Step();
        }

        [Test]
        public void CanvasesSwitchAndTakeThemeAndLocale()
        {
            var frame = Canvas<Main>("MainFrame");
            frame.Name = CanvasName.MainFrame;
            var empty = Canvas<Main>("Empty");
            empty.Name = CanvasName.Empty;
            var box = Canvas<Extra>("MessageBox");
            var manager = Make<Manager>("Canvases");
            // Fills the manager's private lists as a scene would; Gizmo is in none of them.
            Fields.Set(manager, "_mainCanvasList", new List<MainCanvas<CanvasName>> { frame, empty });
            Fields.Set(manager, "_extraCanvasList", new List<ExtraCanvas<CanvasName>> { box });
            Fields.Set(manager, "_simpleManagedCanvasList", new List<GameObject>());

            Frames.Run(async () =>
            {
                await manager.InitializeUI();
                Assert.That(await TalmeroCanvas<CanvasName>.ChangeCanvas(CanvasName.MainFrame, true), Is.EqualTo(CanvasChangeResult.Success));
                // Asking for the canvas already current reports Same rather than switching again.
                Assert.That(await TalmeroCanvas<CanvasName>.ChangeCanvas(CanvasName.MainFrame, true), Is.EqualTo(CanvasChangeResult.Same));
                Assert.That(await TalmeroCanvas<CanvasName>.ChangeCanvas(CanvasName.Empty, true), Is.EqualTo(CanvasChangeResult.Success));
                // Switching to Empty turns MainFrame off and makes Empty current.
                Assert.That((frame.IsOn, empty.IsOn, TalmeroCanvas<CanvasName>.GetCurrentMainCanvas()), Is.EqualTo((false, true, CanvasName.Empty)));

                // The message box opens and closes as an extra canvas without changing the current
                // main canvas.
                await TalmeroCanvas<CanvasName>.ChangeCanvas(CanvasName.MessageBox, true);
                Assert.That(TalmeroCanvas<CanvasName>.IsCanvasOpened(CanvasName.MessageBox), Is.True);
                await TalmeroCanvas<CanvasName>.ChangeCanvas(CanvasName.MessageBox, false);
                Assert.That(box.IsOn, Is.False);
                // A name with no registered canvas gives InvalidCanvas.
                Assert.That(await TalmeroCanvas<CanvasName>.ChangeCanvas(CanvasName.Gizmo, true), Is.EqualTo(CanvasChangeResult.InvalidCanvas));
            });

            // Adds the locale to the available ones before it is set as the target.
            LocalizationSettings.AvailableLocales.Locales.Add(new Locale { Identifier = new LocaleIdentifier("ko-KR") });
            manager.SetTargetTheme(TalmeroTheme.Light, true, false);
            manager.SetTargetLocale("ko-KR", true, false);
            // The extra canvas's content view carries the applied theme and locale.
            var view = box.Canvas.GetComponent<TalmeroSimpleView>();
            Assert.That((view.CurrentTheme, view.CurrentLocale, manager.TargetLocale), Is.EqualTo((TalmeroTheme.Light, "ko-KR", "ko-KR")));
        }

        [Test]
        public void CameraOrbitsPansAndZoomsFromTheMouse()
        {
            Make<EventSystem>("EventSystem");
            var input = Make<TalmeroUnityInputSystem>("Input");
            var camera = Make<Camera>("Camera");
            // An orthographic size of 20 lets the zoom show as a smaller size.
            camera.orthographic = true;
            camera.orthographicSize = 20;
            var orbit = camera.gameObject.AddComponent<CameraOrbitZoom>();
            Fields.Set(orbit, "_inputSystem", input);
            Fields.Set(orbit, "_childCamera", new List<Camera>());
            var center = new Vector2(Screen.width / 2f, Screen.height / 2f);
            // The mouse stays at the screen's centre between drags, over the camera.
            Input.SimulateMousePosition(center);
            Frames.Step(3);
            // Frames with the mouse over the camera and no wheel input leave the zoom alone.
            int zoomEvents = 0;
            orbit.onCameraZoomModified += _ => zoomEvents++;
            Frames.Step(5);
            Assert.That(zoomEvents, Is.EqualTo(0));

            // Button down, move, then button up with the mouse back at the centre, two frames
            // each, so the movement lands while the button is held.
            void Drag(KeyCode button, Vector2 by)
            {
                Input.SimulateKeyDown(button);
                Frames.Step(2);
                Input.SimulateMousePosition(center + by);
                Frames.Step(2);
                Input.SimulateKeyUp(button);
                Input.SimulateMousePosition(center);
                Frames.Step(2);
            }

            var rotation = camera.transform.rotation;
            // A 40-pixel right-button drag turns the camera's forward direction by 16 degrees,
            // within half a degree.
            Drag(KeyCode.Mouse1, new Vector2(40, 0));
            Assert.That(Vector3.Angle(rotation * Vector3.forward, camera.transform.forward), Is.EqualTo(16).Within(0.5));

            var position = camera.transform.position;
            // A middle-button drag pans, moving the camera by more than 0.1.
            Drag(KeyCode.Mouse2, new Vector2(0, 100));
            Assert.That(Vector3.Distance(position, camera.transform.position), Is.GreaterThan(0.1));

            // One wheel step up, with 30 frames for the zoom to settle, shrinks the size below 20.
            Input.SimulateScroll(new Vector2(0, 1));
            Frames.Step(30);
            Assert.That(camera.orthographicSize, Is.LessThan(20));
        }

        private enum Keys { Next, Pick }

        private class KeysMapper : BaseKeyMapper<Keys>
        {
            /// <summary>
            /// The table's order matches the enum's, so F1 stands for Next and Mouse0 for Pick.
            /// </summary>
            public override TalmeroKeyCode[] GetDefaultKeyCodeTable() => new[] { TalmeroKeyCode.F1, TalmeroKeyCode.Mouse0 };
        }

        [Test]
        public void InputSystemTurnsPressesIntoHandlerEvents()
        {
            Make<EventSystem>("EventSystem");
            var input = Make<TalmeroUnityInputSystem>("Input");
            TalmeroInput.LinkToInputSystem(input);
            TalmeroInputInitializer.AddInputHandler<KeysMapper>("Test.Widgets");
            // A folder that does not exist yet, so no key settings saved elsewhere are read.
            TalmeroInputInitializer.Initialize(new InputKeySetting { directoryPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "talmero-keys-" + Guid.NewGuid()) });
            var events = new List<string>();
            // Key and mouse callbacks both cast the index back to Keys, so the log shows names.
            TalmeroInput.SetInputActions("Test.Widgets", (key, status) => events.Add($"{(Keys)key} {status}"),
                (button, status, _) => events.Add($"{(Keys)button} {status}"), null, null);
            TalmeroInput.ActivateInputHandler("Test.Widgets");
            Frames.Step(2);

            Input.SimulateKeyDown(KeyCode.F1);
            Frames.Step(2);
            Input.SimulateKeyUp(KeyCode.F1);
            Input.SimulateKeyDown(KeyCode.Mouse0);
            Frames.Step();
            Input.SimulateKeyUp(KeyCode.Mouse0);
            Frames.Step();
            TalmeroInput.DeactivateInputHandler("Test.Widgets");
            TalmeroInput.Unlink();
            input.StopInput();

            // Each press reports down, held and up in order, the key before the mouse button.
            Assert.That(events, Is.EqualTo(new[] { "Next Down", "Next Held", "Next Up", "Pick Down", "Pick Held", "Pick Up" }));
        }

        [Test]
        public void MessageBoxIsShownAndAnswered()
        {
            // An open box lets only the handler named "Empty" take input; the program registers it.
            Logic.ProgramSetup.Run();
            var vm = SingletonBase<ViewModelManager>.Instance.FindOrRegisterViewModel<MessageBoxVM>();

            var answer = Frames.Run(async () =>
            {
                var box = MessageBoxFactory.CreateResultMessageBox();
                box.SetInformation("Delete the plan?");
                // The result task is taken before the click, so the answer is not missed.
                var result = box.WaitForResult();
                var item = vm.BoxItems.Single();
                Assert.That(item.messageText.Text, Is.EqualTo("Delete the plan?"));
                // One frame passes so the box is shown before it is answered.
                await UniTask.NextFrame();
                // The second button, as the box's button view sends its click.
                await CommandInvoker.InvokeCommand(item.button2.ButtonClickedCommand());
                return await result;
            });

            // The second button answers 2, and closing the box removes its item and releases the
            // input restriction.
            Assert.That(answer, Is.EqualTo(2));
            Assert.That(vm.BoxItems, Is.Empty);
            Assert.That(TalmeroInput.IsInWhiteList("Empty"), Is.False);
        }

        [Test]
        public void PlanListButtonsFollowTheSwitchesOfTheSettingsFile()
        {
            Logic.ProgramSetup.Run();
            var view = Make<Talmero.App.View.TreatmentPlanHistoryView>("PlanHistory");
            // What the scene would wire: each of the view's controls on an object of its own.
            foreach (var field in view.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => f.IsDefined(typeof(SerializeField))))
            {
                var control = Make<Transform>(field.Name).gameObject;
                Fields.Set(view, field.Name, field.FieldType == typeof(GameObject) ? control : control.AddComponent(field.FieldType));
            }
            var config = SingletonBase<AppData>.Instance.Config;
            var saved = File.ReadAllText(config.GetFilePath());
            // Turns the lab switch on in the settings file and re-reads it, so Bind sees it.
            File.WriteAllText(config.GetFilePath(), saved.Replace("\"labAppeared\": false", "\"labAppeared\": true"));
            config.Read();
            view.Bind(Logic.ProgramSetup.Plans);
            // Restores the file and re-reads it right after Bind, so later tests get the saved
            // settings.
            File.WriteAllText(config.GetFilePath(), saved);
            config.Read();

            // Read before Unbind, showing the state Bind set: the lab edit button shown, the
            // confirm-end button hidden and the plan list in selection.
            var shown = Fields.Get<TalmeroButton>(view, "_labEditBtn").gameObject.activeSelf;
            var confirmShown = Fields.Get<TalmeroButton>(view, "_confirmEndBtn").gameObject.activeSelf;
            view.Unbind(Logic.ProgramSetup.Plans);
            Assert.That((Logic.ProgramSetup.Plans.ActiveButton, shown, confirmShown), Is.EqualTo((ButtonType.Select, true, false)));
        }
    }
}
