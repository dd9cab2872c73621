using System;

namespace Talmero.App
{
    /// <summary>
    /// 메시지 박스 항목 ViewModel
    /// </summary>
    public class MessageBoxItemVM : TalmeroViewModel
    {
        #region 속성

        /// <summary>
        /// 표시할 제목
        /// </summary>
        public readonly TalmeroTextVM titleText = new TalmeroTextVM();

        /// <summary>
        /// 표시할 메시지
        /// </summary>
        public readonly TalmeroTextVM messageText = new TalmeroTextVM();


        /// <summary>
        /// 표시할 버튼 1
        /// </summary>
        public readonly TalmeroButtonVM button1 = new TalmeroButtonVM();

        /// <summary>
        /// 표시할 버튼 2
        /// </summary>
        public readonly TalmeroButtonVM button2 = new TalmeroButtonVM();

        /// <summary>
        /// 표시할 버튼 3
        /// </summary>
        public readonly TalmeroButtonVM button3 = new TalmeroButtonVM();


        /// <summary>
        /// 표시할 버튼 1의 텍스트
        /// </summary>
        public readonly TalmeroTextVM buttonText1 = new TalmeroTextVM();

        /// <summary>
        /// 표시할 버튼 2의 텍스트
        /// </summary>
        public readonly TalmeroTextVM buttonText2 = new TalmeroTextVM();

        /// <summary>
        /// 표시할 버튼 3의 텍스트
        /// </summary>
        public readonly TalmeroTextVM buttonText3 = new TalmeroTextVM();


        /// <summary>
        /// 표시할 버튼 1의 기능
        /// </summary>
        public Func<ICommand> btnFunc1 = null;

        /// <summary>
        /// 표시할 버튼 2의 기능
        /// </summary>
        public Func<ICommand> btnFunc2 = null;

        /// <summary>
        /// 표시할 버튼 3의 기능
        /// </summary>
        public Func<ICommand> btnFunc3 = null;

        /// <summary>
        /// 표시할 버튼 1의 기능
        /// </summary>
        public Func<Cysharp.Threading.Tasks.UniTask> btnAction1 = null;

        /// <summary>
        /// 표시할 버튼 2의 기능
        /// </summary>
        public Func<Cysharp.Threading.Tasks.UniTask> btnAction2 = null;

        /// <summary>
        /// 표시할 버튼 3의 기능
        /// </summary>
        public Func<Cysharp.Threading.Tasks.UniTask> btnAction3 = null;


        /// <summary>
        /// 타이틀 표시 여부
        /// </summary>
        public bool TitleVisible
        {
            get => _titleVisible;
            set
            {
                SetProperty(ref _titleVisible, value, nameof(TitleVisible));
            }
        }


        /// <summary>
        /// 타이틀 아이콘 그룹
        /// </summary>
        public string TitleIconGroup
        {
            get => _titleIconGroup;
            set
            {
                SetProperty(ref _titleIconGroup, value, nameof(TitleIconGroup));
            }
        }

        /// <summary>
        /// 타이틀 아이콘 키
        /// </summary>
        public string TitleIconKey
        {
            get => _titleIconKey;
            set
            {
                SetProperty(ref _titleIconKey, value, nameof(TitleIconKey));
            }
        }


        /// <summary>
        /// 타이틀 아이콘 색상 그룹
        /// </summary>
        public string TitleIconColorGroup
        {
            get => _titleIconColorGroup;
            set
            {
                SetProperty(ref _titleIconColorGroup, value, nameof(TitleIconColorGroup));
            }
        }

        /// <summary>
        /// 타이틀 아이콘 색상 키
        /// </summary>
        public string TitleIconColorKey
        {
            get => _titleIconColorKey;
            set
            {
                SetProperty(ref _titleIconColorKey, value, nameof(TitleIconColorKey));
            }
        }


        /// <summary>
        /// 버튼 테마 1
        /// </summary>
        public MessageBoxButtonType ButtonTheme1
        {
            get => _buttonTheme1;
            set
            {
                SetProperty(ref _buttonTheme1, value, nameof(ButtonTheme1));
            }
        }

        /// <summary>
        /// 버튼 테마 2
        /// </summary>
        public MessageBoxButtonType ButtonTheme2
        {
            get => _buttonTheme2;
            set
            {
                SetProperty(ref _buttonTheme2, value, nameof(ButtonTheme2));
            }
        }

        /// <summary>
        /// 버튼 테마 3
        /// </summary>
        public MessageBoxButtonType ButtonTheme3
        {
            get => _buttonTheme3;
            set
            {
                SetProperty(ref _buttonTheme3, value, nameof(ButtonTheme3));
            }
        }
        #endregion


        /// <summary>
        /// 종료 처리를 위한 기반 필드
        /// </summary>
        private bool _stop = false;


        /// <summary>
        /// 버튼 종료 처리
        /// </summary>
        private System.Action<MessageBoxItemVM> _endAction = null;

        /// <summary>
        /// 버튼1의 테마
        /// </summary>
        private MessageBoxButtonType _buttonTheme1 = default;

