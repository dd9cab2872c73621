using Cysharp.Threading.Tasks;

namespace Talmero.App
{
    /// <summary>
    /// 프로그램 종료 시점에 고객(ViewModel)이 확인할 기회를 부여하는 인터페이스.
    /// CloseSystemCommand가 OnQuitting을 emit하기 전에 등록된 모든 provider를 호출한다.
    /// 락 모드 등에서 cancellation을 호출하기 위해 사전 등록 방식 사용.
    /// </summary>
    public interface IQuitConfirmationProvider
    {
        /// <summary>
        /// 종료 직전에 호출. true = 진행, false = 취소
        /// 확인 다이얼로그를 띄우거나 graceful shutdown 수행 가능
        /// </summary>
        UniTask<bool> ConfirmQuit();
    }

    /// <summary>
    /// 종료 프로세스의 강제 진행 권한을 가진 시스템 가드 (예: ApplicationEventsService).
    /// ForceQuit 호출 시 PreQuitRequested 신호를 emit 하지 않고 OnQuitting/OnQuit으로 직행한다.
    /// </summary>
    public interface IQuitGuard
    {
        /// <summary>
        /// Providers are asked before OnQuitting, and returning false from ConfirmQuit cancels the
        /// quit.
        /// </summary>
        void SetProvider(IQuitConfirmationProvider provider);
        /// <summary>
        /// Skips PreQuitRequested and goes straight to OnQuitting/OnQuit.
        /// </summary>
        void ForceQuit();
    }
}
