using System;

namespace Talmero.App
{
    /// <summary>
    /// 토글 ViewModel
    /// </summary>
    public class TalmeroToggleVM : TalmeroViewModel
    {
        /// <summary>
        /// 활성화 여부
        /// </summary>
        private bool _isOn = false;

        /// <summary>
        /// 불리언 모델
        /// </summary>
        private ValueTypeModel<bool> _model = null;


        /// <summary>
        /// 클릭 명령 생성 함수
        /// </summary>
        public Func<ICommand> clickCommandFunc = null;

        /// <summary>
        /// 토글과 함께 클릭 명령 생성 함수
        /// </summary>
        public Func<TalmeroToggleVM, ICommand> clickCommandFuncWithToggle = null;


        /// <summary>
        /// 활성화 여부 콜백
        /// </summary>
        public bool IsOn
        {
            get => _isOn;

            set
            {
                SetProperty(ref _isOn, value, nameof(IsOn));
            }
        }


        /// <summary>
        /// 토글 상태 전환
        /// </summary>
        public void Toggle()
        {
            // While a bool model is bound, Toggle does nothing; IsOn then follows only the model
            // through OnPropertyChangedImpl.
            if (_model == null)
            {
                IsOn = !IsOn;
            }
        }


        /// <summary>
        /// 클릭 명령 콜백
        /// </summary>
        public ICommand ClickedCommand => GetCommand();


        /// <summary>
        /// 클릭 명령 생성
        /// </summary>
        /// <returns>클릭 명령</returns>
        private ICommand GetCommand()
        {
            // Both functions are called on every read of ClickedCommand, so each read builds fresh
            // commands.
            ICommand commandOnly = clickCommandFunc?.Invoke();
            ICommand commandWithToggle = clickCommandFuncWithToggle?.Invoke(this);

            if (commandOnly == null)
            {
                return commandWithToggle;
            }

            if (commandWithToggle == null)
            {
                return commandOnly;
            }

            // When both exist, the plain command runs before the toggle-aware one.
            return new CommandSequence(commandOnly, commandWithToggle);
        }


        /// <summary>
        /// 내부 종료 구현 메서드
        /// </summary>
        protected override void DisposeImpl()
        {
            // Only the command functions are dropped; the model reference is cleared by UnbindAll
            // in the base Dispose.
            clickCommandFunc = null;
            clickCommandFuncWithToggle = null;
        }


        /// <summary>
        /// 모델 바인딩 구현 함수
        /// </summary>
        /// <param name="model">모델</param>
        /// <returns>성공 여부</returns>
        protected override bool BindModelImpl(IModel model)
        {
            // Only ValueTypeModel<bool> is accepted; any other model makes the base Bind fail and
            // log an error.
            if (model is ValueTypeModel<bool> boolModel)
            {
                _model = boolModel;
                return true;
            }

            return false;
        }

        /// <summary>
        /// 모델로부터 초기화하는 구현 함수
        /// </summary>
        protected override void InitializeFromModelsImpl()
        {
            if (_model != null)
            {
                IsOn = _model.Value;
            }
        }

        /// <summary>
        /// 프로퍼티 변경 구현 함수
        /// </summary>
        /// <param name="model">모델</param>
        /// <param name="name">프로퍼티 이름</param>
        protected override void OnPropertyChangedImpl(IModel model, string name)
        {
            // Events from other bound models are ignored, whatever property name they carry.
            if (_model != model)
            {
                return;
            }

            IsOn = _model.Value;
        }

        /// <summary>
        /// 모델 바인딩 해제 구현 함수
        /// </summary>
        /// <param name="model">모델</param>
        protected override void UnbindModelImpl(IModel model)
        {
            if (_model == model)
            {
                _model = null;
            }
        }
    }
}
