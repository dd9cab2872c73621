using System;
using System.Threading;

namespace Talmero.Core
{
    /// <summary>
    /// Runs callbacks on the thread of the context set by SetSynchronizationContext. On that thread,
    /// or before a context is set, a callback runs at once; from another thread an action is
    /// posted and a function waits for its result. A null delegate is ignored.
    /// </summary>
    public static class EventDispatcher
    {
        private static SynchronizationContext _context;

        public static void SetSynchronizationContext(SynchronizationContext context)
        {
            _context = context;
        }

        private static bool RunsHere => _context == null || SynchronizationContext.Current == _context;

        public static void InvokeAction(Action action)
        {
            if (action == null) return;
            if (RunsHere) action();
            else _context.Post(_ => action(), null);
        }

        public static void InvokeAction<T1>(Action<T1> action, T1 arg1)
        {
            if (action == null) return;
            if (RunsHere) action(arg1);
            else _context.Post(_ => action(arg1), null);
        }

        public static void InvokeAction<T1, T2>(Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            if (action == null) return;
            if (RunsHere) action(arg1, arg2);
            else _context.Post(_ => action(arg1, arg2), null);
        }

        public static void InvokeAction<T1, T2, T3>(Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
        {
            if (action == null) return;
            if (RunsHere) action(arg1, arg2, arg3);
            else _context.Post(_ => action(arg1, arg2, arg3), null);
        }

        public static void InvokeAction<T1, T2, T3, T4>(Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            if (action == null) return;
            if (RunsHere) action(arg1, arg2, arg3, arg4);
            else _context.Post(_ => action(arg1, arg2, arg3, arg4), null);
        }

        public static TResult InvokeFunc<T, TResult>(Func<T, TResult> func, T arg)
        {
            if (RunsHere) return func(arg);

            TResult result = default;
            _context.Send(_ => result = func(arg), null);
            return result;
        }
    }
}
