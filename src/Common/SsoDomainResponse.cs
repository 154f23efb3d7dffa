using System.Text.Json.Serialization;

namespace Supabase.Obvanor.Common;

/// <summary>
/// An email domain bound to an SSO provider, as the auth server serialises it on the wire.
/// </summary>
internal sealed record SsoDomainResponse
{
    /// <summary>
    /// The domain, as stored.
    /// </summary>
    [JsonPropertyName("domain")]
    public string? Domain { get; init; }
}
