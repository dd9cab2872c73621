/*
 * Checks the two fixed mappings of TalmeroButtonTheme: each transition policy maps to its Unity
 * transition, and base navigation is Explicit.
 */
using NUnit.Framework;

namespace Talmero.App.Tests
{
    public class ButtonThemeTests
    {
        [Test]
        public void ToUnityMapsEveryPolicy()
        {
            Assert.That(TalmeroButtonTheme.ToUnity(TalmeroTransition.Color), Is.EqualTo(UnityEngine.UI.Selectable.Transition.ColorTint));
            Assert.That(TalmeroButtonTheme.ToUnity(TalmeroTransition.Sprite), Is.EqualTo(UnityEngine.UI.Selectable.Transition.SpriteSwap));
            // None reaches the default arm of the switch, which yields Transition.None.
            Assert.That(TalmeroButtonTheme.ToUnity(TalmeroTransition.None), Is.EqualTo(UnityEngine.UI.Selectable.Transition.None));
        }

        [Test]
        public void BaseNavigationIsExplicit()
        {
            Assert.That(TalmeroButtonTheme.BaseNavigation, Is.EqualTo(UnityEngine.UI.Navigation.Mode.Explicit));
        }
    }
}
