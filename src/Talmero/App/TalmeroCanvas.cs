/*
 * Keeps static registries and delegate hooks for a canvas system keyed by an enum type. Callers
 * register main and extra canvas names and install delegates, and each static method forwards its
 * request to the matching delegate. Each enum used as TName gets its own separate lists and
 * delegates, because static fields of a generic class belong to each closed type. The setters must
 * run before the matching calls, which throw InvalidOperationException while their delegate is
 * unset, and setting a delegate again replaces it.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace Talmero.App
{
    public static class TalmeroCanvas<TName> where TName : struct, Enum
    {
        /// <summary>
        /// Keeps registration order. The add methods ignore duplicates, and nothing here removes
        /// entries.
        /// </summary>
        private static List<TName> _mainCanvasList = new List<TName>();
        private static List<TName> _extraCanvasList = new List<TName>();
        /// <summary>
        /// Receives the canvas name and the on/off flag passed to ChangeCanvas; its task goes back
        /// to the caller without being awaited here.
        /// </summary>
        private static Func<TName, bool, UniTask<CanvasChangeResult>> _canvasChangeFunc;
        private static Func<TName, bool> _canvasOpenedCheckAction;
        private static Action<TalmeroTheme> _applyThemeAction;
        private static Action<string> _applyLocaleAction;
        private static Func<TName> _getCurrentMainCanvasFunc;
        private static Func<TName, CanvasType> _getCanvasTypeFunc;

        /// <summary>
        /// Read-only views over the live lists, so later registrations show through them.
        /// </summary>
        public static IReadOnlyList<TName> MainCanvasList => _mainCanvasList;
        public static IReadOnlyList<TName> ExtraCanvasList => _extraCanvasList;

        /// <summary>
        /// Adding a name that is already present does nothing.
        /// </summary>
        public static void AddMainCanvas(TName name)
        {
            if (!_mainCanvasList.Contains(name))
                _mainCanvasList.Add(name);
        }

        public static void AddExtraCanvas(TName name)
        {
            if (!_extraCanvasList.Contains(name))
                _extraCanvasList.Add(name);
        }

        /// <summary>
        /// Null is rejected with ArgumentNullException here and in every other setter, so a
        /// delegate, once set, is never null.
        /// </summary>
        public static void SetCanvasChangeFunc(Func<TName, bool, UniTask<CanvasChangeResult>> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            _canvasChangeFunc = func;
        }

        public static void SetCanvasOpenedCheckAction(Func<TName, bool> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            _canvasOpenedCheckAction = action;
        }

        public static void SetApplyThemeAction(Action<TalmeroTheme> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            _applyThemeAction = action;
        }

        public static void SetApplyLocaleAction(Action<string> action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));
            _applyLocaleAction = action;
        }

        public static void SetGetCurrentMainCanvasFunc(Func<TName> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            _getCurrentMainCanvasFunc = func;
        }

        public static void SetGetCanvasTypeFunc(Func<TName, CanvasType> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            _getCanvasTypeFunc = func;
        }

        public static TName GetCurrentMainCanvas()
        {
            if (_getCurrentMainCanvasFunc == null)
                throw new InvalidOperationException("GetCurrentMainCanvasFunc is not set.");

            return _getCurrentMainCanvasFunc();
        }

        public static CanvasType GetCanvasType(TName name)
        {
            if (_getCanvasTypeFunc == null)
                throw new InvalidOperationException("GetCanvasTypeFunc is not set.");

            return _getCanvasTypeFunc(name);
        }

        public static void ApplyTheme(TalmeroTheme themeName)
        {
            if (_applyThemeAction == null)
                throw new InvalidOperationException("ApplyThemeAction is not set.");

            _applyThemeAction(themeName);
        }

        public static void ApplyLocale(string localeName)
        {
            if (_applyLocaleAction == null)
                throw new InvalidOperationException("ApplyLocaleAction is not set.");

            _applyLocaleAction(localeName);
        }

        /// <summary>
        /// Throws at once when no delegate is set, rather than returning a faulted task, because
        /// this method is not async.
        /// </summary>
        public static UniTask<CanvasChangeResult> ChangeCanvas(TName name, bool onoff)
        {
            if (_canvasChangeFunc == null)
                throw new InvalidOperationException("CanvasChangeFunc is not set.");

            return _canvasChangeFunc(name, onoff);
        }

        public static bool IsCanvasOpened(TName name)
        {
            if (_canvasOpenedCheckAction == null)
                throw new InvalidOperationException("CanvasOpenedCheckAction is not set.");

            return _canvasOpenedCheckAction(name);
        }
    }
}
