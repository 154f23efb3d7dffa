using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Supabase.Obvanor.Exceptions;

namespace Supabase.Obvanor.Claims;

/// <summary>
/// Reads and writes the <c>aud</c> claim, which RFC 7519 defines as holding either a single
/// string or an array of them.
/// </summary>
/// <remarks>
/// Always produces an array on the way back out even when the token held a string: the two
/// forms carry identical meaning, and anything reading the model is better served by one
/// type than two.
/// </remarks>
internal sealed class AudienceConverter : JsonConverter<IReadOnlyList<string>>
{
    /// <summary>
    /// Without this, a JSON null would bypass Read and set the list to null; with it, Read sees the
    /// null and rejects it.
    /// </summary>
    public override bool HandleNull => true;

    public override IReadOnlyList<string> Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // A lone string becomes a one-element array; any other token, including null, goes to the
        // array deserializer.
        var audience = reader.TokenType == JsonTokenType.String
            ? new[] { reader.GetString() }
            : JsonSerializer.Deserialize<string?[]>(ref reader, options);

        // Catches a JSON null (deserialized as a null array) and arrays with null elements such as
        // ["a", null].
        if (audience is null || Array.IndexOf(audience, null) >= 0)
            throw new JsonException("aud must be a string or an array of strings.");

        return audience!;
    }

    public override void Write(
        Utf8JsonWriter writer,
        IReadOnlyList<string>? value,
        JsonSerializerOptions options)
    {
        JsonSerializer.Serialize(writer, value, options);
    }
}
