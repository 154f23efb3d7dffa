/*
 * Maps the auth server's JSON description of a custom identity provider into the public
 * CustomProvider model. System.Text.Json fills the record through the JsonPropertyName attributes,
 * and then Read or ToCustomProvider copies each field across. During the copy, the provider_type
 * string is turned into a CustomProviderType through a lookup built once from the enum's mapping
 * attributes. A missing response or an unrecognized type name raises ObvanorException instead of
 * producing a partly filled provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Supabase.Core;
using Supabase.Obvanor.Exceptions;

#nullable enable
namespace Supabase.Obvanor.Common
{
    internal sealed record CustomProviderResponse
    {
        /// <summary>
        /// Built once when the type is first used and keyed by each enum value's mapped string, so
        /// lookups need an exact, case-sensitive match; if two values shared a mapping,
        /// ToDictionary would throw during type initialization.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, CustomProviderType> TypesByWireName =
            Enum.GetValues(typeof(CustomProviderType))
                .Cast<CustomProviderType>()
                .ToDictionary(type => Supabase.Core.Helpers.GetMappedToAttr(type).Mapping);

        [JsonPropertyName("id")]
        public required Guid Id { get; init; }

        [JsonPropertyName("provider_type")]
        public required string ProviderType { get; init; }

        [JsonPropertyName("identifier")]
        public required string Identifier { get; init; }

        [JsonPropertyName("name")]
        public required string Name { get; init; }

        [JsonPropertyName("client_id")]
        public required string ClientId { get; init; }

        /// <summary>
        /// Collection-valued fields can still arrive as JSON null even though they are required,
        /// because required only demands that the key be present; ToCustomProvider replaces such
        /// nulls with empty collections.
        /// </summary>
        [JsonPropertyName("acceptable_client_ids")]
        public required IReadOnlyList<string> AcceptableClientIds { get; init; }

        [JsonPropertyName("scopes")]
        public required IReadOnlyList<string> Scopes { get; init; }

        [JsonPropertyName("pkce_enabled")]
        public required bool PkceEnabled { get; init; }

        [JsonPropertyName("attribute_mapping")]
        public required IReadOnlyDictionary<string, object> AttributeMapping { get; init; }

        [JsonPropertyName("custom_claims_allowlist")]
        public required IReadOnlyList<string> CustomClaimsAllowlist { get; init; }

        [JsonPropertyName("authorization_params")]
        public required IReadOnlyDictionary<string, string> AuthorizationParameters { get; init; }

        [JsonPropertyName("enabled")]
        public required bool Enabled { get; init; }

        [JsonPropertyName("email_optional")]
        public required bool EmailOptional { get; init; }

        /// <summary>
        /// Endpoint fields are deserialized as Uri values and handed to the model unchanged.
        /// </summary>
        [JsonPropertyName("issuer")]
        public required Uri Issuer { get; init; }

        [JsonPropertyName("discovery_url")]
        public required Uri DiscoveryUrl { get; init; }

        [JsonPropertyName("skip_nonce_check")]
        public required bool SkipNonceCheck { get; init; }

        /// <summary>
        /// The nested discovery document is converted separately, and if it is null it stays null
        /// in the model.
        /// </summary>
        [JsonPropertyName("discovery_document")]
        public required OidcDiscoveryDocumentResponse DiscoveryDocument { get; init; }

        [JsonPropertyName("authorization_url")]
        public required Uri AuthorizationUrl { get; init; }

        [JsonPropertyName("token_url")]
        public required Uri TokenUrl { get; init; }

        [JsonPropertyName("userinfo_url")]
        public required Uri UserInfoUrl { get; init; }

        [JsonPropertyName("jwks_uri")]
        public required Uri JwksUri { get; init; }

        [JsonPropertyName("created_at")]
        public required DateTime CreatedAt { get; init; }

        [JsonPropertyName("updated_at")]
        public required DateTime UpdatedAt { get; init; }

        /// <summary>
        /// A null response, such as a JSON null body, throws ObvanorException; any other response
        /// is converted through ToCustomProvider.
        /// </summary>
        internal static CustomProvider Read(CustomProviderResponse? response) =>
            response?.ToCustomProvider() ?? throw new ObvanorException("The auth server returned no custom provider.");

        /// <summary>
        /// Scalars and URIs are copied one to one, and the ?? fallbacks turn null lists and
        /// dictionaries into empty ones. Because ParseType throws on an unknown type name, the
        /// whole conversion fails and no provider is returned.
        /// </summary>
        internal CustomProvider ToCustomProvider() => new()
        {
            Id = Id,
            Type = ParseType(ProviderType),
            Identifier = Identifier,
            Name = Name,
            ClientId = ClientId,
            AcceptableClientIds = AcceptableClientIds ?? [],
            Scopes = Scopes ?? [],
            PkceEnabled = PkceEnabled,
            AttributeMapping = AttributeMapping ?? new Dictionary<string, object>(),
            CustomClaimsAllowlist = CustomClaimsAllowlist ?? [],
            AuthorizationParameters = AuthorizationParameters ?? new Dictionary<string, string>(),
            Enabled = Enabled,
            EmailOptional = EmailOptional,
            Issuer = Issuer,
            DiscoveryUrl = DiscoveryUrl,
            SkipNonceCheck = SkipNonceCheck,
            DiscoveryDocument = DiscoveryDocument?.ToDiscoveryDocument(),
            AuthorizationUrl = AuthorizationUrl,
            TokenUrl = TokenUrl,
            UserInfoUrl = UserInfoUrl,
            JwksUri = JwksUri,
            CreatedAt = CreatedAt,
            UpdatedAt = UpdatedAt,
        };

        /// <summary>
        /// For example, a wire name that matches no enum mapping, or differs from one only in
        /// letter case, throws an exception naming that value instead of falling back to a default
        /// type.
        /// </summary>
        private static CustomProviderType ParseType(string wireName) =>
            TypesByWireName.TryGetValue(wireName, out var type)
                ? type
                : throw new ObvanorException($"The auth server returned an unrecognized custom provider type '{wireName}'.");
    }
}
