using Cysharp.Threading.Tasks;
using Talmero.Core;
using System.IO;
using System.Runtime.InteropServices;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Talmero.App
{
    public class TalmeroSplash : MonoBehaviour
    {
        public const int SplashWidth = 750;
        public const int SplashHeight = 500;

        /// <summary>
        /// Static, so one value is shared by every instance and lasts across scene loads in the
        /// same process.
        /// </summary>
        public static bool useSplash = true;

        [SerializeField] private TextMeshProUGUI _titleText;
        [SerializeField] private TextMeshProUGUI _copyrightText;

        [SerializeField] private string _nextScene;
        [SerializeField] private string _appName = "Sellafen App";
        [SerializeField] private int _versionSize = 20;
        [SerializeField] private string _versionStr = "0.0.0";
        [SerializeField, TextArea]
        private string _copyright = "Copyright(c) 2026 Sellafen Talmero Inc. All rights reserved.";

        // --- 윈도우/레지스트리/사이즈 계산 ---
        private const uint WS_OVERLAPPEDWINDOW = 0x00CF0000;

        [DllImport("user32.dll")]
        private static extern bool AdjustWindowRectExForDpi(ref WinMonitorUtil.RECT lpRect, uint dwStyle, bool bMenu, uint dwExStyle, uint dpi);

        // Unity 세션 키들과 동일한 이름
        const string kSessionPosX = "Screenmanager Window Position X";
        const string kSessionPosY = "Screenmanager Window Position Y";
        const string kSessionW = "Screenmanager Resolution Width";
        const string kSessionH = "Screenmanager Resolution Height";
        const string kSessionWinW = "Screenmanager Resolution Window Width";
        const string kSessionWinH = "Screenmanager Resolution Window Height";
        const string kSessionFS = "Screenmanager Fullscreen mode";
        /// <summary>
        /// Compares only the file name without extension, case-sensitively; for example
        /// "Assets/Scenes/Main.unity" matches "Main" but not "main".
        /// </summary>
        bool IsSceneInBuild(string sceneName)
        {
            for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
            {
                if (Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i)) == sceneName)
                    return true;
            }
            return false;
        }


        private void UpdateText()
        {
            _copyrightText.text = _copyright;
            // With an empty version the title is the bare app name; otherwise the version is
            // appended in a rich-text size tag, for example "App <size=20>v1.2.3</size>".
            if (string.IsNullOrEmpty(_versionStr))
            {
                _titleText.text = _appName;
                return;
            }
            _titleText.text = $"{_appName} <size={_versionSize}>{_versionStr}</size>";
        }
        private void SetVersion(string versionStr)
        {
            _versionStr = versionStr;
            UpdateText();
        }

        public void UpdateCopyright()
        {
            _copyrightText.text = _copyright;
        }

        /// <summary>
        /// Does nothing in the editor. In a player it computes the splash size and position and
        /// saves them at once with PlayerPrefs.Save.
        /// </summary>
        public static void PinStartupWindowState()         // '한 번만' 실행해서 Unity가 읽도록 함
        {
            if (Application.isEditor)
                return;

            // -screen-fullscreen 안 줬더라도 '창 스플래시'는 창모드로 시작
            int scrW = SplashWidth;
            int scrH = SplashHeight;
            // 네이티브 창 프레임 보정(타이틀바/테두리)
            var hWnd = (AppWindowManager.Handler as WindowHandler)?.WindowID ?? System.IntPtr.Zero;
            // When the work area cannot be obtained, only the size and fullscreen keys below are
            // written, and the position keys keep their previous values.
            if (WinMonitorUtil.TryGetWorkAreaAndDpi(hWnd, out var workArea))
            {
                int borderX = 0, borderY = 0;
                try
                {
                    // The rect starts as the desired client area at the origin;
                    // AdjustWindowRectExForDpi grows it outward by the title bar and borders.
                    var rect = new WinMonitorUtil.RECT { right = SplashWidth, bottom = SplashHeight };

                    // 96 times the DPI scale gives the monitor DPI, for example a scale of 1.5
                    // gives 144.
                    if (AdjustWindowRectExForDpi(ref rect, WS_OVERLAPPEDWINDOW, false, 0, (uint)(96 * workArea.DpiScale)))
                    {
                        // The frame overhang is subtracted so the outer window, not the client
                        // area, is 750x500. For example a result of left -8, top -31, right 758,
                        // bottom 508 gives outer 766x539, so scrW = 750 - 16 = 734 and scrH = 500
                        // - 39 = 461; both are floored at 100.
                        scrW = System.Math.Max(100, SplashWidth - ((rect.right - rect.left) - SplashWidth));
                        scrH = System.Math.Max(100, SplashHeight - ((rect.bottom - rect.top) - SplashHeight));

                        // The left border width, 8 in that example, is used below to shift the
                        // saved X position.
                        borderX = -rect.left;
                    }
                }
                catch (System.Exception) { }

                int areaW = workArea.Work.right - workArea.Work.left;
                int areaH = workArea.Work.bottom - workArea.Work.top;

                // Centres the 750-wide window in the work area and adds borderX minus one (never
                // negative); with a 1920-wide area at left 0 and borderX 8 that is 585 + 7 = 592.
                PlayerPrefs.SetInt(kSessionPosX, workArea.Work.left + ((areaW - SplashWidth) / 2) + System.Math.Max(0, borderX - 1));
                PlayerPrefs.SetInt(kSessionPosY, workArea.Work.top + ((areaH - SplashHeight) / 2));
            }

            // Unity가 참조하는 listed 키 4개 고정
            PlayerPrefs.SetInt(kSessionW, scrW);
            PlayerPrefs.SetInt(kSessionH, scrH);
            PlayerPrefs.SetInt(kSessionWinW, scrW);
            PlayerPrefs.SetInt(kSessionWinH, scrH);

            // The fullscreen-mode key is always written as Windowed, whatever the current mode.
            PlayerPrefs.SetInt(kSessionFS, (int)FullScreenMode.Windowed);
            PlayerPrefs.Save();
        }
        public void ShowHide(bool show)
        {
            if (show) Show();
            else Hide();
        }
        /// <summary>
        /// Does nothing when useSplash is false, so SplashStart is only called while the splash is
        /// enabled.
        /// </summary>
        public void Show()
        {
            if (useSplash == false)
                return;
            this.gameObject.SetActive(true);
            AppWindowManager.SplashStart(SplashWidth, SplashHeight);
            TalmeroDebug.Log("Splash screen activated and centered.");
        }

        /// <summary>
        /// Returns early when the panel is already inactive, so SplashEnd is not called twice for
        /// one Show.
        /// </summary>
        public void Hide()
        {
            if (this.gameObject.activeSelf == false)
                return;
            this.gameObject.SetActive(false);
            AppWindowManager.SplashEnd();
            TalmeroDebug.Log("Splash screen deactivated.");
        }

        /// <summary>
        /// Unlike Hide, waits a frame after deactivating and leaves fullscreen first, so SplashEnd
        /// runs after the window has returned to windowed mode.
        /// </summary>
        public async UniTask HideSmooth()
        {
            if (this.gameObject.activeSelf == false)
                return;
            this.gameObject.SetActive(false);
            await UniTask.NextFrame(); // 한 프레임 렌더링 대기

            if (Screen.fullScreen)
            {
                Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, FullScreenMode.Windowed);

                // Waits at most 10 frames for the mode change to take effect; if it has not,
                // SplashEnd is called anyway.
                for (int i = 0; i < 10 && Screen.fullScreen; i++)
                    await UniTask.NextFrame();
            }
            AppWindowManager.SplashEnd();
            TalmeroDebug.Log("Splash screen hidden and window restored.");
        }
        /// <summary>
        /// Declared async void, so the scene load runs after Awake returns and any exception from
        /// it is not seen by a caller.
        /// </summary>
        async private void Awake()
        {
            string versionStr = $"v{TalmeroAppInfo.MajorVersion}.{TalmeroAppInfo.MinorVersion}.{TalmeroAppInfo.PatchVersion}";

            // With the splash disabled the panel is deactivated here, so the Hide call below
            // returns at its activeSelf check without calling SplashEnd.
            if (!useSplash)
            {
                gameObject.SetActive(false);
            }

            // The version string is built from TalmeroAppInfo, for example "v1.2.3", and replaces
            // the serialized _versionStr.
            this.SetVersion(versionStr);   // 1.0.0처럼 문자열 전달
            this.UpdateCopyright();
            // An empty _nextScene means no scene is loaded and the splash stays as set above.
            if (!string.IsNullOrEmpty(_nextScene))
            {
                if (IsSceneInBuild(_nextScene))
                {
                    if (useSplash)
                    {
                        this.Show();
                    }
                    else
                    {
                        this.Hide();
                    }

                    // Only reached when the name is in the build list, so an unknown name logs an
                    // error instead of failing in LoadSceneAsync.
                    await SceneManager.LoadSceneAsync(_nextScene);
                }
                else
                {
                    TalmeroDebug.LogError($"Next scene '{_nextScene}' is not valid.");
                }
            }
        }
    }
}
