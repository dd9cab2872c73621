/*
 * Provides three static calls that return empty awaitable structs, and each struct forwards
 * GetAwaiter to the matching UniTask thread switch.
 */
using Cysharp.Threading.Tasks;

namespace Talmero.App
{
	/// <summary>
	/// Wraps UniTask thread switches so callers can write "await TalmeroTask.SwitchToMainThread()"
	/// without referencing UniTask.
	/// </summary>
	public class TalmeroTask
	{
		/// <summary>
		/// Await works on any type with a GetAwaiter method, so this stateless struct only forwards
		/// to UniTask, and the switch is requested when the await begins.
		/// </summary>
		public readonly struct SwitchToTaskPoolAwaitable
		{
			public Cysharp.Threading.Tasks.SwitchToTaskPoolAwaitable.Awaiter GetAwaiter()
			{
				return UniTask.SwitchToTaskPool().GetAwaiter();
			}
		}

		public readonly struct SwitchToThreadPoolAwaitable
		{
			public Cysharp.Threading.Tasks.SwitchToThreadPoolAwaitable.Awaiter GetAwaiter()
			{
				return UniTask.SwitchToThreadPool().GetAwaiter();
			}
		}

		public readonly struct SwitchToMainThreadAwaitable
		{
			public Cysharp.Threading.Tasks.SwitchToMainThreadAwaitable.Awaiter GetAwaiter()
			{
				return UniTask.SwitchToMainThread().GetAwaiter();
			}
		}

		/// <summary>
		/// Returns default because the struct carries no state.
		/// </summary>
		public static TalmeroTask.SwitchToTaskPoolAwaitable SwitchToTaskPool()
		{
			return default(TalmeroTask.SwitchToTaskPoolAwaitable);
		}

		public static TalmeroTask.SwitchToThreadPoolAwaitable SwitchToThreadPool()
		{
			return default(TalmeroTask.SwitchToThreadPoolAwaitable);
		}

		public static TalmeroTask.SwitchToMainThreadAwaitable SwitchToMainThread()
		{
			return default(TalmeroTask.SwitchToMainThreadAwaitable);
		}
	}
}
