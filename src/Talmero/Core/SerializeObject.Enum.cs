using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace Talmero.Core
{
    /// <summary>
    /// 경량화된 Enum 컨버터: String(Name) 또는 Int(Value)를 유연하게 처리
    /// </summary>
    internal class TalmeroEnumConverter : StringEnumConverter
    {
        // 저장 모드 설정 (Text vs Binary)
        public bool WriteEnumAsInt { get; set; } = false;
        /// <summary>
        /// string or int or null, one of three.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <returns></returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Integers are accepted as well as names, so files written with WriteEnumAsInt and
            // files written as text both load.
            try
            {
                if (reader.TokenType == JsonToken.Integer)
                {
                    int val = Convert.ToInt32(reader.Value);
                    // ToObject does not check that the number is a defined member, so an unknown
                    // number loads as an undefined enum value.
                    return Enum.ToObject(objectType, val);
                }
                // The fallback calls base again, so if the base reader was what failed, the same
                // exception is thrown out of the catch.
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
            catch
            {
                // 환경 변경 등으로 인해 기존 파일에는 알 수 없는 데이터가 있을 수 있음 삭제하지 말 것
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            try
            {
                if (WriteEnumAsInt)
                {
                    // Writes the boxed enum and relies on the writer to store its numeric value.
                    writer.WriteValue(value);
                }
                else
                {
                    base.WriteJson(writer, value, serializer);
                }
            }
            catch
            {
                base.WriteJson(writer, value, serializer);
            }
        }
    }
}
