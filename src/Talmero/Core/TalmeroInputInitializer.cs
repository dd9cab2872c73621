/*
 * Collects one IKeyMapper per handler name through AddInputHandler, and must run before
 * Initialize, which only processes mappers added by then. Initialize first loads each mapper from
 * the saved string maps in InputKeySetting, or copies the mapper's current mapping into the
 * setting when none is saved. It then registers every mapper with TalmeroInput and writes the
 * setting file if it does not exist yet. Failures are logged per handler, so one bad mapper does
 * not stop the others.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Talmero.Core
{
    /// <summary>
    /// インプットシステムイニシャライザ。
    /// キーやボタンのマッピングを設定することができる
    /// </summary>
    public static class TalmeroInputInitializer
    {
        /// <summary>キーマッパーデータ</summary>
        private static Dictionary<string, IKeyMapper> _keyMapperData = new Dictionary<string, IKeyMapper>();

        /// <summary>
        /// キーマッパーを初期化する
        /// </summary>
        /// <param name="settingData">キーセッティング</param>
        public static void Initialize(InputKeySetting settingData)
        {
            // A null keyData is replaced so the lookups and assignments below have a dictionary to
            // work on.
            if (settingData.keyData == null)
            {
                settingData.keyData = new Dictionary<string, Dictionary<string, string>>();
            }
            var st = new SnapShotTime("Initialize key map");
            var data = settingData.keyData;
            foreach (var pair in _keyMapperData)
            {
                var handlerName = pair.Key;
                var mapper = pair.Value;
                try
                {
                    // A saved map overrides the mapper's mapping. When no map is saved, the
                    // mapper's own mapping is stored, so a later write includes this handler.
                    if (data.TryGetValue(handlerName, out var mapData))
                    {
                        mapper.LoadFromStringMapper(mapData);
                    }
                    else
                    {
                        data[handlerName] = mapper.GetStringMapper();
                    }
                }
                catch (Exception e)
                {
                    TalmeroDebug.LogError($"Initialize keymapper[{handlerName}] error : {e}");
                }
            }
            st.SnapShot("Load key map");
            // Registration runs as a separate pass after all mappers have loaded; a duplicate name
            // is logged and does not stop the loop.
            foreach (var pair in _keyMapperData)
            {
                var handlerName = pair.Key;
                var mapper = pair.Value;
                try
                {
                    TalmeroInput.RegisterInputHandler(handlerName, mapper);
                }
                catch (Exception e)
                {
                    TalmeroDebug.LogError($"RegisterInputHandler keymapper[{handlerName}] error : {e}");
                }
            }

            st.SnapShot("Register key map");

            // The file is written only when it is missing. An existing file is not rewritten here,
            // even though entries may have been added to keyData in memory.
            if (!File.Exists(settingData.GetFilePath()))
            {
                FillStringKeyMappingData(settingData);

                try
                {
                    settingData.Write();
                }
                catch (Exception e)
                {
                    TalmeroDebug.LogError($"Write InputKeySetting error : {e}");
                }
            }

            st.Print();
        }
        
        public static void FillStringKeyMappingData(InputKeySetting settingData)
        {
            if (settingData.keyData == null)
            {
                settingData.keyData = new Dictionary<string, Dictionary<string, string>>();
            }
            var st = new SnapShotTime("Write key map");
            
            var data = settingData.keyData;
            // Clearing first drops entries for names that have no mapper here. A mapper whose
            // GetStringMapper throws is left out of the rebuilt data.
            data.Clear();
            foreach (var pair in _keyMapperData)
            {
                var handlerName = pair.Key;
                var mapper = pair.Value;
                try
                {
                    data[handlerName] = mapper.GetStringMapper();
                }
                catch (Exception e)
                {
                    TalmeroDebug.LogError($"Write keymapper[{handlerName}] error : {e}");
                }
            }
        }
        
        /// <summary>
        /// InputHandlerの登録
        /// </summary>
        /// <param name="name">ハンドラ名</param>
        /// <param name="mapper">キーマップ</param>
        /// <exception cref="Exception">ハンドラが存在してる場合は例外</exception>
        public static void AddInputHandler(string name, IKeyMapper mapper)
        {
            // Duplicate names throw. A mapper added after Initialize has run is neither loaded nor
            // registered by that earlier call.
            if (_keyMapperData.ContainsKey(name))
            {
                throw new Exception("InputHandler already exists : " + name);
            }
            
            _keyMapperData[name] = mapper;
        }
        
        /// <summary>
        /// InputHandlerの登録
        /// </summary>
        /// <param name="name">ハンドラ名</param>
        /// <typeparam name="T">キーマップの型</typeparam>
        public static void AddInputHandler<T>(string name) where T : IKeyMapper, new()
        {
            AddInputHandler(name, new T());
        }
        
        /// <summary>
        /// InputHandlerの登録
        /// </summary>
        /// <param name="type">キーマップの型</param>
        /// <param name="name">ハンドラ名</param>
        public static void AddInputHandler(Type type, string name)
        {
            // Types that do not implement IKeyMapper are rejected. Activator.CreateInstance then
            // requires a public parameterless constructor and throws otherwise.
            if (!typeof(IKeyMapper).IsAssignableFrom(type))
            {
                throw new Exception($"Type is not IKeyMapper : {type}");
            }

            var mapper = (IKeyMapper)Activator.CreateInstance(type);
            AddInputHandler(name,mapper);
        }
    }
}
