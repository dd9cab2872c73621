/*
 * Singleton registry of TalmeroModel instances under string keys, by default the type's FullName.
 * A dictionary maps key to model, and a second set refuses to register one instance under two
 * keys. Lookups return null and log a warning on a miss. The dispose methods dispose a model and
 * then remove it from both collections so they stay in step.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;

namespace Talmero.App
{
    public class ModelManager : SingletonBase<ModelManager>
    {
        /// <summary>
        /// Key to model; each key holds at most one model.
        /// </summary>
        private Dictionary<string, TalmeroModel> _modelDict = new Dictionary<string, TalmeroModel>();

        /// <summary>
        /// Holds every registered instance so one instance cannot sit under a second key.
        /// TalmeroModel does not override Equals, so this compares references unless a subclass
        /// does.
        /// </summary>
        private HashSet<TalmeroModel> _duplicateChecker = new HashSet<TalmeroModel>();

        protected override void Initialize()
        {

        }


        /// <summary>
        /// 註冊一個模型並且使用類別的FullName作為向管理器查找的Key
        /// </summary>
        public bool RegisterModel<T>() where T : TalmeroModel, new()
        {
            // A new T is built even if the key is taken; it is then dropped and false is returned.
            return RegisterModel(typeof(T).FullName, new T());
        }

        /// <summary>
        /// 註冊一個Model類別，並使用類型的FullName作為Key
        /// </summary>
        public bool RegisterModel(TalmeroModel model)
        {
            // Uses the runtime type, so a derived model passed as TalmeroModel is keyed by the
            // derived name.
            string key = model.GetType().FullName;
            return RegisterModel(key, model);
        }

        /// <summary>
        /// 註冊一個模型並且使用指定的名稱作為向管理器查找的Key
        /// </summary>
        public bool RegisterModel(string name, TalmeroModel model)
        {
            // The key check comes first, so a taken name is reported even if the instance is also
            // a duplicate.
            if (_modelDict.ContainsKey(name))
            {
                TalmeroDebug.LogWarning("[ModelManager] RegisterModel Warning: Model already registered. [" + name + "]");
                return false;
            }

            if (_duplicateChecker.Contains(model))
            {
                TalmeroDebug.LogWarning("[ModelManager] RegisterModel Warning: Model instance is already registered. [" + name + "]");
                return false;
            }

            // Both collections are updated together, and only after both checks pass.
            _modelDict.Add(name, model);
            _duplicateChecker.Add(model);
            return true;
        }

        /// <summary>
        /// 尋找或註冊型別為T的模型，並使用類別的FullName作為Key
        /// </summary>
        public T FindOrRegisterModel<T>() where T : TalmeroModel, new()
        {
            // When the model is missing, this lookup logs a "not found" and a "type mismatch"
            // warning before registering. If the key holds a model of another type, registration
            // fails and the second lookup returns null as well.
            var foundModel = GetModel<T>();
            if (foundModel != null)
            {
                return foundModel;
            }
            RegisterModel<T>();
            return GetModel<T>();
        }

        /// <summary>
        /// 根據名稱獲得已向管理器註冊的模型
        /// 若模型未註冊，將返回null
        /// </summary>
        public TalmeroModel GetModel(string name)
        {
            if (!_modelDict.TryGetValue(name, out var model))
            {
                TalmeroDebug.LogWarning("[ModelManager] GetModel Failed: Model not found. [" + name + "]");
                return null;
            }
            return model;
        }

        /// <summary>
        /// 根據名稱獲得已向管理器註冊的模型
        /// 若模型未註冊 or 轉換型別失敗，將返回null
        /// </summary>
        public T GetModel<T>(string name) where T : TalmeroModel
        {
            // A failed cast and a missing key both yield null here, so a missing model also logs
            // the mismatch warning.
            var model = GetModel(name) as T;
            if (model == null)
            {
                TalmeroDebug.LogWarning("[ModelManager] GetModel Failed: Model type mismatch. [" + name + "]");
                return null;
            }
            return model;
        }

        /// <summary>
        /// 根據類型獲得已向管理器註冊名稱為類型FullName的模型
        /// 若模型未註冊 or 轉換型別失敗，將返回null
        /// </summary>
        public T GetModel<T>() where T : TalmeroModel
        {
            return GetModel<T>(typeof(T).FullName);
        }

        /// <summary>
        /// 檢查是否已註冊名稱為name的模型
        /// </summary>
        public bool HasModel(string name)
        {
            return _modelDict.ContainsKey(name);
        }

        /// <summary>
        /// 檢查是否已註冊名稱為類型FullName的模型
        /// </summary>
        public bool HasModel<T>() where T : TalmeroModel
        {
            return HasModel(typeof(T).FullName);
        }

        /// <summary>
        /// 釋放並移除名稱為name的模型
        /// </summary>
        public void DisposeModel(string name)
        {
            // An unknown name does nothing. Dispose runs before removal, and TalmeroModel.Dispose
            // logs rather than throws, so removal still happens.
            if (_modelDict.TryGetValue(name, out var model))
            {
                model.Dispose();
                _modelDict.Remove(name);
                _duplicateChecker.Remove(model);
            }
        }

        /// <summary>
        /// 釋放並移除名稱為類型FullName的模型
        /// </summary>
        public void DisposeModel<T>() where T : TalmeroModel
        {
            DisposeModel(typeof(T).FullName);
        }

        /// <summary>
        /// 釋放並移除所有已註冊的模型
        /// </summary>
        public void DisposeAllModels()
        {
            foreach (var model in _modelDict.Values)
            {
                model.Dispose();
            }

            // Both collections are emptied only after every model has been disposed.
            _modelDict.Clear();
            _duplicateChecker.Clear();
        }

        /// <summary>
        /// 獲得某個型別已註冊的模型數量
        /// </summary>
        public int GetRegisterTypeCount<T>() where T : TalmeroModel
        {
            var count = 0;
            var targetType = typeof(T);
            foreach (var model in _modelDict.Values)
            {
                // Matches the exact runtime type, so subclasses of T are not counted, and models
                // under custom keys are counted.
                if (model.GetType() == targetType)
                {
                    count++;
                }
            }
            return count;
        }
    }

}
