using System;
using Talmero.Core;

namespace Talmero.App
{
    /// <summary>
    /// ViewModel 인터페이스 프로퍼티 변경 알림  구현 기본 클래스
    /// </summary>
    public abstract class TalmeroViewModel : IViewModel
    {
        /// <summary>
        /// 가시성 여부
        /// </summary>
        protected bool _visible = true;

        /// <summary>
        /// 활성화 여부
        /// </summary>
        protected bool _enable = true;

        /// <summary>
        /// 조작 활성화 여부
        /// </summary>
        protected bool _interactable = true;

        /// <summary>
        /// ViewModel 이름
        /// </summary>
        protected string _name = string.Empty;


        /// <summary>
        /// 가시성 여부 콜백
        /// </summary>
        public virtual bool Visible
        {
            get => _visible;
            set
            {
                SetProperty(ref _visible, value, nameof(Visible));
            }
        }

        /// <summary>
        /// 컨트롤의 활성화 여부 콜백
        /// </summary>
        public virtual bool Enabled
        {
            get => _enable;
            set
            {
                SetProperty(ref _enable, value, nameof(Enabled));
            }
        }

        /// <summary>
        /// 상호작용(조작) 활성화 여부 콜백
        /// </summary>
        public virtual bool Interactable
        {
            get => _interactable;
            set
            {
                SetProperty(ref _interactable, value, nameof(Interactable));
            }
        }

        /// <summary>
        /// ViewModel 이름 콜백
        /// </summary>
        public virtual string Name
        {
            get => _name;
            set
            {
                SetProperty(ref _name, value, nameof(Name));
            }
        }



        /// <summary>
        /// 클래스 인스턴스 종료 여부
        /// </summary>
        private bool _disposed = false;


        /// <summary>
        /// 속성 변경 시 호출되는 이벤트
        /// </summary>
        public event Action<object, string> PropertyChanged = null;

        /// <summary>
        /// 종료 시 호출되는 이벤트
        /// </summary>
        public event Action<TalmeroViewModel> DisposedEvent = null;


        /// <summary>
        /// 속성 설정
        /// </summary>
        /// <typeparam name="T">속성 타입</typeparam>
        /// <param name="field">설정할 필드</param>
        /// <param name="value">새 값</param>
        /// <param name="propertyName">속성 이름 (생략하면 호출한 속성의 이름)</param>
        /// <param name="checkEquality">동일성 체크 여부</param>
        /// <returns>변경 여부</returns>
        protected bool SetProperty<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null, bool checkEquality = true)
        {
            // 서로 같은 값이면 갱신하지 않음
            if (checkEquality && System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
            {
                // Returns false with no event when the value is unchanged; pass checkEquality
                // false to force the event.
                return false;
            }

            field = value;
            InvokePropertyEvent(propertyName);

            return true;
        }


        /// <summary>
        /// 프로퍼티 변경 후 호출
        /// </summary>
        /// <param name="propertyName">프로퍼티 이름</param>
        protected virtual void OnAfterPropertyChanged(string propertyName) { }


        /// <summary>
        /// 속성 변경 이벤트 호출
        /// </summary>
        /// <param name="propertyName">속성 이름</param>
        protected void InvokePropertyEvent(string propertyName)
        {
            PropertyChanged?.Invoke(this, propertyName);
            // The external handlers run before the subclass hook.
            OnAfterPropertyChanged(propertyName);
        }


        /// <summary>
        /// 리소스 해제
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                // A second Dispose only warns, so callers may dispose defensively.
                TalmeroDebug.LogWarning(GetType().FullName + " - Already disposed");
                return;
            }

            // 모든 모델 바인딩 해제
            UnbindAll();

            // 종료 이벤트 호출
            try
            {
                // DisposedEvent fires before the handlers are cleared, so subscribers still
                // receive it; their exceptions are logged and do not stop disposal.
                DisposedEvent?.Invoke(this);
            }
            catch (Exception e)
            {
                // Dispose 이벤트를 지우기 전에 호출해야함
                TalmeroDebug.LogError(string.Format("Exception in DisposedEvent: {0}", e));
            }

            // Listeners are cleared before DisposeImpl, so property changes made there are not
            // broadcast.
            PropertyChanged = null;
            DisposedEvent = null;

