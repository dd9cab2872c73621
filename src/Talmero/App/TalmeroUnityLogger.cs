/*
 * Sends log text to the Unity console through Debug.Log, Debug.LogWarning and Debug.LogError, as
 * the ITalmeroLogger implementation. The constructor either registers OnNativeLog as the engine
 * core's callback, so native messages are routed by level onto the same methods, or clears that
 * callback. Overloads that take a context hand it to Unity only when it is a UnityEngine.Object.
 */
using UnityEngine;
using Talmero.Core;
using Talmero.IData;

namespace Talmero.App {
    /// <summary>
    /// Unity 驱动层的日志代理
    /// 负责将逻辑层的字符串输出锚定到 Unity 的 Console 上。
    /// </summary>
    public class TalmeroUnityLogger : ITalmeroLogger 
    {
        /// <param name="interceptNativeLog">是否拦截引擎内核的原生日志 (默认开启)</param>
        public TalmeroUnityLogger(bool interceptNativeLog = true) 
        {
            if (interceptNativeLog) 
            {
                // 将自身的方法注册为引擎内核的日志回调
                MeshAPI.RegisterEngineCallback(OnNativeLog);
            } 
            else 
            {
                // Passing null clears the engine callback, so native core messages stop reaching
                // the console.
                MeshAPI.RegisterEngineCallback(null);
            }
        }

        /// <summary>
        /// 拦截来自引擎内核的日志并转发给 Unity 控制台
        /// </summary>
        private void OnNativeLog(int level, string message) 
        {
            // Level 0 maps to an error and 1 to a warning; any other value, for example 2 or -1,
            // falls through to a plain Log.
            switch (level) {
                case 0: LogError(message);   break;
                case 1: LogWarning(message); break;
                default: Log(message);       break;
            }
        }

        public void Log(string message)        => Debug.Log(message);
        public void Log(string message, Colorf color) => Debug.Log(message);
        /// <summary>
        /// A null context or a non-Unity object fails the pattern match, so the message is logged
        /// without a console anchor instead of throwing.
        /// </summary>
        public void Log(string message, object context) 
        {
            // 尝试强制转换以接回 Unity 的 Console 锚点
            if (context is UnityEngine.Object unityContext) 
                Debug.Log(message, unityContext);
            else 
                Debug.Log(message);
        }
        public void Log(string message, Colorf color, object context) {
            string text = message;
            if (context is UnityEngine.Object unityContext) 
                Debug.Log(text, unityContext);
            else 
                Debug.Log(text);
        }

        public void LogError(string message)   => Debug.LogError(message);
        /// <summary>
        /// Uses the same context fallback as Log, so a plain object still produces the error line.
        /// </summary>
        public void LogError(string message, object context) {
            if (context is UnityEngine.Object unityContext) 
                Debug.LogError(message, unityContext);
            else 
                Debug.LogError(message);
        }

        public void LogWarning(string message) => Debug.LogWarning(message);
        /// <summary>
        /// Uses the same context fallback as the error overload.
        /// </summary>
        public void LogWarning(string message, object context) {
            if (context is UnityEngine.Object unityContext) 
                Debug.LogWarning(message, unityContext);
            else 
                Debug.LogWarning(message);
        }
    }
}
