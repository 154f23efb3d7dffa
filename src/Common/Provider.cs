using System;
using System.Text.Json.Serialization;
using System.Collections.Generic;

namespace Supabase.Obvanor.Common
{
    /// <summary>
    /// Options for creating or changing a provider. Every member is nullable so that null can mean
    /// "leave this setting as it is"; non-null values replace the stored one.
    /// </summary>
    public sealed record CustomProviderOptions
    {
        public IReadOnlyList<string>? AcceptableClientIds { get; init; }

        public IReadOnlyList<string>? Scopes { get; init; }

        /// <summary>
        /// Nullable so that false, which turns PKCE off, stays distinguishable from an unset value.
        /// </summary>
        public bool? PkceEnabled { get; init; }

        /// <summary>
        /// Values are object so the mapping can carry arbitrary JSON values; unlike
        /// CustomProvider.AttributeMapping, the values themselves are not nullable.
        /// </summary>
        public IReadOnlyDictionary<string, object>? AttributeMapping { get; init; }

        public IReadOnlyList<string>? CustomClaimsAllowlist { get; init; }

        public IReadOnlyDictionary<string, string>? AuthorizationParameters { get; init; }

        /// <summary>
        /// Nullable so that disabling a provider (false) can be told apart from not touching the
        /// flag (null).
        /// </summary>
        public bool? Enabled { get; init; }

        public bool? EmailOptional { get; init; }

        public Uri? DiscoveryUrl { get; init; }

        public bool? SkipNonceCheck { get; init; }

        public Uri? JwksUri { get; init; }
    }

    /// <summary>
    /// Wire representation of a custom SAML or OpenID Connect provider, as returned by the Auth service.
    /// </summary>
    public sealed record CustomProvider
    {
        /// <summary>
        /// Record equality is member-wise over these fields, so adding a field here changes which
        /// instances compare equal.
        /// </summary>
        private readonly Guid id;
        private readonly CustomProviderType type;
        private readonly string? identifier;
        private readonly string? name;
        private readonly string? clientId;
        /// <summary>
        /// Collections start empty rather than null so readers can enumerate them without a null
        /// check; an init that assigns null would still store null.
        /// </summary>
        private readonly IReadOnlyList<string> acceptableClientIds = Array.Empty<string>();
        private readonly IReadOnlyList<string> scopes = Array.Empty<string>();
        /// <summary>
        /// Non-nullable booleans default to false when a value is not set, so an absent setting
        /// reads as disabled.
        /// </summary>
        private readonly bool pkceEnabled;

        /// <summary>
        /// A writable Dictionary behind a read-only interface. Record equality compares this
        /// reference, not the entries, so two providers with equal mappings held in different
        /// dictionaries are not equal.
        /// </summary>
        private readonly IReadOnlyDictionary<string, object?> attributeMapping = new Dictionary<string, object?>();

        private readonly IReadOnlyList<string> customClaimsAllowlist = Array.Empty<string>();

        private readonly IReadOnlyDictionary<string, string> authorizationParameters = new Dictionary<string, string>();
        private readonly bool enabled;
        private readonly bool emailOptional;
        private readonly Uri? issuer;
        private readonly Uri? discoveryUrl;
        private readonly bool skipNonceCheck;
        /// <summary>
        /// Equality here uses OidcDiscoveryDocument's own equality, which may be by reference
        /// depending on that type.
        /// </summary>
        private readonly OidcDiscoveryDocument? discoveryDocument;
        private readonly Uri? authorizationUrl;
        private readonly Uri? tokenUrl;
        private readonly Uri? userInfoUrl;
        private readonly Uri? jwksUri;
        /// <summary>
        /// DateTime equality ignores Kind, so a UTC value and a local value with the same ticks
        /// compare equal even though they are different instants.
        /// </summary>
        private readonly DateTime createdAt;
        private readonly DateTime updatedAt;

        /// <summary>
        /// Unique identifier.
        /// </summary>
        public Guid Id
        {
            get { return id; }
            // Init accessors allow assignment only during object initialization or a
            // with-expression, which keeps an instance immutable after construction.
            init { id = value; }
        }

        /// <summary>
        /// Which kind of provider this is: <c>oidc</c> or <c>saml</c>.
        /// </summary>
        public CustomProviderType Type
        {
            get { return type; }
            init { type = value; }
        }

        /// <summary>
        /// Enforced unique slug used as the canonical identifier for the provider.
        /// </summary>
        public string? Identifier
        {
            get { return identifier; }
            init { identifier = value; }
        }