        /// <summary>
        /// 버튼2의 테마
        /// </summary>
        private MessageBoxButtonType _buttonTheme2 = default;

        /// <summary>
        /// 버튼3의 테마
        /// </summary>
        private MessageBoxButtonType _buttonTheme3 = default;


        /// <summary>
        /// 타이틀 표시 여부
        /// </summary>
        private bool _titleVisible = false;


        /// <summary>
        /// 타이틀 아이콘 그룹
        /// </summary>
        private string _titleIconGroup = null;

        /// <summary>
        /// 타이틀 아이콘 키
        /// </summary>
        private string _titleIconKey = null;


        /// <summary>
        /// 타이틀 아이콘 색상 그룹
        /// </summary>
        private string _titleIconColorGroup = null;

        /// <summary>
        /// 타이틀 아이콘 색상 키
        /// </summary>
        private string _titleIconColorKey = null;


        /// <summary>
        /// 생성자
        /// </summary>
        public MessageBoxItemVM(Action<MessageBoxItemVM> encAction) : base()
        {
            // 버튼 클릭 명령 설정
            button1.clickCommandFunc = Button1ClickCommand;
            // The commands are built lazily on each click, so btnFunc and btnAction fields set
            // after construction still take effect.
            button2.clickCommandFunc = Button2ClickCommand;
            button3.clickCommandFunc = Button3ClickCommand;

            // The caller-supplied callback, used by MessageBoxVM to remove and dispose this item.
            _endAction = encAction;
        }


        /// <summary>
        /// 종료까지 대기합니다.
        /// </summary>
        public async Cysharp.Threading.Tasks.UniTask Wait()
        {
            // Polls once per frame until a button's end command or Dispose sets _stop.
            while (!_stop)
            {
                await Cysharp.Threading.Tasks.UniTask.Yield();
            }
        }


        /// <summary>
        /// 종료 후 호출 함수를 반환합니다.
        /// </summary>
        private ICommand EndAction()
        {
            return new ActionCommand(() =>
            {
                // _stop is set before the callback, because the callback may dispose this item.
                _stop = true;
                _endAction?.Invoke(this);
            });
        }

        /// <summary>
        /// 비동기 명령을 생성합니다.
        /// </summary>
        /// <param name="func">비동기 함수</param>
        /// <returns>비동기 명령</returns>
        private ICommand GetAsyncCommand(Func<Cysharp.Threading.Tasks.UniTask> func)
        {
            if (func == null)
            {
                return null;
            }

            // A null function yields no command, so the button skips the async step.
            return new AsyncActionCommand(func);
        }


        /// <summary>
        /// 버튼 1 클릭 시 실행할 명령을 반환합니다.
        /// </summary>
        private ICommand Button1ClickCommand()
        {
            // The end command always runs last, after the sync command and then the async one, so
            // the box closes only once they have finished.
            ICommand endAction = EndAction();
            ICommand btnAction = btnFunc1?.Invoke();
            ICommand asyncAction = GetAsyncCommand(btnAction1);

            if (btnAction == null && asyncAction == null)
            {
                return endAction;
            }

            if (btnAction == null)
            {
                return new CommandSequence(asyncAction, endAction); ;
            }

            if (asyncAction == null)
            {
                return new CommandSequence(btnAction, endAction); ;
            }

            return new CommandSequence(btnAction, asyncAction, endAction);
        }

        /// <summary>
        /// 버튼 2 클릭 시 실행할 명령을 반환합니다.
        /// </summary>
        private ICommand Button2ClickCommand()
        {
            ICommand endAction = EndAction();
            ICommand btnAction = btnFunc2?.Invoke();
            ICommand asyncAction = GetAsyncCommand(btnAction2);

            if (btnAction == null && asyncAction == null)
            {
                return endAction;
            }

            if (btnAction == null)
            {
                return new CommandSequence(asyncAction, endAction); ;
            }

            if (asyncAction == null)
            {
                return new CommandSequence(btnAction, endAction); ;
            }

            return new CommandSequence(btnAction, asyncAction, endAction);
        }

        /// <summary>
        /// 버튼 3 클릭 시 실행할 명령을 반환합니다.
        /// </summary>
        private ICommand Button3ClickCommand()
        {
            ICommand endAction = EndAction();
            ICommand btnAction = btnFunc3?.Invoke();
            ICommand asyncAction = GetAsyncCommand(btnAction3);

            if (btnAction == null && asyncAction == null)
            {
                return endAction;
            }

            if (btnAction == null)
            {
                return new CommandSequence(asyncAction, endAction); ;
            }

            if (asyncAction == null)
            {
                return new CommandSequence(btnAction, endAction); ;
            }

            return new CommandSequence(btnAction, asyncAction, endAction);
        }

        /// <summary>
        /// 모든 리소스를 정리합니다.
        /// </summary>
        protected override void DisposeImpl()
        {
            // Setting _stop also releases anyone awaiting Wait when the box is disposed without a
            // click.
            _stop = true;
            _endAction = null;

            btnFunc1 = null;
            btnFunc2 = null;
            btnFunc3 = null;

            btnAction1 = null;
            btnAction2 = null;
            btnAction3 = null;
        }
    }
}
