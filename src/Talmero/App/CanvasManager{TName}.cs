/*
 * Drives Unity canvases keyed by an enum: main canvases, one of which is tracked as current, extra
 * canvases toggled individually, and plain GameObjects that only receive theme and locale updates.
 * InitializeUI registers and initializes every main and extra canvas, then installs private
 * methods of this instance as the static TalmeroCanvas<TName> hooks through which the app requests
 * canvas changes, open checks, theme and locale. CanvasChange finds a canvas by name and routes it
 * to the main swap or the extra start/stop path. Theme and locale passes walk all three lists and
 * total the views touched.
 */
using System;
using System.Collections.Generic;

using Cysharp.Threading.Tasks;

using UnityEngine;

using Talmero.Core;

namespace Talmero.App
{
    /// <summary>
    /// CanvasManager - aggregate determination logic responsible for show/hide, focus of multiple canvas
    /// </summary>
    public class CanvasManager<TName> : CanvasManagerEditorHook where TName : struct, Enum
    {
        //==========================================================================================
        #region Fields

#pragma warning disable 0169, 0414
        //canvases list
        [Header("Canvas Lists")]
        [SerializeField] private List<MainCanvas<TName>> _mainCanvasList;
        [SerializeField] private List<ExtraCanvas<TName>> _extraCanvasList;
        /// <summary>
        /// These objects are not registered with TalmeroCanvas and cannot be opened through
        /// CanvasChange; they only get theme and locale passes over their TalmeroView children, and
        /// null entries are skipped.
        /// </summary>
        [SerializeField] private List<GameObject> _simpleManagedCanvasList;

        [Header("theme & locale settings")]
        [SerializeField] private TalmeroTheme _targetTheme;
        /// <summary>
        /// Overwritten only after LocaleHelper accepts a locale, so it always holds the last locale
        /// that was applied, or this initial value.
        /// </summary>
        [SerializeField] private string _targetLocale = "en-US";
        [SerializeField] private bool _includeInactiveOnApply;
        [SerializeField] private bool _forcedApply;
        /// <summary>
        /// When set, each main and extra canvas logs its own applied view count in addition to the
        /// final total.
        /// </summary>
        [SerializeField] private bool _applyLogDetail;

        //test canvas container
        [Header("Runtime Status")]
        [SerializeField, ReadOnly] private bool _inProgress = false;
        /// <summary>
        /// The canvas last made current by ConvertMainCanvas; while it is null,
        /// GetCurrentMainCanvas reports default(TName).
        /// </summary>
        [SerializeField, ReadOnly] private MainCanvas<TName> _activateMainCanvas;
#pragma warning restore 0169, 0414
        #endregion

        public MainCanvas<TName> CurrentMainCanvas => _activateMainCanvas;
        public string TargetLocale => _targetLocale;

        #region Public - api
        public void SetTargetTheme(TalmeroTheme theme, bool includeInactive, bool forced)
        {
            // Only this public entry calls ThemeHelper.InitThemeLocale before applying; the
            // TalmeroCanvas hook goes straight to ApplyThemeImpl.
            ThemeHelper.InitThemeLocale();

            ApplyThemeImpl(theme, includeInactive, forced);
        }

        public void SetTargetLocale(string locale, bool includeInactive, bool forced)
        {
            ApplyLocaleImpl(locale, includeInactive, forced);
        }

