using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Talmero.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Talmero.App
{
    /// <summary>
    /// 테마 토큰 슬롯 하나: 인스펙터 라벨과 그룹/키 멤버 이름.
    /// </summary>
    public readonly struct ThemeTokenSlot
    {
        public readonly string Label;      // 인스펙터에 표시할 이름
        public readonly string GroupPath;  // 그룹 멤버 이름
        public readonly string KeyPath;    // 키 멤버 이름

        public ThemeTokenSlot(string label, string groupPath, string keyPath)
        {
            Label = label;
            GroupPath = groupPath;
            KeyPath = keyPath;
        }
    }

    /// <summary>
    /// Base view. Wraps every subclass hook in try/catch so a failing hook is logged instead of
    /// breaking binding or lifecycle, and manages view-model binding, theme and locale.
    /// </summary>
    public abstract class TalmeroView : MonoBehaviour, IView
    {
        [SerializeField]
        [HideInInspector]
        bool _editorFoldout;

        /// <summary>
        /// Makes InitializeComponentImpl run once, whether Awake or Bind gets there first.
        /// </summary>
        private bool _componentInitialized = false;
        protected bool _initScheduled = false;

        [HideInInspector]
        [SerializeField]
        bool _editorFoldoutChilds = true;

        [HeaderAttribute("Internal fields")]
        [SerializeField][ReadOnly]
        protected TalmeroTheme _currentTheme;
        [SerializeField][ReadOnly]
        protected string _currentLocale = "en-US";
        [SerializeField][ReadOnly]
        protected string _typeName = "default";

        [HeaderAttribute("theme & locale key")]
        [SerializeField]
        protected string _themeGroup;
        [SerializeField]
        protected string _themeKey;
        [SerializeField]
        protected string _localeGroup;
        [SerializeField]
        protected string _localeKey;

        /// <summary>
        /// Starts true so the first InitializeWithFlag call runs the view setup.
        /// </summary>
        protected bool _needInitialize = true;

        protected List<IViewModel> _bindViewModels = new List<IViewModel>();

        private CancellationTokenSource _initCts;

        private static readonly ThemeTokenSlot[] s_baseThemeSlots = new ThemeTokenSlot[]
        {
            new ThemeTokenSlot("Theme", "_themeGroup", "_themeKey")
        };

        /// <summary>
        /// 이 컴포넌트가 기본 테마 키(_themeGroup/_themeKey)를 쓰는가?
        /// </summary>
        public virtual bool UseBaseTheme => false;
        /// <summary>
        /// 이 컴포넌트가 기본 로컬라이즈 키(_localeGroup/_localeKey)를 쓰는가? (UseBaseTheme과 독립)
        /// </summary>
        public virtual bool UseBaseLocale => false;

        /// <summary>
        /// 색인 키를 바꾸면 다시 칠할 슬롯 목록.
        /// 기본 테마를 쓰는 곳은 항상 (Theme, _themeGroup, _themeKey) 하나.
        /// </summary>
        public virtual IReadOnlyList<ThemeTokenSlot> ThemeTokenSlots =>
            UseBaseTheme ? s_baseThemeSlots : Array.Empty<ThemeTokenSlot>();

        /// <summary>
        /// 에디터 코드 생성에서 이 컴포넌트가 속할 LayoutGroup 타입.
        /// </summary>
        public virtual Type LayoutGroupType => typeof(LayoutGroup);

        public static TalmeroTheme globalTheme = TalmeroTheme.None;
        public static string globalLocale = "en-US";

        public TalmeroTheme CurrentTheme { get { return _currentTheme; } }
        public string CurrentLocale { get { return _currentLocale; } }
        public string ThemeGroup { get { return _themeGroup; } }
        public string ThemeKey { get { return _themeKey; } }
        public string LocaleGroup { get { return _localeGroup; } }
        public string LocaleKey { get { return _localeKey; } }

        protected bool IsActivate
        {
            get { return this.isActiveAndEnabled; }
        }
        /// <summary>
        /// 기본 테마를 쓰고 테마 그룹/키가 모두 지정되었는가.
        /// </summary>
        protected virtual bool HasTheme => UseBaseTheme && !string.IsNullOrEmpty(_themeGroup) && !string.IsNullOrEmpty(_themeKey);
        /// <summary>기본 로컬라이즈를 쓰고 로컬라이즈 그룹/키가 모두 지정되었는가.</summary>
        protected virtual bool HasLocale => UseBaseLocale && !string.IsNullOrEmpty(_localeGroup) && !string.IsNullOrEmpty(_localeKey);

        private void OnEnable()
        {
            // 플레이 중이면 현재 전역 테마/로컬라이즈를 반영한다.
            if (Application.isPlaying)
            {
                this.ApplyTheme(globalTheme, forced: false);
                this.ApplyLocale(globalLocale, forced: false);
            }

            try
            {
                OnEnableImpl();
            }
            catch (NotImplementedException)
            {
                TalmeroDebug.LogWarning($"[{_typeName}] OnEnableImpl not implemented", this);
            }
            catch (Exception ex)
            {
                TalmeroDebug.LogError($"[{_typeName}] Error in OnEnableImpl: {ex}", this);
            }
        }

        private void OnDisable()
        {
            try
            {
                OnDisableImpl();
            }
            catch (NotImplementedException)
            {
                TalmeroDebug.LogWarning($"[{_typeName}] OnDisableImpl not implemented", this);
            }
            catch (Exception ex)
            {
                TalmeroDebug.LogError($"[{_typeName}] Error in OnDisableImpl: {ex}", this);
            }
        }

        protected virtual void OnValidate()
        {
        }

        private void Awake()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            if (_componentInitialized)
                return;

            _componentInitialized = true;
            _typeName = GetType().Name;

            try
            {
                InitializeComponentImpl();
            }
            catch (NotImplementedException)
            {
                TalmeroDebug.LogWarning($"[{_typeName}] InitializeComponent not implemented", this);
            }
            catch (Exception ex)
            {
                TalmeroDebug.LogError($"[{_typeName}] Error initializing component: {ex}", this);
            }
        }

        /// <summary>
        /// 초기화를 실행합니다.
        /// </summary>
        protected void InitializeWithFlag()
        {
            // Returns early when nothing is pending, so repeated calls do not re-run
            // InitializeViewImpl.
            if (!_needInitialize)
                return;

            try
            {
                InitializeViewImpl();
            }
            catch (NotImplementedException)
            {
                TalmeroDebug.LogWarning($"[{_typeName}] InitializeView not implemented", this);
            }
            catch (Exception ex)
            {
                TalmeroDebug.LogError($"[{_typeName}] Error initializing view: {ex}", this);
            }
            // The flag is cleared even when InitializeViewImpl throws, so a failing setup is not
            // retried until initialisation is requested again.
            _needInitialize = false;
        }

        /// <summary>
        /// 뷰 컴포넌트를 초기화합니다.
        /// </summary>
        protected virtual void InitializeComponentImpl()
        {
            // 하위 클래스에서 필요한 초기화 작업을 수행합니다.
        }

        /// <summary>
        /// 테마를 적용합니다.
        /// </summary>
        /// <param name="theme">적용할 테마</param>
        protected virtual void ApplyThemeImpl(TalmeroTheme theme)
        {
            // 하위 클래스에서 테마 적용 로직을 구현합니다.
        }

        /// <summary>
        /// 로캘라이즈를 적용합니다.
        /// </summary>
        /// <param name="locale">적용할 로캘 식별자</param>
        protected virtual void ApplyLocaleImpl(string locale)
        {

        }

        /// <summary>
        /// 바인딩된 뷰 모델의 속성이 변경되었을 때 호출됩니다.
        /// </summary>
        /// <param name="vm">속성이 변경된 뷰 모델</param>
        /// <param name="name">변경된 속성의 이름</param>
        protected virtual void OnPropertyChangedImpl(IViewModel vm, string name)
        {

        }

        /// <summary>
        /// 뷰의 UI 요소들을 초기화합니다.
        /// </summary>
        protected virtual void InitializeViewImpl()
        {
            // 하위 클래스에서 뷰 초기화 로직을 구현합니다.
        }

        /// <summary>
        /// 뷰가 활성화될 때 호출되어 필요한 초기화 작업을 수행합니다.
        /// </summary>
        protected virtual void OnEnableImpl()
        {
        }

        /// <summary>
        /// 뷰가 비활성화될 때 호출되어 필요한 정리 작업을 수행합니다.
        /// </summary>
        protected virtual void OnDisableImpl()
        {
        }

        /// <summary>
        /// 속성 변경 알림을 받았을 때 호출됩니다.
        /// </summary>
        /// <param name="sender">속성 변경 보낸 객체</param>
        /// <param name="name">변경된 속성 이름</param>
        protected void OnPropertyChanged(object sender, string name)
        {
            if (sender is IViewModel vm)
            {
                try
                {
                    OnPropertyChangedImpl(vm, name);
                }
                catch (NotImplementedException)
                {
                    TalmeroDebug.LogWarning($"[{_typeName}] OnPropertyChangedImpl not implemented", this);
                }
                catch (Exception ex)
                {
                    TalmeroDebug.LogError($"[{_typeName}] Error in OnPropertyChangedImpl: {ex}", this);
                }
            }
            else
            {
                TalmeroDebug.LogError($"[{_typeName}] OnPropertyChanged called with unsupported sender type: {sender?.GetType().FullName}", this);

            }
        }

        /// <summary>
        /// 뷰 모델이 Dispose될 때 호출되어 연결을 해제합니다.
        /// </summary>
        /// <param name="vm"></param>
        protected void OnViewModelDisposeEvent(IViewModel vm)
        {
            Unbind(vm);
        }

        /// <summary>
        /// 지정된 뷰 모델이 현재 이 뷰에 바인딩되어 있는지 확인합니다.
        /// </summary>
        /// <param name="vm">확인할 뷰 모델</param>
        /// <returns>바인딩된 경우 true, 그렇지 않으면 false</returns>
        public bool HasViewModel(TalmeroViewModel vm)
        {
            if (vm == null)
                return false;

            foreach (var viewModel in _bindViewModels)
            {
                if (viewModel == vm)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 지정된 인덱스의 뷰 모델을 가져옵니다.
        /// </summary>
        /// <param name="index">가져올 뷰 모델의 인덱스</param>
        /// <returns>해당 인덱스의 뷰 모델, 인덱스가 범위를 벗어나면 null</returns>
        public TalmeroViewModel GetViewModel(int index = 0)
        {
            if (index < 0 || index >= _bindViewModels.Count)
            {
                TalmeroDebug.LogError($"[{_typeName}] GetViewModel index out of range: {index}", this);
                return null;
            }

            return _bindViewModels[index] as TalmeroViewModel;
        }

        /// <summary>
        /// 바인딩된 뷰 모델 중 T 타입인 첫 번째를 가져옵니다. 없으면 null.
        /// </summary>
        public T GetViewModel<T>() where T : TalmeroViewModel
        {
            foreach (var viewModel in _bindViewModels)
            {
                if (viewModel is T typed)
                    return typed;
            }
            return null;
        }

        /// <summary>
        /// 지정된 테마를 이 뷰에 적용합니다.
        /// </summary>
        /// <param name="theme">적용할 테마</param>
        /// <param name="forced">강제 적용 여부</param>
        public void ApplyTheme(TalmeroTheme theme, bool forced = false)
        {
            // Without a theme key the theme is only recorded, so a later SetThemeKey repaints with
            // it.
            if (!this.HasTheme)
            {
                _currentTheme = theme;
                return;
            }

            // In edit mode the helper is initialised on demand. In play mode the call returns
            // without updating _currentTheme, so a later call applies the theme again.
            if (!ThemeHelper.Initialized())
            {
                if (Application.isEditor && !Application.isPlaying)
                {
                    ThemeHelper.InitThemeLocale();
                }
                else
                {
                    return;
                }
            }

            // Skips the repaint when the theme is unchanged unless forced.
            if (_currentTheme != theme || forced)
            {
                try
                {
                    ApplyThemeImpl(theme);
                }
                catch (NotImplementedException)
                {
                    TalmeroDebug.LogWarning($"[{_typeName}] Theme application not implemented", this);
                }
                catch (Exception ex)
                {
                    TalmeroDebug.LogError($"[{_typeName}] Error applying theme '{theme}': {ex}", this);
                }
                // Recorded even if ApplyThemeImpl threw, so the same theme is not retried without
                // forced.
                _currentTheme = theme;
            }
        }

        /// <summary>
        /// 지정된 로캘을 이 뷰에 적용합니다.
        /// </summary>
        /// <param name="locale">적용할 로캘 식별자 (예: "ko-KR", "en-US")</param>
        /// <param name="forced">강제 적용 여부 (true일 경우 현재 로캘과 같아도 다시 적용)</param>
        public void ApplyLocale(string locale, bool forced = false)
        {
            if (!HasLocale)
            {
                _currentLocale = locale;
                return;
            }

            if (_currentLocale != locale || forced)
            {
                try
                {
                    ApplyLocaleImpl(locale);
                }
                catch (NotImplementedException)
                {
                    TalmeroDebug.LogWarning($"[{_typeName}] Localization application not implemented", this);
                }
                catch (Exception ex)
                {
                    TalmeroDebug.LogError($"[{_typeName}] Error applying localization '{locale}': {ex}", this);
                }
                // Recorded even if ApplyLocaleImpl threw, so the same locale is not retried
                // without forced.
                _currentLocale = locale;
            }
        }

        /// <summary>
        /// 지정된 뷰 모델을 이 뷰에 연결합니다.
        /// </summary>
        /// <param name="viewModel">연결할 뷰 모델</param>
        public void Bind(IViewModel viewModel)
        {
            if (viewModel == null)
            {
                TalmeroDebug.LogError($"[{_typeName}] LinkViewModel called with null viewModel.", this);
                return;
            }

            // Bind can run before Awake, so component setup is ensured here first.
            InitializeComponent();

            // 동일 인스턴스인지 타입이 같은 인스턴스인지 검사합니다.
            foreach (var vm in _bindViewModels)
            {
                if (vm == viewModel)
                {                  
                    TalmeroDebug.LogWarning($"[{_typeName}] ViewModel instance already linked.", this);
                    return;
                }
                // Only one view model per concrete type may be bound to a view.
                if (vm.GetType() == viewModel.GetType())
                {
                    TalmeroDebug.LogWarning($"[{_typeName}] ViewModel of type {viewModel.GetType().FullName} already linked.", this);
                    return;
                }
            }
            try
            {
                // Only a false return aborts the bind; an exception from BindImpl is logged and
                // the bind still proceeds.
                if(!BindImpl(viewModel))
                {
                    TalmeroDebug.LogError($"[{_typeName}] Unsupported ViewModel type : " + viewModel.GetType().FullName, this);
                    return;
                }
            }
            catch (NotImplementedException)
            {
                TalmeroDebug.LogWarning($"[{_typeName}] LinkViewModel not implemented", this);
            }
            catch (Exception ex)
            {
                TalmeroDebug.LogError($"[{_typeName}] Error linking ViewModel: {ex}", this);
            }
            // Remove-before-add prevents duplicate handlers if the view model was bound to this
            // view before.
            viewModel.PropertyChanged -= OnPropertyChanged;
            viewModel.PropertyChanged += OnPropertyChanged;
            viewModel.DisposedEvent -= OnViewModelDisposeEvent;
            viewModel.DisposedEvent += OnViewModelDisposeEvent;

            _bindViewModels.Add(viewModel);
            // Each successful bind re-runs view initialisation immediately.
            _needInitialize = true;
            InitializeWithFlag();
        }

        /// <summary>
        /// 지정된 타입의 뷰 모델을 ViewModelManager에서 조회해 이 뷰에 연결합니다.
        /// </summary>
        /// <typeparam name="T">연결할 뷰 모델의 타입 (TalmeroViewModel을 상속받아야 함)</typeparam>
        public void Bind<T>() where T : TalmeroViewModel
        {
            var viewModel = SingletonBase<ViewModelManager>.Instance.GetViewModel<T>();

            Bind(viewModel);
        }

        /// <summary>
        /// 연결된 모든 뷰 모델을 현재 상태로 다시 연결합니다.
        /// </summary>
        public void RefreshBindingAll()
        {
            // Copies the list first because UnbindAll clears it.
            var vms = _bindViewModels.ToArray();
            UnbindAll();
            foreach (var vm in vms)
            {
                Bind(vm);
            }
        }

        /// <summary>
        /// 지정된 뷰 모델을 이 뷰에서 연결 해제합니다.
        /// </summary>
        /// <param name="viewModel">연결 해제할 뷰 모델</param>
        public void Unbind(IViewModel viewModel)
        {
            if (viewModel == null)
            {
                TalmeroDebug.LogError($"[{_typeName}] UnbindViewModel called with null viewModel.", this);
                return;
            }

            // 등록되지 않은 뷰모델은 해제하지 않습니다.
            if (!_bindViewModels.Contains(viewModel))
            {
                TalmeroDebug.LogWarning($"[{_typeName}] ViewModel not linked.(vm: {viewModel.GetType().Name})", this);
                return;
            }

            // 이벤트 구독을 먼저 해제한다 — 해제 실패와 무관하게 신호가 새지 않도록
            viewModel.PropertyChanged -= OnPropertyChanged;
            viewModel.DisposedEvent -= OnViewModelDisposeEvent;
            _bindViewModels.Remove(viewModel);

            try
            {
                UnbindImpl(viewModel);
            }
            catch (NotImplementedException)
            {
                TalmeroDebug.LogWarning($"[{_typeName}] UnbindViewModel not implemented", this);
            }
            catch (Exception ex)
            {
                TalmeroDebug.LogError($"[{_typeName}] Error unbinding viewModel: {ex}", this);
            }
        }
        /// <summary>
        /// 이 뷰에 연결된 모든 뷰 모델의 연결을 해제합니다.
        /// </summary>
        public void UnbindAll()
        {
            foreach (var viewModel in _bindViewModels)
            {
                viewModel.PropertyChanged -= OnPropertyChanged;
                viewModel.DisposedEvent -= OnViewModelDisposeEvent;
                try
                {
                    UnbindImpl(viewModel);
                }
                catch (NotImplementedException)
                {
                    TalmeroDebug.LogWarning($"[{_typeName}] UnbindViewModel not implemented", this);
                }
                catch (Exception ex)
                {
                    TalmeroDebug.LogError($"[{_typeName}] Error unbinding viewModel: {ex}", this);
                }
            }
            _bindViewModels.Clear();
        }
        /// <summary>
        /// 지정된 뷰 모델 연결을 구현합니다.
        /// </summary>
        /// <param name="viewModel">연결할 뷰 모델</param>
        protected abstract bool BindImpl(IViewModel viewModel);
        /// <summary>
        /// 지정된 뷰 모델 연결 해제를 구현합니다.
        /// </summary>
        /// <param name="viewModel">연결 해제할 뷰 모델</param>
        protected abstract void UnbindImpl(IViewModel viewModel);

        /// <summary>
        /// 테마 그룹/키를 바꾸고 테마를 다시 칠합니다.
        /// </summary>
        public void SetThemeKey(string group, string key)
        {
            _themeGroup = group;
            _themeKey = key;
            // Forced, because the theme itself is unchanged and would otherwise be skipped.
            ApplyTheme(_currentTheme, true);
        }
        /// <summary>테마 키를 바꾸고 테마를 다시 칠합니다.</summary>
        public void SetThemeKey(string key)
        {
            _themeKey = key;
            ApplyTheme(_currentTheme, true);
        }
        /// <summary>로컬라이즈 그룹/키를 바꾸고 로컬라이즈를 다시 표시합니다.</summary>
        public void SetLocaleKey(string group, string key)
        {
            _localeGroup = group;
            _localeKey = key;
            // Forced, because the locale itself is unchanged and would otherwise be skipped.
            ApplyLocale(_currentLocale, true);
        }
        /// <summary>로컬라이즈 키를 바꾸고 로컬라이즈를 다시 표시합니다.</summary>
        public void SetLocaleKey(string key)
        {
            _localeKey = key;
            ApplyLocale(_currentLocale, true);
        }

        async UniTaskVoid InitializeNextFrameAsync(CancellationToken ct)
        {
            try
            {
                // Waits one frame at EarlyUpdate; the flag is checked again because an immediate
                // initialisation may already have run in the meantime.
                await UniTask.DelayFrame(1, PlayerLoopTiming.EarlyUpdate, ct);
                if (!ct.IsCancellationRequested && _needInitialize)
                    InitializeWithFlag();
            }
            catch (OperationCanceledException) { /* 취소됨 */ }
            finally
            {
                // 완료/취소/예외 경로 공통: 다음 예약을 다시 걸 수 있도록 반드시 해제
                _initScheduled = false;
                // Also cancels and disposes this task's own token source and clears it, so the
                // next schedule starts fresh.
                CancelInitTask();
            }
        }

        /// <summary>
        /// 진행 중인 다음 프레임 초기화 작업을 취소합니다.
        /// </summary>
        private void CancelInitTask()
        {
            if (_initCts != null)
            {
                _initCts.Cancel();
                _initCts.Dispose();
                _initCts = null;
            }
            
            _initScheduled = false;
        } 

        /// <summary>
        /// 강제로 뷰초기화합니다.
        /// Args:
        ///     executeImmediately: 즉시 실행 여부 (true: 즉시, false: 다음 프레임에 실행)
        /// </summary>
        public void InitializeView(bool executeimmediately = true)
        {
            // Marks initialisation as needed even when deferred, so the scheduled run does not
            // skip it.
            _needInitialize = true;
            if (executeimmediately)
            {
                InitializeWithFlag();
                return;
            }

            // 이미 예약됐으면 더 이상 걸지 않음
            if (_initScheduled)
                return;

            _initScheduled = true;
            _initCts = new CancellationTokenSource();
            InitializeNextFrameAsync(_initCts.Token);
        }


        private void OnDestroy()
        {
            // 파괴된 뷰가 초기화되지 않도록 초기화 예약을 끊는다
            CancelInitTask();

            UnbindAll();
        }
    }
}
