/*
 * Routes native log output to managed callbacks. Registering a callback stores it and gives the
 * native side a static forwarding method; that method converts the native string with StringUtils
 * and passes the level and text to the stored callback. Passing null clears both and unregisters
 * on the native side. The delegate fields keep the forwarding delegates referenced, so the garbage
 * collector cannot reclaim them while native code may still call them.
 */
using Talmero.Core;

namespace Talmero.CMesh
{
	public static class Interface
	{
		private static TalmeroLogCallback _secondLogCallback = null;
		private static TalmeroLogCallback _interceptLogCallback = null;
		private static LogCallback _nativeSecondLogCallback = null;
		private static LogCallback _nativeInterceptLogCallback = null;

		private static void CMeshSecnodLogger(int level, CString str)
		{
			if (_secondLogCallback == null) return;
			string message = StringUtils.TalmeroStringToString(str);
			_secondLogCallback.Invoke(level, message);
		}

		private static void CMeshInterceptLogger(int level, CString str)
		{
			if (_interceptLogCallback == null) return;
			string message = StringUtils.TalmeroStringToString(str);
			_interceptLogCallback.Invoke(level, message);
		}

		public static void RegisterLogCallback(TalmeroLogCallback callback)
		{
			_secondLogCallback = callback;
			if (callback == null)
			{
				_nativeSecondLogCallback = null;
				CMethod.Talmero_SetSecondOutputLogCallback(null);
			}
			else
			{
				_nativeSecondLogCallback = CMeshSecnodLogger;
				CMethod.Talmero_SetSecondOutputLogCallback(_nativeSecondLogCallback);
			}
		}

		/// <summary>
		/// Same registration flow as RegisterLogCallback, but it uses the native intercept hook.
		/// </summary>
		public static void InterceptLogCallback(TalmeroLogCallback callback)
		{
			_interceptLogCallback = callback;
			if (callback == null)
			{
				_nativeInterceptLogCallback = null;
				CMethod.Talmero_SetInterceptLogCallback(null);
			}
			else
			{
				_nativeInterceptLogCallback = CMeshInterceptLogger;
				CMethod.Talmero_SetInterceptLogCallback(_nativeInterceptLogCallback);
			}
		}

		public static void SetNativeLogEnable(bool enable)
		{
			// Toggles native logging independently of any registered callback.
			CMethod.Talmero_SetLogging(enable);
		}
	}
}
