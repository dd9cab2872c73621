using System.Collections.Generic;
using Talmero.Core;

namespace Talmero.App
{
    /// <summary>
    /// ViewModel 관리자 클래스
    /// </summary>
    public class ViewModelManager : SingletonBase<ViewModelManager>
    {
        /// <summary>
        /// ViewModel 딕셔너리
        /// </summary>
        private Dictionary<string, TalmeroViewModel> _viewModelDict = new Dictionary<string, TalmeroViewModel>();

        /// <summary>
        /// 중복 체크용 집합
        /// </summary>
        private HashSet<TalmeroViewModel> _duplicateChecker = new HashSet<TalmeroViewModel>();


        /// <summary>
        /// 초기화 메서드
        /// </summary>
        protected override void Initialize()
        {
        }


        /// <summary>
        /// ViewModel 등록
        /// </summary>
        /// <typeparam name="T">ViewModel 타입</typeparam>
        public bool RegisterViewModel<T>() where T : TalmeroViewModel, new()
        {
            // The type's full name is the key, which GetViewModel<T>() and DisposeViewModel<T>()
            // rely on.
            return RegisterViewModel(typeof(T).FullName, new T());
        }

        /// <summary>
        /// ViewModel 등록
        /// </summary>
        /// <param name="name">ViewModel 이름</param>
        /// <param name="viewModel">ViewModel 인스턴스</param>
        public bool RegisterViewModel(string name, TalmeroViewModel viewModel)
        {
            // 이미 등록된 ViewModel인지 확인
            if (_viewModelDict.ContainsKey(name))
            {
                // The name must be unique, and the same instance cannot be registered under two
                // names.
                TalmeroDebug.LogWarning("[ViewModelManager] RegisterViewModel Warning: ViewModel already registered. [" + name + "]");
                return false;
            }

            // 같은 인스턴스가 이미 등록되어 있는지 확인
            if (_duplicateChecker.Contains(viewModel))
            {
                TalmeroDebug.LogWarning("[ViewModelManager] RegisterViewModel Warning: ViewModel instance is already registered. [" + name + "]");
                return false;
            }

            // ViewModel 등록
            _viewModelDict.Add(name, viewModel);
            _duplicateChecker.Add(viewModel);
            return true;
        }

        /// <summary>
        /// ViewModel 찾기 또는 등록
        /// </summary>
        /// <typeparam name="T">ViewModel 타입</typeparam>
        /// <returns>ViewModel 인스턴스</returns>
        public T FindOrRegisterViewModel<T>() where T : TalmeroViewModel, new()
        {
            T viewModel = GetViewModel<T>();

            if (viewModel != null)
            {
                return viewModel;
            }

            // The result of registration is ignored; if the name is held by a VM of another type,
            // this returns null.
            RegisterViewModel<T>();
            return GetViewModel<T>();
        }


        /// <summary>
        /// ViewModel 가져오기
        /// </summary>
        /// <param name="name">ViewModel 이름</param>
        /// <returns>ViewModel 인스턴스</returns>
        public TalmeroViewModel GetViewModel(string name)
        {
            if (!_viewModelDict.TryGetValue(name, out TalmeroViewModel viewModel))
            {
                TalmeroDebug.LogWarning("[ViewModelManager] GetViewModel Failed: ViewModel not found. [" + name + "]");
                return null;
            }

            return viewModel;
        }

        /// <summary>
        /// ViewModel 가져오기
        /// </summary>
        /// <typeparam name="T">ViewModel 타입</typeparam>
        /// <param name="name">ViewModel 이름</param>
        /// <returns>ViewModel 인스턴스</returns>
        public T GetViewModel<T>(string name) where T : TalmeroViewModel
        {
            // A missing name logs twice: "not found" first, then "type mismatch".
            if (GetViewModel(name) is not T viewModel)
            {
                TalmeroDebug.LogWarning("[ViewModelManager] GetViewModel Failed: ViewModel type mismatch. [" + name + "]");
                return null;
            }

            return viewModel;
        }

        /// <summary>
        /// ViewModel 가져오기
        /// </summary>
        /// <typeparam name="T">ViewModel 타입</typeparam>
        /// <returns>ViewModel 인스턴스</returns>
        public T GetViewModel<T>() where T : TalmeroViewModel
        {
            return GetViewModel<T>(typeof(T).FullName);
        }


        /// <summary>
        /// ViewModel 존재 여부 확인
        /// </summary>
        /// <param name="name">ViewModel 이름</param>
        /// <returns>존재 여부</returns>
        public bool HasViewModel(string name)
        {
            return _viewModelDict.ContainsKey(name);
        }

        /// <summary>
        /// ViewModel 존재 여부 확인
        /// </summary>
        /// <typeparam name="T">ViewModel 타입</typeparam>
        /// <returns>존재 여부</returns>
        public bool HasViewModel<T>() where T : TalmeroViewModel
        {
            return HasViewModel(typeof(T).FullName);
        }


        /// <summary>
        /// ViewModel 종료
        /// </summary>
        /// <param name="name">ViewModel 이름</param>
        public void DisposeViewModel(string name)
        {
            if (_viewModelDict.TryGetValue(name, out var viewModel))
            {
                // The VM is disposed before it is removed, so its DisposedEvent handlers run while
                // it is still registered.
                viewModel.Dispose();
                _viewModelDict.Remove(name);
                _duplicateChecker.Remove(viewModel);
            }
        }

        /// <summary>
        /// ViewModel 종료
        /// </summary>
        /// <typeparam name="T">ViewModel 타입</typeparam>
        public void DisposeViewModel<T>() where T : TalmeroViewModel
        {
            DisposeViewModel(typeof(T).FullName);
        }

        /// <summary>
        /// 모든 ViewModel 종료
        /// </summary>
        public void DisposeAllViewModels()
        {
            // Dispose must not register or dispose view-models through this manager, because the
            // dictionary is being enumerated.
            foreach (var model in _viewModelDict.Values)
            {
                model.Dispose();
            }

            _viewModelDict.Clear();
            _duplicateChecker.Clear();
        }


        /// <summary>
        /// 타입별 등록된 ViewModel 수 반환
        /// </summary>
        /// <typeparam name="T">ViewModel 타입</typeparam>
        /// <returns>등록된 ViewModel 수</returns>
        public int GetRegisterTypeCount<T>() where T : TalmeroViewModel
        {
            int count = 0;
            var type = typeof(T);
            foreach (var viewModel in _viewModelDict.Values)
            {
                // Exact type match only; subclasses of T are not counted.
                if (viewModel.GetType() == type)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
