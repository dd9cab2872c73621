/*
 * Wires a test key mapper through the input initializer and the static TalmeroInput router. A
 * saved string map rebinds one function, Initialize loads the map and leaves the settings file in
 * its folder, and LinkToInputSystem attaches a fake device. Key events reach the callback as
 * function indices only while the handler is active. The order used here is register the handler,
 * initialize, link, set the actions, then activate, and Unlink detaches the device at the end; the
 * checks depend on that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;
using Talmero.Core;

namespace Talmero.Tests.Core
{
    /// <summary>
    /// Key mapping from a device event to a handler's function key, through TalmeroInputInitializer
    /// and TalmeroInput as the program joins them.
    /// </summary>
    public class CoreInputTests
    {
        /// <summary>
        /// The functions the mapper binds; their order gives the indices the callback receives (Top
        /// 0, Bottom 1) and matches the default table below by position.
        /// </summary>
        private enum ViewKey { Top, Bottom }

        private class ViewKeyMapper : BaseKeyMapper<ViewKey>
        {
            /// <summary>
            /// Default bindings by position: F1 for Top and F2 for Bottom. GetStringMapper turns
            /// them into the name-to-key strings edited in the test.
            /// </summary>
            public override TalmeroKeyCode[] GetDefaultKeyCodeTable() => new[] { TalmeroKeyCode.F1, TalmeroKeyCode.F2 };
        }

        private class Device : ITalmeroInput
        {
            public event Action<TalmeroKeyCode, TalmeroInputStatus> keyEvents;
            public event Action<TalmeroMouseButton, TalmeroInputStatus, Vector2i> mouseButtonEvents;
            public event Action<Vector2i, Vector2i> mouseMoveEvents;
            public event Action<Vector2f, Vector2i> mouseWheelEvents;
            public bool MouseOverUI => false;
            public Vector2i MousePosition => default;
            public void Press(TalmeroKeyCode key) => keyEvents?.Invoke(key, TalmeroInputStatus.Down);
        }

        [Test]
        public void SavedKeyMapRoutesAKeyToItsFunction()
        {
            // A fresh folder for each run, so a settings file from an earlier run cannot be read
            // here; it is deleted after the file check.
            var dir = Path.Combine(Path.GetTempPath(), "talmero-input-" + Guid.NewGuid());
            var setting = new InputKeySetting { directoryPath = dir };
            // The saved map moves Bottom from F2 to B.
            setting.keyData = new Dictionary<string, Dictionary<string, string>>
            {
                ["Test.View"] = new ViewKeyMapper().GetStringMapper(),
            };
            // With Bottom moved to B, F2 is bound to nothing, so pressing F2 below must produce no
            // call.
            setting.keyData["Test.View"]["Bottom"] = "B";

            TalmeroInputInitializer.AddInputHandler<ViewKeyMapper>("Test.View");
            TalmeroInputInitializer.Initialize(setting);
            var device = new Device();
            TalmeroInput.LinkToInputSystem(device);
            var pressed = new List<(int key, TalmeroInputStatus status)>();
            // Only the key callback is given; the three mouse callbacks are null.
            TalmeroInput.SetInputActions("Test.View", (key, status) => pressed.Add((key, status)), null, null, null);
            TalmeroInput.ActivateInputHandler("Test.View");

            // Expected: F1 gives Top, F2 gives nothing and B gives Bottom; the F1 after
            // deactivation gives nothing, so there are two calls in all.
            device.Press(TalmeroKeyCode.F1);
            device.Press(TalmeroKeyCode.F2);
            device.Press(TalmeroKeyCode.B);
            TalmeroInput.DeactivateInputHandler("Test.View");
            device.Press(TalmeroKeyCode.F1);
            TalmeroInput.Unlink();

            Assert.That(pressed, Is.EqualTo(new[] { ((int)ViewKey.Top, TalmeroInputStatus.Down), ((int)ViewKey.Bottom, TalmeroInputStatus.Down) }));
            Assert.That(File.Exists(Path.Combine(dir, "InputKeySetting.json")), Is.True);
            Directory.Delete(dir, true);

            // Functions bound to no key answer no key, which is what an unlisted mouse button reads as.
            var unbound = new ViewKeyMapper();
            // A map that binds every function to None is accepted, and a lookup of the None key
            // then returns -1, the result for no function.
            Assert.That(unbound.LoadFromStringMapper(new Dictionary<string, string> { ["Top"] = "None", ["Bottom"] = "None" }), Is.True);
            Assert.That(unbound.GetFunctionKey(TalmeroKeyCode.None), Is.EqualTo(-1));
        }
    }
}
