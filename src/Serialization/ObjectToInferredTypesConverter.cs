using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

#nullable enable
namespace Supabase.Obvanor.Serialization
{
    /// <summary>
    /// Tries to deserialize an object property as the most narrow possible .NET type and not using what's declared on the object.
    /// </summary>
    /// <see href="https://stackoverflow.com/questions/58506645/system-text-json-deserializing-object-type-property-doesnt-use-actual-type/58507389#58507389"/>
    /// <example>
    /// Changes <c>NewsScore</c> data type from <see cref="JsonElement"/> to <see cref="long"/> with this code.
    /// <code>
    /// JsonSerializerOptions jsonOptions = JsonSerializerOptions.Default;
    /// jsonOptions.Converters.Add(new ObjectToInferredTypesConverter());
    /// News data = await JsonSerializer.DeserializeAsync&lt;News&gt;(stream, jsonOptions);
    /// 
    /// class News
    /// {
    ///     public string NewsType { get; set; }
    ///     public object NewsScore { get; set; }
    /// }
    /// </code>
    /// </example>
    internal sealed class ObjectToInferredTypesConverter : JsonConverter<object>
    {
        public override object Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Whole numbers that fit in a long come back as long. Fractions, exponents and larger
            // values such as 1.5, 1e3 or 2^63 come back as double.
            return reader.TokenType switch
            {
                JsonTokenType.True => true,
                JsonTokenType.False => false,
                JsonTokenType.Number => reader.TryGetInt64(out var result) ? result : (object)reader.GetDouble(),
                JsonTokenType.String => reader.GetString()!,
                JsonTokenType.StartObject => JsonSerializer.Deserialize<Dictionary<string, object>>(ref reader, options)!,
                JsonTokenType.StartArray => ReadList(ref reader, options),
                _ => DeserializeUnknownType(ref reader),
            };
        }

        private List<object> ReadList(ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            var list = new List<object>();
            // Stops at the matching EndArray. Nested arrays and objects are consumed by their own
            // Read call, which leaves the reader on their end token.
            while (reader.Read() && reader.TokenType != JsonTokenType.EndArray)
            {
                // Read is called directly here, so a JSON null element reaches the fallback and
                // becomes a JsonElement of kind Null.
                list.Add(Read(ref reader, typeof(object), options));
            }
            return list;
        }

        private static JsonElement DeserializeUnknownType(ref Utf8JsonReader reader)
        {
            // Use JsonElement as fallback.
            // Newtonsoft uses JArray or JObject.
            using var jsonDocument = JsonDocument.ParseValue(ref reader);
            // Clone is needed because the document's buffers are released when it is disposed at
            // the end of this method.
            return jsonDocument.RootElement.Clone();
        }

        public override void Write(Utf8JsonWriter writer, object value, JsonSerializerOptions options)
        {
            var type = value.GetType();

            // Passing typeof(object) to the serializer would select this converter again, so a
            // bare object is written as {} directly.
            if (type == typeof(object))
            {
                writer.WriteStartObject();
                writer.WriteEndObject();
                return;
            }

            JsonSerializer.Serialize(writer, value, type, options);
        }
    }
}
