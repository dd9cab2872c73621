using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Talmero.App
{
    /// <summary>
    /// 애플리케이션 종료 시도를 감지하고,
    /// 제공자(Provider)가 승인하면 실제 종료까지 진행하는 가드.
    /// </summary>
    public class ApplicationQuitGuard : IQuitGuard
    {
        private IQuitConfirmationProvider _provider;

        private bool _quitConfirmed = false;
        private bool _quitPending = false;   // 여러 번 WantsToQuit가 와도 한 번만 처리

        public ApplicationQuitGuard()
        {
            Application.wantsToQuit -= OnWantsToQuit;
            Application.wantsToQuit += OnWantsToQuit;
        }
        
        public void SetProvider(IQuitConfirmationProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Unity가 종료하고자 할 때 호출됨.
        /// false를 반환하면 일단 종료를 막고, 
        /// provider의 결과에 따라 직접 Application.Quit() 호출.
        /// </summary>
        private bool OnWantsToQuit()
        {
            if (_quitConfirmed)
                return true;

            // provider가 아직 null이면? → 예외 방지: 항상 허용하도록 처리
            if (_provider == null)
                return true;

            // 종료 프로세스가 이미 진행 중이면 다시 패스
            if (_quitPending)
                return false;

            _quitPending = true;

            // 비동기 로직 시작 (UI 대화상자 등)
            HandleQuitAsync().Forget();

            // 여기서 무조건 false를 반환함
            return false;
        }

        #region Async Logic

        /// <summary>
        /// Quit 요청을 처리하는 실제 비동기 함수
        /// </summary>
        private async UniTaskVoid HandleQuitAsync()
        {
            // 제공자에게 승인 요청
            bool allowQuit = await _provider.ConfirmQuit();

            _quitPending = false;

            if (allowQuit)
            {
                _quitConfirmed = true;

                // 실제 종료
                DoQuit();
            }
        }
        #endregion

        public void ForceQuit()
        {
            _quitConfirmed = true;
            DoQuit();
        }

        private void DoQuit()
        {
#if UNITY_EDITOR
            UnityEditor.EditorApplication.isPlaying = false;
#else
            Application.Quit();
#endif
        }
    }
}
