/*
 * Routes logging and debug drawing to whatever the host installs. Log calls go to a replaceable
 * ITalmeroLogger and do nothing while none is set; draw calls go to public delegate fields that
 * stay null until assigned. Planes from three points and box outlines are reduced to calls on
 * those same delegates, with green and 20 seconds as the default colour and duration. The debugger
 * helper breaks only when a debugger is attached.
 */
using System;
using System.Diagnostics;

namespace Talmero.Core
{
    public static class TalmeroDebug
    {
        /// <summary>
        /// Null until SetLogger runs; every Log, LogError and LogWarning goes through ?., so
        /// messages are dropped while it is null.
        /// </summary>
        private static ITalmeroLogger _logger;

        public static bool HasLogger => _logger != null;

        /// <summary>
        /// Replaces any earlier logger; passing null turns logging off again.
        /// </summary>
        public static void SetLogger(ITalmeroLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls from callers compiled without DEBUG, and the argument
        /// is then not evaluated either.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Assert(bool condition)
        {
        }

        [Conditional("DEBUG")]
        public static void Assert(bool condition, string message)
        {
        }

        #region Call Extension funcs

        /// <summary>
        /// Renderers supplied by the host: line and ray take start, end or direction, colour and
        /// duration in that order; plane takes normal, center, edge count and radius.
        /// </summary>
        public static Action<Vector3d, Vector3d, Colorf, float> drawLine;
        public static Action<Vector3d, Vector3d, Colorf, float> drawRay;
        public static Action<Vector3d, Vector3d, int, float> drawPlane;

        public static void DrawLine(in Vector3d start, in Vector3d end, in Colorf color, float duration)
        {
            if (drawLine != null) drawLine(start, end, color, duration);
        }

        public static void DrawLine(in Vector3d start, in Vector3d end, in Colorf color)
        {
            // The overloads without a duration use 20 seconds, and those without a colour also use
            // green.
            if (drawLine != null) drawLine(start, end, color, 20.0f);
        }

        public static void DrawLine(in Vector3d start, in Vector3d end)
        {
            if (drawLine != null) drawLine(start, end, Colorf.green, 20.0f);
        }

        public static void DrawRay(in Vector3d start, in Vector3d dir, in Colorf color, float duration)
        {
            if (drawRay != null) drawRay(start, dir, color, duration);
        }

        public static void DrawRay(in Vector3d start, in Vector3d dir, in Colorf color)
        {
            if (drawRay != null) drawRay(start, dir, color, 20.0f);
        }

        public static void DrawRay(in Vector3d start, in Vector3d dir)
        {
            if (drawRay != null) drawRay(start, dir, Colorf.green, 20.0f);
        }

        public static void Log(string message) => _logger?.Log(message);

        public static void Log(string message, object context) => _logger?.Log(message, context);

        public static void Log(string message, Colorf color) => _logger?.Log(message, color);

        public static void Log(string message, Colorf color, object context) => _logger?.Log(message, color, context);

        public static void LogError(string message) => _logger?.LogError(message);

        public static void LogError(string message, object context) => _logger?.LogError(message, context);

        public static void LogWarning(string message) => _logger?.LogWarning(message);

        public static void LogWarning(string message, object context) => _logger?.LogWarning(message, context);

        public static void DrawPlane(Vector3d normal, Vector3d center, int edges = 4, float radius = 3f)
        {
            if (drawPlane != null) drawPlane(normal, center, edges, radius);
        }

        /// <summary>
        /// The normal is the normalized cross product of the two edges leaving v1, and the center
        /// is the centroid. Example: (0,0,0), (1,0,0), (0,1,0) give normal (0,0,1) and center (1/3,
        /// 1/3, 0).
        /// </summary>
        public static void DrawPlane(Vector3d v1, Vector3d v2, Vector3d v3, int edges = 4, float radius = 3f)
        {
            var vecA = v2 - v1;
            var vecB = v3 - v1;
            Vector3d normal = Vector3d.Cross(vecA, vecB).Normalized;
            Vector3d center = (v1 + v2 + v3) / 3;
            DrawPlane(normal, center, edges, radius);
        }

        public static void DrawBoundBox(AxisAlignedBox3d bounds)
        {
            DrawBoundBox(bounds.Max, bounds.Min);
        }

        public static void DrawBoundBox(Vector3d min, Vector3d max)
        {
            DrawBoundBox(min, max, Colorf.green);
        }

        public static void DrawBoundBox(Vector3d min, Vector3d max, Colorf color)
        {
            DrawBoundBox(min, max, color, 20.0f);
        }

        /// <summary>
        /// Builds the eight corners from min and max and draws the 12 edges, joining each corner to
        /// the three corners that differ from it in one coordinate; v1 is the all-max corner and v5
        /// the all-min corner.
        /// </summary>
        public static void DrawBoundBox(Vector3d min, Vector3d max, Colorf color, float duration)
        {
            var v1 = new Vector3d(max.x, max.y, max.z);
            var v2 = new Vector3d(min.x, max.y, max.z);
            var v3 = new Vector3d(max.x, min.y, max.z);
            var v4 = new Vector3d(min.x, min.y, max.z);
            var v5 = new Vector3d(min.x, min.y, min.z);
            var v6 = new Vector3d(max.x, min.y, min.z);
            var v7 = new Vector3d(min.x, max.y, min.z);
            var v8 = new Vector3d(max.x, max.y, min.z);

            //Draw Up
            DrawLine(v1, v2, color, duration);
            DrawLine(v1, v3, color, duration);
            DrawLine(v1, v8, color, duration);

            //Draw Bottom
            DrawLine(v5, v6, color, duration);
            DrawLine(v5, v7, color, duration);
            DrawLine(v5, v4, color, duration);


            //Draw side edge
            DrawLine(v2, v7, color, duration);
            DrawLine(v2, v4, color, duration);

            DrawLine(v3, v6, color, duration);
            DrawLine(v3, v4, color, duration);


            DrawLine(v8, v6, color, duration);
            DrawLine(v7, v8, color, duration);
        }

        public static void DrawBox(in AxisAlignedBox3d box, in Colorf color, float duration)
        {
            DrawBoundBox(box.Min, box.Max, color, duration);            
        }
        #endregion

        #region DebugUtils

        /// <summary>
        /// Breaks only with a debugger attached; otherwise it returns without effect.
        /// </summary>
        public static void BreakToDebugger()
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        #endregion

        /// <summary>
        /// Compiled out of callers built without DEBUG. On a false value it either requests a break
        /// or throws an Exception carrying message, depending on DebugBreakOnDevAssert.
        /// </summary>
        [Conditional("DEBUG")]
        private static void DevAssert(bool value, string message = "DevAssert")
        {
            if (!value)
            {
                if (DebugBreakOnDevAssert)
                {
                    TalmeroDebug.BreakToDebugger();
                }
                else
                {
                    throw new Exception(message);
                }

            }
        }

        /// <summary>
        /// When true, a failed DevAssert requests a break instead of throwing, and without an
        /// attached debugger execution simply continues.
        /// </summary>
        public static bool DebugBreakOnDevAssert = false;
    }
}
