using UnityEngine;

namespace Talmero.App
{
    public static class AppWindowManager
    {
        private static IWindowHandler _instance;

        public static IWindowHandler Handler
        {
            get
            {
                if (_instance != null) return _instance;

#if UNITY_STANDALONE_WIN && !UNITY_EDITOR
                _instance = new WindowHandler();
#else
                _instance = new NullWindowHandler();
#endif
                return _instance;
            }
        }

        public static void SplashStart(int width, int height) => Handler.SplashStart(width, height);
        public static void SplashEnd() => Handler.SplashEnd();
        public static void MaximizeWindow() => Handler.MaximizeWindow();
        public static void MinimizeWindow() => Handler.MinimizeWindow();
        public static void EnableBorder() => Handler.EnableBorder();
        public static void DisableBorder() => Handler.DisableBorder();
        public static void FullScreen() => Handler.FullScreen();
        public static WindowRect GetWindowRect() => Handler.GetWindowRect();
        public static void Show() => Handler.Show();
        public static void Hide() => Handler.Hide();
        public static void EnableColorKeyTransparency(Color32 keyColor) => Handler.EnableColorKeyTransparency(keyColor);
        public static void DisableColorKeyTransparency() => Handler.DisableColorKeyTransparency();
        public static void SetRoundedCorners(int radius) => Handler.SetRoundedCorners(radius);
        public static void ClearRoundedCorners() => Handler.ClearRoundedCorners();
        public static void SetMinimumSize(int width, int height) => Handler.SetMinimumSize(width, height);
    }

    internal class NullWindowHandler : IWindowHandler
    {
        public void SplashStart(int width, int height) { }
        public void SplashEnd() { }
        public void MaximizeWindow() { }
        public void MinimizeWindow() { }
        public void EnableBorder() { }
        public void DisableBorder() { }
        public void FullScreen() { }
        public WindowRect GetWindowRect() => default;
        public void Show() { }
        public void Hide() { }
        public void EnableColorKeyTransparency(Color32 keyColor) { }
        public void DisableColorKeyTransparency() { }
        public void SetRoundedCorners(int radius) { }
        public void SetMinimumSize(int width, int height) { }
        public void ClearRoundedCorners() { }
    }

    public struct WindowRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;

        public int Width => right - left;
        public int Height => bottom - top;
    }
}