        /// <summary>
        /// Every canvas is deactivated and registered before it is initialized, and each canvas is
        /// awaited in list order. The static hooks are wired only after all canvases have finished,
        /// so calls through TalmeroCanvas made before then have no handler.
        /// </summary>
        public async UniTask InitializeUI()
        {
            // 메인 UI 캔버스들 초기화
            foreach (var mainCanvas in _mainCanvasList)
            {
                // 캔버스들 초기화 전에는 비활성화
                mainCanvas.SetActivate(false);
                // The name is registered before the await, so TalmeroCanvas knows it even while
                // its initialization is still running; the initialize result is not checked.
                TalmeroCanvas<TName>.AddMainCanvas(mainCanvas.CanvasName);
                var result = await mainCanvas.CanvasInitialize();
            }

            // 서브 UI 캔버스들 초기화
            foreach (var extraCanvas in _extraCanvasList)
            {
                // 캔버스들 초기화 전에는 비활성화
                extraCanvas.SetActivate(false);
                TalmeroCanvas<TName>.AddExtraCanvas(extraCanvas.CanvasName);
                var result = await extraCanvas.CanvasInitialize();
            }

            // The hooks set below use default arguments, so changes routed through TalmeroCanvas
            // never include inactive views and are never forced.
            TalmeroCanvas<TName>.SetApplyThemeAction(ApplyTheme);
            // Until these assignments run, the hooks hold whatever TalmeroCanvas had before, so
            // callers must await InitializeUI first.
            TalmeroCanvas<TName>.SetApplyLocaleAction(ApplyLocale);
            TalmeroCanvas<TName>.SetCanvasOpenedCheckAction(IsCanvasOpened);
            TalmeroCanvas<TName>.SetCanvasChangeFunc(CanvasChange);
            TalmeroCanvas<TName>.SetGetCurrentMainCanvasFunc(GetCurrentMainCanvas);
            TalmeroCanvas<TName>.SetGetCanvasTypeFunc(GetCanvasType);
        }

        private TName GetCurrentMainCanvas()
        {
            return _activateMainCanvas != null ? _activateMainCanvas.CanvasName : default;
        }

        private CanvasType GetCanvasType(TName name)
        {
            // GetCanvas returns null for a name that is in neither list, which is reported as
            // CanvasType.None.
            var canvas = GetCanvas(name);
            if (canvas == null)
            {
                TalmeroDebug.LogError($"CanvasManager: GetCanvasType failed. Target canvas {name} not found.");
                return CanvasType.None;
            }

            return canvas.CanvasType;
        }

        private bool IsCanvasOpened(TName name)
        {
            var canvas = GetCanvas(name);
            if (canvas == null)
            {
                TalmeroDebug.LogError($"CanvasManager: IsCanvasOpened failed. Target canvas {name} not found.");
                return false;
            }

            // IsOn comes from the canvas itself, so an extra canvas activated after a failed start
            // is still reported as opened.
            return canvas.IsOn;
        }

        private async UniTask<CanvasChangeResult> CanvasChange(TName name, bool onoff)
        {
            var canvas = GetCanvas(name);
            if (canvas == null)
            {
                TalmeroDebug.LogError($"CanvasManager: CanvasChange failed. Target canvas {name} not found.");
                return CanvasChangeResult.InvalidCanvas;
            }

            // Failed survives to the end only when the canvas is neither a main nor an extra type.
            var result = CanvasChangeResult.Failed;

            // 변경 캔버스가 메인 UI 타입 또는 서브 UI 타입인지 확인
            MainCanvas<TName> mainUiCanvas = canvas as MainCanvas<TName>;
            // onoff is ignored for main canvases: every request switches to that canvas, which
            // stops and hides the previous one.
            if (mainUiCanvas != null)
            {
                result = await ConvertMainCanvas(mainUiCanvas);
            }
            else
            {
                ExtraCanvas<TName> subUiCanvas = canvas as ExtraCanvas<TName>;
                if (subUiCanvas != null)
                {
                    if (onoff)
                    {
                        result = await StartExtraCanvas(subUiCanvas);
                    }
                    else
                    {
                        result = await StopExtraCanvas(subUiCanvas);
                    }
                }
                else
                {
                    TalmeroDebug.LogError($"CanvasManager: CanvasChange failed. Target canvas {name} is not a valid canvas type.");
                }
            }
            
            TalmeroDebug.Log($"CanvasManager: CanvasChange {name} result: {result}");

            return result;
        }
        #endregion

