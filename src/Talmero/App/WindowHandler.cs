/*
 * Controls the application's own desktop window through Win32 calls. GetHandle finds and caches
 * the window handle, and most public methods return early in the Unity editor or when no handle is
 * found. Style bits are edited to add or remove the border, to maximize and to make a colour key
 * transparent, and NotifyFrameChanged follows style edits so the new frame takes effect.
 * SplashStart strips the border and centres a sized window in the work area that WinMonitorUtil
 * reports, and SplashEnd restores the border and maximizes. A minimum window size is enforced by
 * swapping the window procedure; the hook state lives in static fields shared by every instance
 * and is put back when the application quits.
 */
using AOT;
using Talmero.App;
using Talmero.Core;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Talmero.App
{
    public class WindowHandler : IWindowHandler
    {
        /// <summary>
        /// Cached handle. Zero means none has been found yet, so GetHandle searches again on each
        /// call until it finds one.
        /// </summary>
        private nint _windowID;
        private const int DWMWA_WINDOW_CORNER_PREFERENCE = 33;
        private const int DWMWCP_DEFAULT = 0;
        private const int DWMWCP_DONOTROUND = 1;
        private const int DWMWCP_ROUND = 2;
        private const int DWMWCP_ROUNDSMALL = 3;

        /// <summary>
        /// Tries four sources in order and keeps the first nonzero one: the process main window
        /// handle, the active window, a visible top-level window of the first process named like
        /// Application.productName, and lastly any UnityWndClass window owned by this process. Once
        /// found, the handle stays cached for the life of this instance.
        /// </summary>
        private nint GetHandle()
        {
            if (_windowID != IntPtr.Zero)
                return _windowID;
            
            _windowID = Process.GetCurrentProcess().MainWindowHandle;

            if (_windowID == 0)
            {
                _windowID = WinAPIHelper.GetActiveWindow();
            }

            if (_windowID == 0)
            {
                // ProcessIdByName returns a window handle, and it matches processes only by name.
                _windowID = ProcessIdByName(Application.productName);
            }

            if (_windowID == 0)
            {
                _windowID = HiddenUnityWindowByPid(Process.GetCurrentProcess().Id);
            }

            return _windowID;
        }

        /// <summary>
        /// Walks the desktop's top-level windows of class UnityWndClass, passing the previous match
        /// back to FindWindowEx so that each call returns the next one. It returns the first window
        /// owned by processId, or zero after the last. Unlike HwndByPid, it checks neither
        /// visibility nor parent, so a hidden window still matches.
        /// </summary>
        internal static nint HiddenUnityWindowByPid(int processId)
        {
            nint desktop = WinAPIHelper.GetDesktopWindow();
            nint child = IntPtr.Zero;

            while (true)
            {
                nint next = WinAPIHelper.FindWindowEx(desktop, child, "UnityWndClass", null);
                if (next == IntPtr.Zero)
                    break; // end of list → not found

                WinAPIHelper.GetWindowThreadProcessId(next, out uint pid);
                if ((int)pid == processId)
                    return next;

                child = next;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Every read goes through GetHandle, so a read made before a handle is cached runs the
        /// full window search.
        /// </summary>
        public nint WindowID
        {
            get
            {
                return GetHandle();
            }
        }

        /// <summary>
        /// Works on the style word at index -16, the same one EnableBorder and DisableBorder edit.
        /// If that word has none of the bits in the 0xC40000 mask, it ORs in 0xCF0000 and
        /// WS_MAXIMIZEBOX and notifies the frame change. It then calls ShowWindow with command 9,
        /// notifies the frame again, and calls ShowWindow with command 3.
        /// </summary>
        public void MaximizeWindow()
        {
            if(Application.isEditor)
                return;
                             
            nint hWnd = GetHandle();
            if (hWnd == 0)
                return;

            const uint style = 0xC40000;
            long styleValue = WinAPIHelper.GetWindowLong(hWnd, -16);

            // If even one bit of the 0xC40000 mask is already set, no style bits are added.
            if ((styleValue & style) == 0)
            {
                styleValue = styleValue | 0xCF0000 | WinAPIHelper.WS_MAXIMIZEBOX;
                WinAPIHelper.SetWindowLong(hWnd, -16, styleValue);

                WinMonitorUtil.NotifyFrameChanged(hWnd);
            }

            WinAPIHelper.ShowWindow(hWnd, 9);

            WinMonitorUtil.NotifyFrameChanged(hWnd);
            WinAPIHelper.ShowWindow(hWnd, 3);
        }

        /// <summary>
        /// Minimize, Show and Hide differ only in the ShowWindow command they pass: 2, 5 and 0.
        /// </summary>
        public void MinimizeWindow()
        {
            if (Application.isEditor)
                return;

            nint hWnd = GetHandle();

            if (hWnd == 0)
                return;        

            WinAPIHelper.ShowWindow(hWnd, 2);
        }

        public void Show()
        {
            if (Application.isEditor)
                return;
            
            nint hWnd = GetHandle();

            if (hWnd == 0)
                return;
            
            WinAPIHelper.ShowWindow(hWnd, 5);
        }

        public void Hide()
        {
            if (Application.isEditor)
                return;

            nint hWnd = GetHandle();
            if (hWnd == 0)
                return;

            WinAPIHelper.ShowWindow(hWnd, 0);
        }

        /// <summary>
        /// Unlike the methods around it, this runs in the editor too and uses the handle without a
        /// zero check. The four edges of the Win32 rectangle are copied unchanged into WindowRect.
        /// </summary>
        public WindowRect GetWindowRect()
        {
            nint hWnd = GetHandle();
            WinAPIHelper.RECT winRect;
            WinAPIHelper.GetWindowRect(hWnd, out winRect);
            return new WindowRect()
            {
                left = winRect.left,
                top = winRect.top,
                right = winRect.right,
                bottom = winRect.bottom,
            };
        }

        /// <summary>
        /// Does nothing in full-screen mode. The requested size is in pixels and is not scaled by
        /// DpiScale. Example: 800 x 600 in a work area from (0,0) to (1920,1040) gives x = (1920 -
        /// 800) / 2 = 560 and y = (1040 - 600) / 2 = 220. A width of 2500 is clamped to 1920, which
        /// gives x = 0.
        /// </summary>
        public void SplashStart(int width, int height)
        {
            if (Application.isEditor)
                return;
            
            if (Screen.fullScreen)
                return;
            
            nint hWnd = GetHandle();
            if (hWnd == IntPtr.Zero)
                return;
            
            // The border is removed before the work area lookup, so if that lookup fails the
            // window stays borderless at its old size and position.
            DisableBorder();

            // 2) 모니터 DPI/작업영역 구하기
            if (!WinMonitorUtil.TryGetWorkAreaAndDpi(hWnd, out var info))
            {
                // 정보 못가져오면 그냥 스킵 (크기는 기본 유지)
                return;
            }

            int desW = width;
            int desH = height;

            // 4) 작업영역 크기 계산
            int waW = info.Work.right - info.Work.left;
            int waH = info.Work.bottom - info.Work.top;

            // 7) 최종 중앙 배치 + 리사이즈
            desW = Math.Min(desW, waW);
            desH = Math.Min(desH, waH);

            // Adding Work.left and Work.top keeps the window on the monitor that was found, whose
            // work area need not start at the origin. Integer division drops half a pixel of an
            // odd leftover, so the window then sits one pixel nearer the top-left.
            int x = info.Work.left + (waW - desW) / 2;
            int y = info.Work.top + (waH - desH) / 2;

            WinAPIHelper.SetWindowPos(hWnd, IntPtr.Zero, x, y, desW, desH,
                0x40 /*SWP_SHOWWINDOW*/ | 0x20 /*SWP_FRAMECHANGED*/);
        }

        /// <summary>
        /// Undoes SplashStart in two steps: the border comes back first, then MaximizeWindow runs.
        /// Like SplashStart, it does nothing in full-screen mode.
        /// </summary>
        public void SplashEnd()
        {
            if (Application.isEditor)
                return;
            
            if (Screen.fullScreen)
                return;
            
            nint hWnd = GetHandle();
            if (hWnd == IntPtr.Zero)
                return;

            EnableBorder();

            // 프레임 변경 즉시 반영
            WinMonitorUtil.NotifyFrameChanged(hWnd);

            MaximizeWindow();
        }
        
        /// <summary>
        /// ORs WS_CAPTION and WS_THICKFRAME into the style word at index -16 and leaves every other
        /// bit as it was, so calling it again changes nothing.
        /// </summary>
        public void EnableBorder()
        {
            if (Application.isEditor)
                return;
                    
            nint hWnd = GetHandle();

            if (hWnd == 0)
                return;
            
            long styles = WinAPIHelper.GetWindowLong(hWnd, -16);

            styles = styles | WinAPIHelper.WS_CAPTION | WinAPIHelper.WS_THICKFRAME;
            
            WinAPIHelper.SetWindowLong(hWnd, -16, styles);

            // 프레임 변경 즉시 반영
            WinMonitorUtil.NotifyFrameChanged(hWnd);
        }

        /// <summary>
        /// Clears only WS_CAPTION and WS_THICKFRAME and keeps the other style bits, so EnableBorder
        /// restores exactly what this removes.
        /// </summary>
        public void DisableBorder()
        {
            if (Application.isEditor)
                return;
                    
            nint hWnd = GetHandle();

            if (hWnd == 0)
                return;
            
            long styles = WinAPIHelper.GetWindowLong(hWnd, -16);

            styles = styles & ~WinAPIHelper.WS_CAPTION;

            styles = styles & ~WinAPIHelper.WS_THICKFRAME;
            
            WinAPIHelper.SetWindowLong(hWnd, -16, styles);

            // 프레임 변경 즉시 반영
            WinMonitorUtil.NotifyFrameChanged(hWnd);
        }

        /// <summary>
        /// Adds WS_EX_LAYERED to the extended style, then makes pixels of keyColor transparent. The
        /// alpha of keyColor is ignored. Example: r = 0x12, g = 0x34, b = 0x56 gives COLORREF
        /// 0x00563412.
        /// </summary>
        public void EnableColorKeyTransparency(Color32 keyColor)
        {
            if (Application.isEditor)
                return;
            
            nint hWnd = GetHandle();
            if (hWnd == IntPtr.Zero) return;

            // 레이어드 창 스타일 추가
            long ex = WinAPIHelper.GetWindowLong(hWnd, WinAPIHelper.GWL_EXSTYLE);
            WinAPIHelper.SetWindowLong(hWnd, WinAPIHelper.GWL_EXSTYLE, ex | WinAPIHelper.WS_EX_LAYERED);

            // COLORREF는 0x00BBGGRR 형식
            uint colorRef = (uint)(keyColor.b << 16 | keyColor.g << 8 | keyColor.r);
            // The colour key only applies to a window that already has the layered style, hence
            // this order. The 0 alpha argument has no effect when only LWA_COLORKEY is passed.
            WinAPIHelper.SetLayeredWindowAttributes(hWnd, colorRef, 0, WinAPIHelper.LWA_COLORKEY);
        }

        /// <summary>
        /// Only the layered bit is cleared; no call resets the key colour.
        /// </summary>
        public void DisableColorKeyTransparency()
        {
            if (Application.isEditor)
                return;
            
            nint hWnd = GetHandle();
            if (hWnd == IntPtr.Zero) return;

            long ex = WinAPIHelper.GetWindowLong(hWnd, WinAPIHelper.GWL_EXSTYLE);
            WinAPIHelper.SetWindowLong(hWnd, WinAPIHelper.GWL_EXSTYLE, ex & ~WinAPIHelper.WS_EX_LAYERED);
        }

        /// <summary>
        /// Asks DWM for rounded corners first. DwmSetWindowAttribute returns 0 on success, and in
        /// that case radius is not used. Otherwise the window is clipped to a rounded region built
        /// from its size at this moment, so a later resize does not reshape the region.
        /// </summary>
        public void SetRoundedCorners(int radius)
        {
            if (Application.isEditor)
                return;
            
            nint hWnd = GetHandle();
            if (hWnd == IntPtr.Zero) return;

            // 1) Win11 DWM 코너 선호도 시도
            int dwmCorner = DWMWCP_ROUND; // 보통 라운드
            if (WinAPIHelper.DwmSetWindowAttribute(hWnd, DWMWA_WINDOW_CORNER_PREFERENCE, ref dwmCorner, sizeof(int)) == 0)
            {
                // DWM이 받아들이면 지역은 건드리지 않아도 예쁘게 라운드. (OS 버전 의존)
                return;
            }

            // 2) 폴백: 지역(Region)으로 깎기
            WinAPIHelper.RECT rect;
            // The region is in window coordinates with its origin at the window's top-left corner,
            // so only the width and height are taken from this screen rectangle.
            WinAPIHelper.GetWindowRect(hWnd, out rect);
            int width = rect.right - rect.left;
            int height = rect.bottom - rect.top;

            // The + 1 keeps the last column and row, because the region leaves out its right and
            // bottom edges. radius is used as both the width and the height of the corner ellipse.
            nint hRgn = WinAPIHelper.CreateRoundRectRgn(0, 0, width + 1, height + 1, radius, radius);
            // Once SetWindowRgn succeeds the system owns hRgn, so the handle is not deleted here.
            WinAPIHelper.SetWindowRgn(hWnd, hRgn, true);
        }

        /// <summary>
        /// Undoes both SetRoundedCorners paths, since either may have run. DWM gets
        /// DWMWCP_DONOTROUND, which gives square corners rather than the DWMWCP_DEFAULT system
        /// setting, and a zero region removes any clipping.
        /// </summary>
        public void ClearRoundedCorners()
        {
            if (Application.isEditor)
                return;
            
            nint hWnd = GetHandle();
            if (hWnd == IntPtr.Zero) return;

            int dwmCorner = DWMWCP_DONOTROUND;
            WinAPIHelper.DwmSetWindowAttribute(hWnd, DWMWA_WINDOW_CORNER_PREFERENCE, ref dwmCorner, sizeof(int));

            // 지역 제거(원상복구)
            WinAPIHelper.SetWindowRgn(hWnd, IntPtr.Zero, true);
        }

        /// <summary>
        /// 창 최소 크기 제한 (WM_GETMINMAXINFO 서브클래스 훅)
        /// </summary>
        public void SetMinimumSize(int width, int height)
        {
            if (Application.isEditor)
                return;

            // Non-positive sizes are ignored and leave any earlier limit in place.
            if (width <= 0 || height <= 0)
                return;
            
            // The limit is stored before the hook check, so a later call changes the enforced size
            // without hooking again.
            _minWidth  = width;
            _minHeight = height;

            if (_hookedWindow != IntPtr.Zero)
                return; // 이미 훅해둠

            nint hWnd = GetHandle();
            if (hWnd == IntPtr.Zero) return;

            // The delegate is kept in a static field so that the garbage collector does not
            // collect it while Windows holds its raw function pointer.
            _minSizeProc = MinSizeWndProc;
            nint newProcPtr = Marshal.GetFunctionPointerForDelegate(_minSizeProc);

            // A zero return from SetWindowProcPtr can also be a real previous procedure, so the
            // last error is cleared first and only a nonzero error afterwards counts as a failure.
            WinAPIHelper.SetLastError(0);

            nint prevProc = WinAPIHelper.SetWindowProcPtr(hWnd, WinAPIHelper.GWLP_WNDPROC, newProcPtr);

            if (prevProc == IntPtr.Zero)
            {
                int err = Marshal.GetLastWin32Error();
                if (err != 0)
                {
                    TalmeroDebug.LogWarning($"최소 창 크기 후킹 실패 ({width}x{height}) error={err}");
                    return;
                }
            }
            // Messages that arrive between the swap and this assignment go to DefWindowProc,
            // because MinSizeWndProc forwards to the original procedure only once it is stored
            // here.
            _originalWndProc = prevProc;
            _hookedWindow = hWnd;

            // 종료 시 원복
            Application.quitting -= RestoreWndProc;
            Application.quitting += RestoreWndProc;
        }

        /// <summary>
        /// These fields are static, so the hook state is shared by every WindowHandler and only one
        /// hooked window is tracked per process.
        /// </summary>
        static nint _originalWndProc = IntPtr.Zero;
        static nint _hookedWindow    = IntPtr.Zero;

        /// <summary>
        /// Puts the saved procedure back and clears both fields, so a second call returns at the
        /// first check. If the saved original is zero, the procedure is left as it is but the state
        /// is still cleared.
        /// </summary>
        private static void RestoreWndProc()
        {
            if (_hookedWindow == IntPtr.Zero)
                return;

            if (_originalWndProc != IntPtr.Zero)
                WinAPIHelper.SetWindowProcPtr(_hookedWindow, WinAPIHelper.GWLP_WNDPROC, _originalWndProc);

            _hookedWindow = IntPtr.Zero;
            _originalWndProc = IntPtr.Zero;
        }

        /// <summary>
        /// Static and marked MonoPInvokeCallback so that native code can call it in an
        /// ahead-of-time build. The original procedure runs first and fills MINMAXINFO, and only
        /// then is the minimum track size overwritten, so this limit replaces the default one.
        /// </summary>
        [MonoPInvokeCallback(typeof(WinAPIHelper.WndProcDelegate))]
        static nint MinSizeWndProc(nint hWnd, uint msg, nint wParam, nint lParam)
        {
            nint orig = _originalWndProc;
            nint result = orig != IntPtr.Zero
                ? WinAPIHelper.CallWindowProc(orig, hWnd, msg, wParam, lParam)
                : WinAPIHelper.DefWindowProc(hWnd, msg, wParam, lParam);

            // Any exception is swallowed so that none crosses back into native code; the original
            // result is still returned.
            try
            {            
                // For this message lParam points at a MINMAXINFO; every other message passes
                // through untouched.
                if (msg == WinAPIHelper.WM_GETMINMAXINFO && _minWidth > 0 && _minHeight > 0)
                {
                    var mmi = Marshal.PtrToStructure<WinAPIHelper.MINMAXINFO>(lParam);
                    mmi.ptMinTrackSize.x = _minWidth;
                    mmi.ptMinTrackSize.y = _minHeight;
                    // The edited copy is written back into the sender's buffer. false means
                    // nothing in that buffer is freed first.
                    Marshal.StructureToPtr(mmi, lParam, false);
                }
            }
            catch { /* 예외 원천 차단 */ }

            return result;
        }

        /// <summary>
        /// Zero means no limit; MinSizeWndProc overrides only when both values are positive.
        /// </summary>
        static int _minWidth, _minHeight;
        static WinAPIHelper.WndProcDelegate _minSizeProc;

        /// <summary>
        /// The window rectangle saved when entering full-screen. It stays all zero until then,
        /// which RecoverPrevFull treats as nothing saved.
        /// </summary>
        WinAPIHelper.RECT prevRect;
        /// <summary>
        /// Toggles full-screen at the monitor's current resolution. When entering, it saves the
        /// window rectangle first; when leaving, it moves the window back to that rectangle before
        /// switching to windowed mode.
        /// </summary>
        public void FullScreen()
        {
            if (Application.isEditor)
                return;

            nint hWnd = GetHandle();
            if (hWnd == IntPtr.Zero)
                return;

            if (!Screen.fullScreen)
                WinAPIHelper.GetWindowRect(hWnd, out prevRect);
            else RecoverPrevFull();

            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, !Screen.fullScreen);
        }

        /// <summary>
        /// Example: a saved rectangle (100, 50, 1380, 770) is restored at (100, 50) with size 1280
        /// x 720. A zero or negative size means nothing was saved, so the window is not moved.
        /// </summary>
        void RecoverPrevFull()
        {
            nint hWnd = GetHandle();
            
            int width = (prevRect.right - prevRect.left);
            int height = (prevRect.bottom - prevRect.top);
            if (width <= 0 || height <= 0)
                return;

            WinAPIHelper.SetWindowPos(hWnd, 0, prevRect.left, prevRect.top, width, height,
                0x4000 /*SWP_ASYNCWINDOWPOS*/ | 0x40 /*SWP_SHOWWINDOW*/ | 0x20 /*SWP_FRAMECHANGED*/);
        }

        /// <summary>
        /// Only the first process with the given name is tried. If it has no visible top-level
        /// window, the result is zero.
        /// </summary>
        public static nint ProcessIdByName(string name)
        {
            Process[] getProceeses = Process.GetProcessesByName(name);

            if (getProceeses.Length > 0)
                return HwndByPid(getProceeses[0].Id);
            else return IntPtr.Zero;
        }

        /// <summary>
        /// Enumerates every top-level window, with no class or title filter. It returns the first
        /// one owned by processId that is visible and has no parent, or zero.
        /// </summary>
        internal static nint HwndByPid(int processId)
        {
            IntPtr child = IntPtr.Zero;           // 이전 핸들(초기화)
            var desktop = WinAPIHelper.GetDesktopWindow();

            while (true)
            {
                // desktop never changes inside the loop, so this stops the search only when
                // GetDesktopWindow returned zero.
                if (desktop == IntPtr.Zero) break;

                // 다음 top-level 창을 '계속' 물어본다
                var next = WinAPIHelper.FindWindowEx(desktop, child, null, null);
                if (next == IntPtr.Zero) break; // 더 이상 없음

                WinAPIHelper.GetWindowThreadProcessId(next, out uint pid);
                if ((int)pid == processId
                    && WinAPIHelper.IsWindowVisible(next)
                    && WinAPIHelper.GetParent(next) == IntPtr.Zero)
                    return next;

                // 다음 반복에서 '이번에 찾은 창' 다음을 찾도록 child 갱신
                child = next;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Returns the id of the process that owns windowId; the thread id the Win32 call returns
        /// is discarded.
        /// </summary>
        internal static uint PidByHwnd(nint windowId)
        {
            WinAPIHelper.GetWindowThreadProcessId(windowId, out uint pid);
            return pid;
        }
    }

    /// <summary>
    /// Looks up the work area, monitor rectangle and DPI scale for a window, and moves or refreshes
    /// windows using its own P/Invoke declarations. Its RECT is a separate type from
    /// WinAPIHelper.RECT, although both hold the same four edges.
    /// </summary>
    public static class WinMonitorUtil
    {
        // ========= 외부/상수/구조체 =========

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr IntPtr, uint dwFlags);
        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromPoint(POINT pt, uint dwFlags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFOEX lpmi);

        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr IntPtr);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SetWindowPos(IntPtr IntPtr, IntPtr IntPtrInsertAfter,
            int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, out RECT pvParam, uint fWinIni);

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        private const uint MONITOR_DEFAULTTONEAREST = 0x00000002;
        private const uint SPI_GETWORKAREA = 0x0030;
        private const int SM_CXSCREEN = 0;
        private const int SM_CYSCREEN = 1;

        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_NOBORDER = 0x0004;
        private const uint SWP_NOACTIVATE = 0x0010;
        private const uint SWP_FRAMECHANGED = 0x0020;
        private const uint SWP_SHOWWINDOW = 0x0040;

        /// <summary>
        /// A zero handle, used as the insert-after argument of SetWindowPos.
        /// </summary>
        private static readonly IntPtr IntPtr_TOP = new IntPtr(0); // HWND_TOP

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left, top, right, bottom;
        }

        public struct POINT
        {
            public int x, y;
        }

        /// <summary>
        /// cbSize must hold the marshalled size before GetMonitorInfo is called; GetMonitorRects
        /// sets it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct MONITORINFOEX
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string szDevice;
        }

        // ========= 공개 유틸 =========

        /// <summary>
        /// window의 모니터 작업영역(workarea)과 DPI 비율을 얻음.
        /// </summary>
        public static bool TryGetWorkAreaAndDpi(IntPtr window, out WorkAreaInfo info)
        {
            // Four fallbacks, each used only if the ones before it fail: the monitor nearest the
            // window together with its DPI, the monitor nearest the window's centre point, the
            // system work area with the monitor assumed to start at (0, 0), and Unity's current
            // resolution. Only the first can give a DpiScale other than 1, and false is returned
            // only if reading Screen.currentResolution throws.
            info = default;

            // 1) window가 있으면 해당 모니터 기준
            if (window != IntPtr.Zero)
            {
                IntPtr hMon = MonitorFromWindow(window, MONITOR_DEFAULTTONEAREST);
                if (hMon != IntPtr.Zero && GetMonitorRects(hMon, out RECT work, out RECT mon))
                {
                    float scale = 1f;
                    // Any exception from GetDpiForWindow, such as the function being absent from
                    // user32, leaves scale at 1. A DPI of 120 gives 1.25.
                    try
                    {
                        uint dpi = GetDpiForWindow(window);
                        if (dpi > 0) scale = dpi / 96f;
                    }
                    catch { }

                    info = new WorkAreaInfo
                    {
                        Work = work,
                        Monitor = mon,
                        DpiScale = scale
                    };
                    return true;
                }
            }

            // Reached only when the window is nonzero but the first lookup failed.
            if (window != IntPtr.Zero)
            {
                // 1) 창 현재 중심 좌표
                if (WinAPIHelper.GetWindowRect(window, out WinAPIHelper.RECT wr))
                {
                    // Example: a window rectangle (100, 200, 900, 800) gives the point (500, 500).
                    POINT pt = new POINT
                    {
                        x = (wr.right + wr.left) / 2,
                        y = (wr.bottom + wr.top) / 2
                    };

                    IntPtr hMon = MonitorFromPoint(pt, MONITOR_DEFAULTTONEAREST);
                    if (hMon != IntPtr.Zero && GetMonitorRects(hMon, out RECT work, out RECT mon))
                    {
                        info = new WorkAreaInfo { Work = work, Monitor = mon, DpiScale = 1f };
                        return true;
                    }
                }
            }

            // 2) 전역 작업영역(최후의 fallback - 주모니터가 아닐 수 있음)
            if (SystemParametersInfo(SPI_GETWORKAREA, 0, out RECT wa, 0))
            {
                int cxScreen = GetSystemMetrics(SM_CXSCREEN);
                int cyScreen = GetSystemMetrics(SM_CYSCREEN);
                // 휴리스틱: 모니터 큰 틀 = [0,0,cxScreen,cyScreen] 가정
                info = new WorkAreaInfo
                {
                    Work = wa,
                    Monitor = new RECT
                    {
                        right = cxScreen,
                        bottom = cyScreen
                    },
                    DpiScale = 1f
                };
                return true;
            }

            // 3) 정말 최후: Unity Screen
            try
            {
                Resolution r = Screen.currentResolution;
                // Work and Monitor are both the full resolution, with nothing subtracted for
                // taskbars.
                RECT wr = new RECT { right = r.width, bottom = r.height };
                info = new WorkAreaInfo { Work = wr, Monitor = wr, DpiScale = 1f };
                return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Edges are in screen pixels. DpiScale is 1 unless it came from GetDpiForWindow.
        /// </summary>
        public struct WorkAreaInfo
        {
            public RECT Work;
            public RECT Monitor;
            public float DpiScale; // 96dpi=1.0, 144dpi≈1.5 ...
        }

        /// <summary>
        /// window를 최근접 모니터 중앙에 원하는 크기까지 리사이즈
        /// </summary>
        public static void CenterAndResize(IntPtr window, int desiredWidthPx, int desiredHeightPx)
        {
            if (!TryGetWorkAreaAndDpi(window, out var info))
                return;

            // Math.Max stops an inverted rectangle from giving a negative size.
            int vw = Math.Max(0, info.Work.right - info.Work.left);
            int vh = Math.Max(0, info.Work.bottom - info.Work.top);

            // Each side is held between 100 and the work area; for example, 3000 x 50 in a 1920 x
            // 1040 area becomes 1920 x 100. A work area narrower or shorter than 100 makes
            // Math.Clamp throw, because its minimum would exceed its maximum.
            int w = Math.Clamp(desiredWidthPx, 100, vw);
            int h = Math.Clamp(desiredHeightPx, 100, vh);

            // Continuing that example: x = (1920 - 1920) / 2 = 0 and y = (1040 - 100) / 2 = 470,
            // both offset by the work area's left and top.
            int x = info.Work.left + (vw - w) / 2;
            int y = info.Work.top + (vh - h) / 2;

            SetWindowPos(window, IntPtr_TOP, x, y, w, h,
                SWP_SHOWWINDOW | SWP_FRAMECHANGED | SWP_NOACTIVATE | SWP_NOBORDER);
        }

        /// <summary>
        /// 즉시 프레임 갱신(필요 시 호출)
        /// </summary>
        public static void NotifyFrameChanged(IntPtr window)
        {
            // Does nothing for a zero handle. The position and size arguments are ignored because
            // of SWP_NOMOVE and SWP_NOSIZE, while SWP_FRAMECHANGED makes Windows recalculate the
            // frame after a style change.
            if (window == IntPtr.Zero) return;
            SetWindowPos(window, IntPtr_TOP, 0, 0, 0, 0,
                SWP_NOMOVE | SWP_NOSIZE | SWP_NOBORDER | SWP_FRAMECHANGED | SWP_NOACTIVATE);
        }

        // ========= 내부 =========

        internal static bool GetMonitorRects(IntPtr hMon, out RECT work, out RECT monitor)
        {
            work = default;
            monitor = default;
            // If GetMonitorInfo fails, both outputs stay all zero and false is returned.
            MONITORINFOEX mi = new MONITORINFOEX { cbSize = Marshal.SizeOf<MONITORINFOEX>() };
            if (!GetMonitorInfo(hMon, ref mi)) return false;
            work = mi.rcWork;
            monitor = mi.rcMonitor;
            return true;
        }
    }
}
