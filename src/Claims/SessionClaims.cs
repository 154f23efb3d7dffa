using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Supabase.Obvanor.Claims;

/// <summary>
/// The claims a session's access token carries.
/// </summary>
public sealed record SessionClaims
{
    /// <summary>
    /// The user's ID.
    /// </summary>
    [JsonPropertyName("sub")]
    public string? Subject { get; init; }

    /// <summary>
    /// Who the token is meant for; always a list, even when the token held a single string.
    /// </summary>
    [JsonPropertyName("aud")]
    [JsonConverter(typeof(AudienceConverter))]
    public IReadOnlyList<string>? Audience { get; init; }

    [JsonPropertyName("role")]
    public string? Role { get; init; }

    /// <summary>
    /// When the token expires, in Unix seconds.
    /// </summary>
    [JsonPropertyName("exp")]
    public long ExpiresAt { get; init; }
}