        #region Canvases UI Behavior
        /// <summary>
        /// 현재 활성화된 메인 UI를 대기화 하고 새로운 UI를 초기화 후 활성화한다.
        /// </summary>
        /// <param name="canvas">새로운 활성화할 메인 UI 캔버스</param>
        /// <returns>작업의 성공 여부</returns>
        private async UniTask<CanvasChangeResult> ConvertMainCanvas(MainCanvas<TName> canvas)
        {
            // 이전 작업이 아직 끝나지 않았으면 수행을 무시한다.
            if (_inProgress)
                return CanvasChangeResult.InProgress;

            // 이전 작업 화면이랑 동일한 화면이라면 무시한다.
            if (_activateMainCanvas == canvas) return CanvasChangeResult.Same;

            // 작업 중 상태로 전환 (이전 작업 화면이 대기스택에 진입할 때까지 작업 보류)
            _inProgress = true;
            try
            {
                int resultCode = -1;

                // 이전 화면 대기 작업 처리
                string stopName;
                // The previous canvas is stopped and hidden before the new one initializes;
                // exceptions from CanvasStop are logged and swallowed so the swap still completes.
                if (_activateMainCanvas != null)
                {
                    stopName = _activateMainCanvas.GetType().Name;

                    try
                    {
                        // 메인캔버스를 대기처리 한다.
                        resultCode = await _activateMainCanvas.CanvasStop();
                        if (resultCode != 0) TalmeroDebug.LogError($"CanvasManager: CanvasStop failed. CanvasStopImpl returned {resultCode}.");
                    }
                    catch (NotImplementedException )
                    {
                        TalmeroDebug.LogWarning($"CanvasManager: [{stopName}] CanvasStop not implemented");
                    }
                    catch (Exception ex)
                    {
                        TalmeroDebug.LogError($"CanvasManager: Error in ui stop canvas[{stopName}]: {ex}");
                    }

                    // 메인캔버스를 비활성화 한다.
                    _activateMainCanvas.SetActivate(false);
                }

                // 새로운 화면 대기 작업 처리
                if (canvas != null)
                {
                    stopName = canvas.GetType().Name;

                    // 메인캔버스 활성화 실행
                    var initailize = await canvas.CanvasInitialize();
                    // A negative initialize result skips CanvasStart, yet the canvas is still
                    // activated and becomes current below.
                    if (initailize < 0)
                    {
                        TalmeroDebug.LogError($"CanvasManager: CanvasInitialize failed. CanvasInitializeImpl returned {initailize}.");
                    }
                    else
                    {
                        try
                        {
                            resultCode = await canvas.CanvasStart();
                            if (resultCode != 0) TalmeroDebug.LogError($"CanvasManager: CanvasStart failed. CanvasStartImpl returned {resultCode}.");
                        }
                        catch (NotImplementedException )
                        {
                            TalmeroDebug.LogWarning($"CanvasManager: [{stopName}] CanvasStart not implemented");
                        }
                        catch (Exception ex)
                        {
                            TalmeroDebug.LogError($"CanvasManager: Error in ui start canvas[{stopName}]: {ex}");
                        }
                    }
                    // 메인캔버스 활성화 처리
                    canvas.SetActivate(true);
                }

                // 현재 활성화된 캔버스를 새로운 캔버스로 교체
                _activateMainCanvas = canvas;
            }
            finally
            {
                // 작업 완료 상태로 전환
                // Also reset when an exception escapes (e.g. SetActivate on a canvas whose content
                // is gone), so later main changes are not blocked with InProgress.
                _inProgress = false;
            }

            // Success is returned whenever the swap completed, even if stop, initialize or start
            // reported an error, because those errors are only logged.
            return CanvasChangeResult.Success;
        }

