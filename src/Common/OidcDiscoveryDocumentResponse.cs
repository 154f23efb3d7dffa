using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

#nullable enable
namespace Supabase.Obvanor.Common;

/// <summary>
/// Auth server OpenID Connect discovery metadata.
/// Internal DTO with snake_case JSON names.
/// </summary>
internal sealed record OidcDiscoveryDocumentResponse {
    /// <summary>
    /// The issuer identifier.
    /// </summary>
    [JsonPropertyName("issuer")]
    public required Uri Issuer { get; init; }

    /// <summary>
    /// The authorization endpoint.
    /// </summary>
    [JsonPropertyName("authorization_endpoint")]
    public required Uri AuthorizationEndpoint { get; init; }

    /// <summary>
    /// The token endpoint.
    /// </summary>
    [JsonPropertyName("token_endpoint")]
    public required Uri TokenEndpoint { get; init; }

    /// <summary>
    /// The userinfo endpoint.
    /// </summary>
    [JsonPropertyName("userinfo_endpoint")]
    public Uri? UserInfoEndpoint { get; init; }

    /// <summary>
    /// The JWKS URI.
    /// </summary>
    [JsonPropertyName("jwks_uri")]
    public required Uri JwksUri { get; init; }

    /// <summary>
    /// Supported scope values.
    /// </summary>
    [JsonPropertyName("scopes_supported")]
    public IReadOnlyList<string>? ScopesSupported { get; init; }

    /// <summary>
    /// Supported OIDC response types.
    /// </summary>
    [JsonPropertyName("response_types_supported")]
    public IReadOnlyList<string>? ResponseTypesSupported { get; init; }

    /// <summary>
    /// Supported grant types.
    /// </summary>
    [JsonPropertyName("grant_types_supported")]
    public IReadOnlyList<string>? GrantTypesSupported { get; init; }

    /// <summary>
    /// Supported subject types.
    /// </summary>
    [JsonPropertyName("subject_types_supported")]
    public IReadOnlyList<string>? SubjectTypesSupported { get; init; }

    /// <summary>
    /// Converts this DTO to the SDK <see cref="OidcDiscoveryDocument"/>.
    /// </summary>
    internal OidcDiscoveryDocument ToDiscoveryDocument() => new() {
        Issuer = this.Issuer,
        AuthorizationEndpoint = this.AuthorizationEndpoint,
        TokenEndpoint = this.TokenEndpoint,
        UserInfoEndpoint = this.UserInfoEndpoint,
        JwksUri = this.JwksUri,
        ScopesSupported = this.ScopesSupported ?? Array.Empty<string>(),
        ResponseTypesSupported = this.ResponseTypesSupported ?? Array.Empty<string>(),
        GrantTypesSupported = this.GrantTypesSupported ?? Array.Empty<string>(),
        SubjectTypesSupported = this.SubjectTypesSupported ?? Array.Empty<string>(),
    };
}
