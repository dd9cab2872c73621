/*
 * Contract for controlling a native app window, covering splash sizing, maximize, minimize, full
 * screen, visibility, size queries and paired enable/disable calls for borders, color-key
 * transparency and rounded corners.
 */
using UnityEngine;

namespace Talmero.App
{
    public interface IWindowHandler
    {
        void SplashStart(int width, int height);
        void SplashEnd();
        void MaximizeWindow();
        void MinimizeWindow();
        void EnableBorder();
        void DisableBorder();
        void FullScreen();
        WindowRect GetWindowRect();
        void EnableColorKeyTransparency(Color32 keyColor);
        void DisableColorKeyTransparency();
        void Show();
        void Hide();
        void SetRoundedCorners(int radius);
        void ClearRoundedCorners();
        void SetMinimumSize(int width, int height);
    }
}