        private async UniTask<CanvasChangeResult> StartExtraCanvas(ExtraCanvas<TName> canvas)
        {
            if (canvas == null)
            {
                TalmeroDebug.LogError($"CanvasManager: StopExtraCanvas failed. canvas is null.");
                return CanvasChangeResult.InvalidCanvas;
            }

            // An extra canvas that is already on returns Same without running initialize again.
            if(canvas.IsOn)
                return CanvasChangeResult.Same;

            // CanvasInitialize is awaited outside the try, so an exception from it escapes to
            // CanvasChange instead of becoming Failed.
            var result = CanvasChangeResult.Success;
            
            // 보조캔버스 활성화 실행
            int initResult = await canvas.CanvasInitialize();

            try
            {
                // An initialize result of 0 or above counts as success; for example -1 gives
                // InitializeFailed without calling CanvasStart, while start returning 2 gives
                // Failed.
                if (initResult >= 0)
                {
                    int startResultCode = await canvas.CanvasStart();
                    
                    // 서브캔버스가 실행중 오류가 발생한 경우
                    if (startResultCode != 0)
                    {
                        TalmeroDebug.LogError($"CanvasManager: StartExtraCanvas failed. CanvasStartImpl returned {startResultCode}.");
                        result = CanvasChangeResult.Failed;
                    }
                }
                // 서브캔버스 활성화 실행 전에 오류가 발생한 경우
                else
                {
                    result = CanvasChangeResult.InitializeFailed;
                }
            }
            catch (NotImplementedException )
            {
                // A missing CanvasStart implementation leaves the result as Success.
                TalmeroDebug.LogWarning($"CanvasManager: [{canvas.GetType().Name}] CanvasStart not implemented");
            }
            catch (Exception ex)
            {
                TalmeroDebug.LogError($"Error in UI Canvas: {ex}");
                result = CanvasChangeResult.Failed;
            }

            // 서브캔버스를 활성화 한다. 이때 오류가 발생해도 활성화 처리 한다.
            canvas.SetActivate(true);

            return result;
        }

        private async UniTask<CanvasChangeResult> StopExtraCanvas(ExtraCanvas<TName> canvas)
        {
            if (canvas == null)
            {
                TalmeroDebug.LogError($"CanvasManager: StopExtraCanvas failed. canvas is null.");
                return CanvasChangeResult.InvalidCanvas;
            }

            // Stopping a canvas that is already off returns Same without calling CanvasStop.
            if(!canvas.IsOn)
                return CanvasChangeResult.Same;
            
            var result = CanvasChangeResult.Success;
            try
            {
                int startResultCode = await canvas.CanvasStop();

                // 서브캔버스가 실행중 오류가 발생한 경우
                if (startResultCode != 0)
                {
                    TalmeroDebug.LogError($"CanvasManager: StopExtraCanvas failed. CanvasStartImpl returned {startResultCode}.");
                    result = CanvasChangeResult.Failed;
                }
            }
            catch (Exception ex)
            {
                // There is no separate NotImplementedException case here, so a missing CanvasStop
                // is caught by this handler and reported as Failed.
                TalmeroDebug.LogError($"Error in UI Canvas: {ex}");
                result = CanvasChangeResult.Failed;
            }

            // The canvas is hidden even when CanvasStop returned an error or threw.
            canvas.SetActivate(false);

            return result;
        }

        /// <summary>
        /// Linear search over main canvases first, then extra canvases; the first name match wins,
        /// so a name present in both lists resolves to the main canvas, and null means no match.
        /// </summary>
        CanvasBase<TName> GetCanvas(TName name)
        {
            var comparer = EqualityComparer<TName>.Default;
            foreach (var mainCanvas in _mainCanvasList)
            {
                if (comparer.Equals(mainCanvas.CanvasName, name))
                    return mainCanvas;
            }

            foreach (var extraCanvas in _extraCanvasList)
            {
                if (comparer.Equals(extraCanvas.CanvasName, name))
                    return extraCanvas;
            }

            return null;
        }

        #endregion

        #region Theme & Locale Management

