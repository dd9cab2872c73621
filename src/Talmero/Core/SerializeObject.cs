/*
 * Static Json.NET helpers that all share one TalmeroJsonContractResolver, so members marked for
 * serialization are read and written the same way everywhere. Writing builds fresh settings on
 * each call, taking values from serializeSetting and applying the chosen indentation and enum
 * style. Every reading path uses deserializeSetting and first strips a leading byte order mark
 * from the text.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.IO;
namespace Talmero.Core
{
    /// <summary>
    /// TalmeroJsonContractResolver를 사용하여 Private/Internal 멤버까지 직렬화를 지원하는 전문 클래스.
    /// </summary>
    public class SerializeObject
    {
        /// <summary>
        /// Used only as the source of the null, loop and resolver options copied by GetSettings.
        /// Its own Formatting value is never applied.
        /// </summary>
        private static readonly JsonSerializerSettings serializeSetting = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Include,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            Formatting = Formatting.Indented,
            ContractResolver = new TalmeroJsonContractResolver() // 커스텀 리졸버 사용
        };

        /// <summary>
        /// Replace makes Populate assign newly created lists and objects instead of adding into
        /// ones the target already holds, so a collection filled in a constructor is not doubled by
        /// the file's items. StringEnumConverter accepts enum names and, by default, integers.
        /// </summary>
        private static readonly JsonSerializerSettings deserializeSetting = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Include,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ContractResolver = new TalmeroJsonContractResolver(), // 커스텀 리졸버 사용
            Converters = {
                new Newtonsoft.Json.Converters.StringEnumConverter()
            }
        };

        public enum EnumWriteMode
        {
            AsString,
            AsInt
        }

        private static JsonSerializerSettings GetSettings(bool indented, bool writeEnumString)
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = serializeSetting.NullValueHandling,
                ReferenceLoopHandling = serializeSetting.ReferenceLoopHandling,
                ContractResolver = serializeSetting.ContractResolver, // 리졸버 유지
                Formatting = indented ? Formatting.Indented : Formatting.None
            };

            // Without this converter Json.NET writes enums as their numeric values, which is what
            // Serialize produces by default. Reading accepts either form.
            if (writeEnumString)
            {
                settings.Converters.Add(new Newtonsoft.Json.Converters.StringEnumConverter());
            }

            return settings;
        }

        private static string StripBom(string json)
        {
            // Removes one leading U+FEFF character, if present, before any parsing. Null and empty
            // text are returned unchanged.
            if (!string.IsNullOrEmpty(json) && json[0] == '\uFEFF')
            {
                return json.Substring(1);
            }
            return json;
        }

        public static string Serialize(object obj, bool indented = true, bool writeEnumString = false)
        {
            return JsonConvert.SerializeObject(obj, GetSettings(indented, writeEnumString));
        }

        public static JObject SerializeJObject(object obj, bool writeEnumString = false)
        {
            // A string would serialize to a JSON string value, which JObject.FromObject cannot
            // turn into an object, so it is rejected up front with a log and a null result.
            if (obj is string)
            {
                TalmeroDebug.LogError("SerializeJObject: Input is a string, not an object. Returning null.");
                return null;
            }

            var serializer = JsonSerializer.Create(GetSettings(true, writeEnumString));
            return JObject.FromObject(obj, serializer);
        }

        public static JArray SerializeJArray(object obj, bool writeEnumString = false)
        {
            // There is no such guard here: obj must serialize to a JSON array, or
            // JArray.FromObject throws.
            var serializer = JsonSerializer.Create(GetSettings(true, writeEnumString));
            return JArray.FromObject(obj, serializer);
        }

        public static JObject Deserialize(string json)
        {
            return JsonConvert.DeserializeObject<JObject>(StripBom(json), deserializeSetting);
        }

        public static object Deserialize(string json, Type type)
        {
            return JsonConvert.DeserializeObject(StripBom(json), type, deserializeSetting);
        }

        public static T ToObject<T>(JToken token)
        {
            // Both a missing token and an explicit JSON null give default(T) without invoking the
            // serializer.
            if (token == null || token.Type == JTokenType.Null)
            {
                return default;
            }
            var serializer = JsonSerializer.Create(deserializeSetting);
            return token.ToObject<T>(serializer);
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(StripBom(json), deserializeSetting);
        }

        public static void Populate(JObject from, object to)
        {
            using (JsonReader reader = from.CreateReader())
            {
                var serializer = JsonSerializer.Create(deserializeSetting);
                serializer.Populate(reader, to);
            }
        }

        public static void Populate(string json, object to)
        {
            // Empty text is a silent no-op that leaves the target unchanged, whereas a null target
            // throws.
            if (string.IsNullOrEmpty(json)) return;
            if (to == null) throw new ArgumentNullException(nameof(to), "Target object cannot be null.");
            
            using (var reader = new JsonTextReader(new StringReader(StripBom(json))))
            {
                // 중요: Populate는 대상 객체에 데이터를 부어넣는 방식이므로, 
                // 대상 객체가 null이면 NullReferenceException이 발생할 수 있습니다.
                var serializer = JsonSerializer.Create(deserializeSetting);
                serializer.Populate(reader, to);
            }
        }

        public static T FromJsonFile<T>(string path)
        {
            // A null or empty path or a missing file gives default(T) instead of throwing. Parse
            // errors from an existing file still propagate.
            if (string.IsNullOrEmpty(path)) return default;
            if (!File.Exists(path)) return default;
            return Deserialize<T>(File.ReadAllText(path));
        }
    }
}
