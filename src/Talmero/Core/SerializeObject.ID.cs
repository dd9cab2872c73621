/*
 * Json.NET converters that store each id struct as a single JSON integer and rebuild it when
 * reading. WriteJson emits one numeric member of the struct: Id, ToIndex32() or FdiNumber.
 * ReadJson acts only on an integer token. Any other token, such as null or a string, gives a
 * fallback value instead of an exception: the type's InvalidId, or a zero-built IndexId or
 * ToothId.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Talmero.Core
{

    public class VertIdConverter : JsonConverter<VertId>
    {
        public override void WriteJson(JsonWriter writer, VertId value, JsonSerializer serializer)
        {
            writer.WriteValue(value.Id);
        }

        /// <summary>
        /// Json.NET reports integer tokens as a boxed long, so the value is unboxed as long before
        /// it is narrowed to int. Casting the object straight to int would throw
        /// InvalidCastException. The other int-based converters below use the same pattern.
        /// </summary>
        public override VertId ReadJson(JsonReader reader, System.Type objectType, VertId existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer)
            {
                return new VertId((int)(long)reader.Value);
            }
            return VertId.InvalidId;
        }
    }
    public class EdgeIdConverter : JsonConverter<EdgeId>
    {
        public override void WriteJson(JsonWriter writer, EdgeId value, JsonSerializer serializer)
        {
            writer.WriteValue(value.Id);
        }

        public override EdgeId ReadJson(JsonReader reader, System.Type objectType, EdgeId existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer)
            {
                return new EdgeId((int)(long)reader.Value);
            }
            return EdgeId.InvalidId;
        }
    }
    public class HEdgeIdConverter : JsonConverter<HEdgeId>
    {
        public override void WriteJson(JsonWriter writer, HEdgeId value, JsonSerializer serializer)
        {
            writer.WriteValue(value.Id);
        }

        public override HEdgeId ReadJson(JsonReader reader, System.Type objectType, HEdgeId existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer)
            {
                return new HEdgeId((int)(long)reader.Value);
            }
            return HEdgeId.InvalidId;
        }
    }
    public class FaceIdConverter : JsonConverter<FaceId>
    {
        public override void WriteJson(JsonWriter writer, FaceId value, JsonSerializer serializer)
        {
            writer.WriteValue(value.Id);
        }

        public override FaceId ReadJson(JsonReader reader, System.Type objectType, FaceId existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer)
            {
                return new FaceId((int)(long)reader.Value);
            }
            return FaceId.InvalidId;
        }
    }
    public class VolumeIdConverter : JsonConverter<VolumeId>
    {
        public override void WriteJson(JsonWriter writer, VolumeId value, JsonSerializer serializer)
        {
            writer.WriteValue(value.Id);
        }

        public override VolumeId ReadJson(JsonReader reader, System.Type objectType, VolumeId existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer)
            {
                // VolumeId is built from the full long, so no narrowing to int happens here,
                // unlike the other converters in this file.
                return new VolumeId((long)reader.Value);
            }
            return VolumeId.InvalidId;
        }
    }

    public class IndexIdConverter : JsonConverter<IndexId>
    {
        public override void WriteJson(JsonWriter writer, IndexId value, JsonSerializer serializer)
        {
            // Written as the int from ToIndex32() and read back through new IndexId(int). A
            // non-integer token gives new IndexId(0) rather than an invalid marker.
            writer.WriteValue(value.ToIndex32());
        }

        public override IndexId ReadJson(JsonReader reader, System.Type objectType, IndexId existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer)
            {
                return new IndexId((int)(long)reader.Value);
            }
            return new IndexId(0);
        }
    }
    public class ToothIdConverter : JsonConverter<ToothId>
    {
        public override void WriteJson(JsonWriter writer, ToothId value, JsonSerializer serializer)
        {
            // The stored number is FdiNumber. Reading goes through ToothId.Generate rather than a
            // constructor, while a non-integer token falls back to new ToothId(0).
            writer.WriteValue(value.FdiNumber);
        }

        public override ToothId ReadJson(JsonReader reader, System.Type objectType, ToothId existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Integer)
            {
                return ToothId.Generate((int)(long)reader.Value);
            }
            return new ToothId(0);
        }
    }
}