        void ApplyThemeImpl(TalmeroTheme theme, bool includeInactive = false, bool forced = false)
        {
            SnapShotTime timer = new SnapShotTime();
            // The global theme is set unconditionally before the lists are walked in order main,
            // extra, simple; for example main canvases applying 12 and 3 views, no extras and 5
            // simple views log a total of 20.
            TalmeroView.globalTheme = theme;

            var appliedViews = 0;
            foreach (var canvas in _mainCanvasList)
            {
                var count = canvas.ApplyTheme(theme, includeInactive, forced);
                appliedViews += count;
                
                if(_applyLogDetail) TalmeroDebug.Log($"[{canvas.CanvasName}] ApplyTheme: Applied {theme} to {count} views");
            }

            foreach (var canvas in _extraCanvasList)
            {
                var count = canvas.ApplyTheme(theme, includeInactive, forced);
                appliedViews += count;
                
                if(_applyLogDetail) TalmeroDebug.Log($"[{canvas.CanvasName}] ApplyTheme: Applied {theme} to {count} views");
            }

            appliedViews += ApplySimpleTheme(theme, includeInactive, forced);
            TalmeroDebug.Log($"CanvasManager: ApplyTheme completed. Applied {theme} to total {appliedViews} views in {timer.ElapsedTotal * 1000} ms.");
        }

        /// <summary>
        /// Target of the TalmeroCanvas theme hook.
        /// </summary>
        private void ApplyTheme(TalmeroTheme theme)
        {
            ApplyThemeImpl(theme);
        }

        void ApplyLocaleImpl(string locale, bool includeInactive = false, bool forced = false)
        {
            // An invalid locale returns before any state changes, so _targetLocale, the global
            // locale and all views keep their previous values.
            if (!LocaleHelper.SetLocale(locale))
            {
                TalmeroDebug.LogError($"CanvasManager: ApplyLocale failed. Target locale '{locale}' is not valid.");
                return;
            }

            SnapShotTime timer = new SnapShotTime();
            _targetLocale = locale;
            TalmeroView.globalLocale = locale;
            var appliedViews = 0;
            foreach (var canvas in _mainCanvasList)
            {
                var count = canvas.ApplyLocale(locale, includeInactive, forced);
                appliedViews += count;
                
                if(_applyLogDetail) TalmeroDebug.Log($"[{canvas.CanvasName}] ApplyLocale: Applied {locale} to {count} views");
            }

            foreach (var canvas in _extraCanvasList)
            {
                var count = canvas.ApplyLocale(locale, includeInactive, forced);
                appliedViews += count;
                
                if(_applyLogDetail) TalmeroDebug.Log($"[{canvas.CanvasName}] ApplyLocale: Applied {locale} to {count} views");
            }

            appliedViews += ApplySimpleLocale(locale, includeInactive, forced);
            TalmeroDebug.Log($"CanvasManager: ApplyLocale completed. Applied {locale} to total {appliedViews} views in {timer.ElapsedTotal * 1000} ms.");
        }

        private void ApplyLocale(string locale)
        {
            ApplyLocaleImpl(locale);
        }
        #endregion

        #region Simple Canvas Management
        int ApplySimpleTheme(TalmeroTheme theme, bool includeInactive = false, bool forced = false)
        {
            var applied = 0;
            foreach (var canvas in _simpleManagedCanvasList)
            {
                if (canvas == null)
                    continue;

                // includeInactive is passed to GetComponentsInChildren, so with false the views
                // under inactive objects are neither updated nor counted.
                var views = canvas.GetComponentsInChildren<TalmeroView>(includeInactive);
                foreach (var view in views)
                {
                    view.ApplyTheme(theme, forced);
                    applied++;
                }
            }
            
            return applied;
        }

        int ApplySimpleLocale(string locale, bool includeInactive = false, bool forced = false)
        {
            var applied = 0;
            foreach (var canvas in _simpleManagedCanvasList)
            {
                if (canvas == null)
                    continue;

                // Each returned view adds one to the count regardless of what its ApplyLocale did.
                var views = canvas.GetComponentsInChildren<TalmeroView>(includeInactive);
                foreach (var view in views)
                {
                    view.ApplyLocale(locale, forced);
                    applied++;
                }
            }
            
            return applied;
        }
        #endregion
    }
}