        /// <summary>
        /// Human-friendly name of the provider.
        /// </summary>
        public string? Name
        {
            get { return name; }
            init { name = value; }
        }

        /// <summary>
        /// OIDC client identifier.
        /// </summary>
        public string? ClientId
        {
            get { return clientId; }
            init { clientId = value; }
        }

        /// <summary>
        /// Additional accepted OIDC audiences (<c>aud=</c> values). Empty when none are configured.
        /// </summary>
        public IReadOnlyList<string> AcceptableClientIds
        {
            get { return acceptableClientIds; }
            init { acceptableClientIds = value; }
        }

        /// <summary>
        /// Authorized OIDC scopes. Empty when no scopes are configured.
        /// </summary>
        public IReadOnlyList<string> Scopes
        {
            get { return scopes; }
            init { scopes = value; }
        }

        /// <summary>
        /// Whether PKCE is used for this provider.
        /// </summary>
        public bool PkceEnabled
        {
            get { return pkceEnabled; }
            init { pkceEnabled = value; }
        }

        /// <summary>
        /// Values are arbitrary JSON (strings, booleans, numbers, etc.), so callers cast as needed.
        /// </summary>
        public IReadOnlyDictionary<string, object?> AttributeMapping
        {
            get { return attributeMapping; }
            // Accepts null despite the non-nullable type; callers that build instances should keep
            // the empty default rather than assign null.
            init { attributeMapping = value; }
        }

        /// <summary>
        /// Top-level claim names that ObvaNor is permitted to map from the provider user info.
        /// </summary>
        public IReadOnlyList<string> CustomClaimsAllowlist
        {
            get { return customClaimsAllowlist; }
            init { customClaimsAllowlist = value; }
        }

        /// <summary>
        /// Extra provider-specific authorization request parameters as key/value pairs.
        /// </summary>
        public IReadOnlyDictionary<string, string> AuthorizationParameters
        {
            get { return authorizationParameters; }
            init { authorizationParameters = value; }
        }

        /// <summary>
        /// Whether ObvaNor may process sign-ins from this provider. Disabled providers remain
        /// visible on the wire so callers can manage their configuration ahead of activation.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            init { enabled = value; }
        }

        /// <summary>
        /// Whether ObvaNor may authenticate email-less users. Supported for OIDC providers.
        /// </summary>
        public bool EmailOptional
        {
            get { return emailOptional; }
            init { emailOptional = value; }
        }

        /// <summary>
        /// OIDC issuer.
        /// </summary>
        public Uri? Issuer
        {
            get { return issuer; }
            init { issuer = value; }
        }

        /// <summary>
        /// OIDC discovery document URL.
        /// </summary>
        public Uri? DiscoveryUrl
        {
            get { return discoveryUrl; }
            init { discoveryUrl = value; }
        }

        /// <summary>
        /// Whether ObvaNor should skip nonce validation for this OIDC provider.
        /// </summary>
        public bool SkipNonceCheck
        {
            get { return skipNonceCheck; }
            init { skipNonceCheck = value; }
        }

        /// <summary>
        /// Cached copy of the provider's OIDC discovery document, when present.
        /// </summary>
        public OidcDiscoveryDocument? DiscoveryDocument
        {
            get { return discoveryDocument; }
            init { discoveryDocument = value; }
        }

        /// <summary>
        /// Provider's authorization endpoint, when known.
        /// </summary>
        public Uri? AuthorizationUrl
        {
            get { return authorizationUrl; }
            init { authorizationUrl = value; }
        }

        /// <summary>
        /// Provider's token endpoint, when known.
        /// </summary>
        public Uri? TokenUrl
        {
            get { return tokenUrl; }
            init { tokenUrl = value; }
        }

        /// <summary>
        /// Provider's userinfo endpoint, when known.
        /// </summary>
        public Uri? UserInfoUrl
        {
            get { return userInfoUrl; }
            init { userInfoUrl = value; }
        }

        /// <summary>
        /// JWKS URI of the provider.
        /// </summary>
        public Uri? JwksUri
        {
            get { return jwksUri; }
            init { jwksUri = value; }
        }

        /// <summary>
        /// Provider creation timestamp.
        /// </summary>
        public DateTime CreatedAt
        {
            get { return createdAt; }
            init { createdAt = value; }
        }

        /// <summary>
        /// Provider update timestamp.
        /// </summary>
        public DateTime UpdatedAt
        {
            get { return updatedAt; }
            init { updatedAt = value; }
        }
    }
}