            // 종료 처리 호출
            try
            {
                DisposeImpl();
            }
            catch (NotImplementedException)
            {
                TalmeroDebug.LogWarning(GetType().FullName + " - DisposeImpl does not  implemented");
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError(string.Format("Exception in DisposeImpl: {0}", e));
            }

            // This is set only at the end, so a DisposeImpl that calls Dispose again re-enters
            // instead of seeing the warning.
            _disposed = true;
        }


        /// <summary>
        /// 내부 종료 구현 메서드
        /// </summary>
        /// <remarks>
        /// 자식 클래스에서 재정의하여 리소스 해제 코드 구현 가능
        /// </remarks>
        protected virtual void DisposeImpl()
        {
        }


        /// <summary>
        /// 실제 모델의 바인딩 구현 메서드
        /// </summary>
        /// <param name="model">모델 클래스 타입</param>
        /// <returns>바인딩 성공 여부</returns>
        /// <remarks>
        /// 바인딩이 성공 작업이 성공해야 BindModel 내부에서 Model의 OnPropertyChanged 이벤트에 함수를 등록.
        /// </remarks>
        protected virtual bool BindModelImpl(IModel model)
        {
            return false;
        }


        /// <summary>
        /// 모델의 바인딩 해제 구현 메서드
        /// </summary>
        /// <remarks>
        /// 해당 데이터 언바인딩 로직이 복잡하지 않으면 생략 가능.
        /// </remarks>
        protected virtual void UnbindModelImpl(IModel model)
        {
        }


        /// <summary>
        /// 프로퍼티 변경 구현 함수
        /// </summary>
        /// <param name="model">프로퍼티가 속한 모델</param>
        /// <param name="name">프로퍼티 이름</param>
        protected virtual void OnPropertyChangedImpl(IModel model, string name)
        {
        }


        /// <summary>
        /// 바인딩된 모델 초기화
        /// </summary>
        /// <remarks>
        /// BindModel 실행 후 가능하면 바인딩된 모델로부터 기존 값으로 초기화 해주는 것이 바람직함.
        /// </remarks>
        protected virtual void InitializeFromModelsImpl()
        {
        }

        /// <summary>
        /// 지정된 타입의 바인딩된 모델 반환
        /// </summary>
        /// <typeparam name="T">모델 타입</typeparam>
        /// <returns>모델 인스턴스, 없으면 null</returns>
        public T GetModel<T>() where T : TalmeroModel
        {
            // Returns the first bound model of type T, including subclasses, in binding order.
            foreach (IModel model in _bindModels)
            {
                if (model is T modelSpecific)
                {
                    return modelSpecific;
                }
            }

            return default;
        }

        /// <summary>
        /// 모델의 프로퍼티 변경 이벤트 수신 함수
        /// </summary>
        /// <param name="sender">발신자</param>
        /// <param name="name">프로퍼티 이름</param>
        private void OnPropertyChanged(object sender, string name)
        {
            // Senders that are not IModel are ignored. Subclass exceptions are logged so one
            // faulty handler does not break the model's event chain.
            if (sender is IModel model)
            {
                try
                {
                    OnPropertyChangedImpl(model, name);
                }
                catch (NotImplementedException)
                {
                    TalmeroDebug.LogWarning("[" + GetType().Name + "] OnPropertyChangedImpl not implemented");
                }
                catch (Exception e)
                {
                    TalmeroDebug.LogError(string.Format("[{0}] Error in OnPropertyChangedImpl: {1}", GetType().Name, e));
                }
            }
        }

        /// <summary>
        /// 바인딩 모델 배열
        /// </summary>
        private readonly System.Collections.Generic.List<IModel> _bindModels = new System.Collections.Generic.List<IModel>();


        /// <summary>
        /// 모델 바인딩
        /// </summary>
        /// <param name="model">모델</param>
        /// <returns>성공 여부</returns>
        /// <remarks>
        /// BindModelImpl 호출하여 구현체에서 처리 후 성공 여부 반환
        /// </remarks>
        public bool Bind(IModel model)
        {
            if (model == null)
            {
                TalmeroDebug.LogError("[" + GetType().Name + "] BindModel called with null.");
                return false;
            }

            // 이미 동일한 모델(인스턴스 또는 타입)이 바인딩되어 있는지 확인
            foreach (IModel existingModel in _bindModels)
            {
                // Only one model per concrete type may be bound, so a second instance of the same
                // type is refused too.
                if (existingModel == model)  // 인스턴스 비교
                {
                    TalmeroDebug.LogWarning("[" + GetType().Name + "] Model instance already linked.");
                    return false;
                }

                if (existingModel.GetType() == model.GetType())  // 타입 비교
                {
                    TalmeroDebug.LogWarning("[" + GetType().Name + "] Model of type " + model.GetType().FullName + " already linked.");
                    return false;
                }
            }

            bool bindSuccess = false;

            try
            {
                // Only NotImplementedException is caught; any other exception from BindModelImpl
                // propagates to the caller.
                bindSuccess = BindModelImpl(model);
            }
            catch (NotImplementedException)
            {
                TalmeroDebug.LogWarning("[VM:" + GetType().Name + "] BindModelImpl not implemented.");
            }

            if (!bindSuccess)
            {
                TalmeroDebug.LogError("[VM:" + GetType().Name + "] Unsupported model type: " + model.GetType().FullName);
                return false;
            }

            // 모델 변경 콜백 연결
            model.PropertyChanged -= OnPropertyChanged;
            model.PropertyChanged += OnPropertyChanged;

            // 모델 종료 콜백 연결
            model.DisposedEvent -= OnModelDisposed;
            model.DisposedEvent += OnModelDisposed;

            // The model is added before InitializeFromModelsImpl, so GetModel works inside it.
            _bindModels.Add(model);

            // 바인딩 후 후처리
            InitializeFromModelsImpl();

            return true;
        }


        /// <summary>
        /// 인스턴스 모델 바인딩
        /// </summary>
        /// <typeparam name="T">모델 타입</typeparam>
        /// <returns>성공 여부</returns>
        public bool Bind<T>() where T : TalmeroModel
        {
            // A null from ModelManager is rejected and logged by Bind(IModel).
            T model = SingletonBase<ModelManager>.Instance.GetModel<T>();

            return Bind(model);
        }


        /// <summary>
        /// 인스턴스 모델 바인딩
        /// </summary>
        /// <typeparam name="T">모델 타입</typeparam>
        /// <param name="modelKey">모델 키</param>
        /// <returns>성공 여부</returns>
        public bool Bind<T>(string modelKey) where T : TalmeroModel
        {
            T model = SingletonBase<ModelManager>.Instance.GetModel<T>(modelKey);

            return Bind(model);
        }

        /// <summary>
        /// 모델 종료 이벤트 핸들러
        /// </summary>
        /// <param name="model">종료된 모델</param>
        private void OnModelDisposed(IModel model)
        {
            // Lets a disposed model drop itself from this VM without the VM having to unbind it.
            Unbind(model);
        }


        /// <summary>
        /// 모델 언바인딩
        /// </summary>
        /// <param name="model">모델</param>
        public void Unbind(IModel model)
        {
            // Unknown or already unbound models are ignored.
            if (!_bindModels.Contains(model))
            {
                return;
            }

            // 모델 변경 콜백 제거
            model.PropertyChanged -= OnPropertyChanged;

            // 모델 종료 콜백 제거
            model.DisposedEvent -= OnModelDisposed;

            _bindModels.Remove(model);

            try
            {
                UnbindModelImpl(model);
            }
            catch (NotImplementedException)
            {
            }
            catch (Exception e)
            {
                TalmeroDebug.LogError(string.Format("[VM:{0}] Error in UnbindModelImpl: {1}", GetType().Name, e));
            }
        }


        /// <summary>
        /// 모든 모델 언바인딩
        /// </summary>
        public void UnbindAll()
        {
            // Handlers are removed first, so UnbindModelImpl cannot trigger callbacks. Its
            // exceptions are swallowed so every model still gets unbound.
            foreach (IModel model in _bindModels)
            {
                // 모델 변경 콜백 제거
                model.PropertyChanged -= OnPropertyChanged;

                // 모델 종료 콜백 제거
                model.DisposedEvent -= OnModelDisposed;

                try
                {
                    UnbindModelImpl(model);
                }
                catch { }
            }

            _bindModels.Clear();
        }
    }
}
