using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Supabase.Obvanor.Common;

/// <summary>
/// An SSO provider as the auth server serialises it on the wire.
/// </summary>
internal sealed record SsoProviderResponse
{
    [JsonPropertyName("id")]
    public System.Guid Id { get; init; }

    [JsonPropertyName("resource_id")]
    public string? ResourceId { get; init; }

    /// <summary>
    /// The wire's negative: <c>disabled</c>, not <see cref="SsoProvider.Enabled"/>.
    /// </summary>
    [JsonPropertyName("disabled")]
    public bool? Disabled { get; init; }

    /// <summary>
    /// Nullable on the wire; ReadSamlConfiguration turns its absence into an error.
    /// </summary>
    [JsonPropertyName("saml")]
    public SamlConfigurationResponse? Saml { get; init; }

    [JsonPropertyName("domains")]
    public IReadOnlyList<SsoDomainResponse>? Domains { get; init; }

    [JsonPropertyName("created_at")]
    public System.DateTimeOffset CreatedAt { get; init; }

    [JsonPropertyName("updated_at")]
    public System.DateTimeOffset UpdatedAt { get; init; }

    /// <summary>
    /// Reads the public view of a provider.
    /// </summary>
    /// <exception cref="Supabase.Obvanor.Exceptions.ObvanorException">
    /// The response carried no provider.
    /// </exception>
    internal static SsoProvider Read(SsoProviderResponse? response) =>
        response?.ToSsoProvider()
        ?? throw new Exceptions.ObvanorException("The auth server returned no SSO provider.");

    /// <summary>
    /// Enabled is the negation of disabled, and a missing disabled counts as false, so an absent
    /// flag reads as enabled.
    /// </summary>
    internal SsoProvider ToSsoProvider() => new()
    {
        Id = Id,
        ResourceId = ResourceId,
        Enabled = !(Disabled ?? false),
        Saml = ReadSamlConfiguration(),
        Domains = (Domains ?? Array.Empty<SsoDomainResponse>()).Select(domain => domain.Domain!).ToList(),
        CreatedAt = CreatedAt,
        UpdatedAt = UpdatedAt
    };

    /// <summary>
    /// A provider without SAML throws instead of yielding a null Saml, since SsoProvider.Saml is
    /// not nullable.
    /// </summary>
    private SamlConfiguration ReadSamlConfiguration() =>
        Saml?.ToSamlConfiguration()
        ?? throw new Exceptions.ObvanorException(
            "The auth server returned an SSO provider without its SAML configuration.");
}
