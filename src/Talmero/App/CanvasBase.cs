/*
 * Serves as the base for a UI canvas identified by an enum value. It holds the root GameObject
 * plus initialized and on flags. Subclasses supply start, stop and initialize logic through the
 * abstract Impl methods, which the internal wrappers call. Theme and locale changes are fanned out
 * to every TalmeroView under the canvas root.
 */
using System;

using UnityEngine;
using Cysharp.Threading.Tasks;

using Talmero.Core;

namespace Talmero.App
{
    [DisallowMultipleComponent]
    public abstract class CanvasBase<TName> : MonoBehaviour where TName : struct, Enum
    {
        [Header("Canvas Base Settings")]
        [SerializeField] protected GameObject _canvas;
        [SerializeField, ReadOnly] protected bool _initialized = false;
        [SerializeField, ReadOnly] protected bool _isOn = false;

        public abstract TName CanvasName { get; }
        public abstract CanvasType CanvasType { get; }

        public GameObject Canvas => _canvas;
        public bool Initialized => _initialized;
        public bool IsOn => _isOn;

        /// <summary>
        /// Toggles the root object and records the state in _isOn. IsOn therefore reflects only
        /// changes made through this method.
        /// </summary>
        internal void SetActivate(bool set)
        {
            _canvas.SetActive(set);
            _isOn = set;
        }
        internal async UniTask<int> CanvasStart()
        {
            return await CanvasStartImpl();
        }
        internal async UniTask<int> CanvasStop()
        {
            return await CanvasStopImpl();
        }
        /// <summary>
        /// The count returned is the number of TalmeroView components found. Each one is counted
        /// after its ApplyTheme call returns, so an exception stops the loop and nothing is
        /// returned. Inactive children are skipped unless includeInactive is set.
        /// </summary>
        internal int ApplyTheme(TalmeroTheme theme, bool includeInactive = false, bool forced = false)
        {
            int successCount = 0;
            TalmeroView[] talmeroViews = _canvas.GetComponentsInChildren<TalmeroView>(includeInactive);
            foreach (TalmeroView talmeroView in talmeroViews)
            {
                talmeroView.ApplyTheme(theme, forced);
                successCount++;
            }
            return successCount;
        }
        /// <summary>
        /// Mirrors ApplyTheme but passes a locale string. The same count and inactive-child rules
        /// apply.
        /// </summary>
        internal int ApplyLocale(string locale, bool includeInactive = false, bool forced = false)
        {
            int successCount = 0;
            TalmeroView[] talmeroViews = _canvas.GetComponentsInChildren<TalmeroView>(includeInactive);
            foreach (TalmeroView talmeroView in talmeroViews)
            {
                talmeroView.ApplyLocale(locale, forced);
                successCount++;
            }
            return successCount;
        }
        /// <summary>
        /// Return codes: 0 means already initialized, 1 means initialized now, and -1 means the
        /// canvas is unassigned or the Impl threw. After a -1 the flag stays false, so a later call
        /// retries.
        /// </summary>
        internal async UniTask<int> CanvasInitialize()
        {
            if (_initialized == true)
            {
                return 0;
            }

            if (_canvas == null)
            {
                TalmeroDebug.LogError($"[{CanvasName}] CanvasInitialize Failed: Canvas is null");
                return -1;
            }

            try
            {
                await CanvasInitializeImpl();
                _initialized = true;
                TalmeroDebug.Log($"[{CanvasName}] CanvasInitialize Success");

                return 1;
            }
            catch (NotImplementedException)
            {
                TalmeroDebug.LogWarning($"[{CanvasName}] CanvasInitialize NotImplementedException: CanvasInitializeImpl is not implemented");
                _initialized = true;
                return 1;
            }
            catch (Exception ex)
            {
                TalmeroDebug.LogError($"[{CanvasName}] CanvasInitialize Exception: {ex}");
                return -1;
            }
        }
        protected abstract UniTask<int> CanvasStartImpl();
        protected abstract UniTask<int> CanvasStopImpl();
        protected abstract UniTask CanvasInitializeImpl();

    }
}
