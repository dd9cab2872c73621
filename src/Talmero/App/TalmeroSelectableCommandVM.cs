using Talmero.Core;
using System;

namespace Talmero.App
{
    public class TalmeroSelectableCommandVM : TalmeroViewModel
    {
        /// <summary>
        /// 선택 상태
        /// </summary>
        public enum SelectionState
        {
            Enter,
            Down,
            Up,
            Exit,
        }


        /// <summary>
        /// 명령 생성 함수
        /// </summary>
        private Func<SelectionState, ICommand> _func = null;


        /// <summary>
        /// 명령 반환
        /// </summary>
        /// <param name="state">선택 상태</param>
        /// <returns>선택 상태에 따른 명령</returns>
        public ICommand GetCommand(SelectionState state)
        {
            // With no function set, every state yields null, so the view must accept a null
            // command.
            if (_func != null) return _func(state);
            return null;
        }


        /// <summary>
        /// ViewModel 생성
        /// </summary>
        /// <param name="func">명령 생성 함수</param>
        public TalmeroSelectableCommandVM(Func<SelectionState, ICommand> func)
        {
            _func = func;
        }

        /// <summary>
        /// 명령 생성 함수 설정
        /// </summary>
        /// <param name="func">명령 생성 함수</param>
        public void SetCommandFunc(Func<SelectionState, ICommand> func)
        {
            // Replaces the function given to the constructor; null turns off every state's
            // command.
            _func = func;
        }
    }
}
