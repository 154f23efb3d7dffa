/*
 * Builds the JSON request body for the admin call that creates a custom auth provider. The static
 * For factory rejects a null provider, then the private constructor copies each field from a
 * NewCustomProvider while the base record takes the options. System.Text.Json writes the
 * properties under the given names in ascending JsonPropertyOrder and leaves out any null value,
 * so only the fields that fit the provider's kind appear.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;
using Supabase.Core;
using Supabase.Obvanor.Common;
using Supabase.Obvanor.CustomProviders;

// ReSharper disable once CheckNamespace
namespace Supabase.Obvanor.CreateCustomProvider
{
    /// <summary>
    /// <para>Body for Admin create custom provider request.</para>
    /// </summary>
    internal sealed record CreateCustomProviderBody : CustomProviderOptionsBody
    {
        /// <summary>
        /// Holds the wire string taken from the type's mapping attribute, not the enum member name.
        /// </summary>
        [JsonPropertyName("provider_type")]
        [JsonPropertyOrder(1)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? ProviderType { get; }

        [JsonPropertyName("identifier")]
        [JsonPropertyOrder(2)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Identifier { get; }

        [JsonPropertyName("name")]
        [JsonPropertyOrder(3)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Name { get; }

        [JsonPropertyName("client_id")]
        [JsonPropertyOrder(4)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? ClientId { get; }

        [JsonPropertyName("client_secret")]
        [JsonPropertyOrder(5)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? ClientSecret { get; }

        /// <summary>
        /// Only the OIDC factory sets this; an OAuth2 provider leaves it null, so "issuer" is not
        /// written.
        /// </summary>
        [JsonPropertyName("issuer")]
        [JsonPropertyOrder(14)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Uri? Issuer { get; }

        /// <summary>
        /// These three URLs are set only for OAuth2 providers and stay null for OIDC ones, so an
        /// OIDC body has none of them.
        /// </summary>
        [JsonPropertyName("authorization_url")]
        [JsonPropertyOrder(17)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Uri? AuthorizationUrl { get; }

        [JsonPropertyName("token_url")]
        [JsonPropertyOrder(18)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Uri? TokenUrl { get; }

        [JsonPropertyName("userinfo_url")]
        [JsonPropertyOrder(19)]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Uri? UserInfoUrl { get; }

        /// <summary>
        /// Reached only through For, which has already thrown on a null provider; options is handed
        /// straight to the base record.
        /// </summary>
        private CreateCustomProviderBody(NewCustomProvider provider, CustomProviderOptions options) : base(options)
        {
            // GetMappedToAttr reads the mapping declared on the CustomProviderType value, and its
            // Mapping string is what the server receives as provider_type.
            ProviderType   = provider.Type.GetMappedToAttr().Mapping;
            Identifier     = provider.Identifier;
            Name           = provider.Name;
            ClientId       = provider.ClientId;
            ClientSecret   = provider.ClientSecret;
            Issuer         = provider.Issuer;
            AuthorizationUrl = provider.AuthorizationUrl;
            TokenUrl       = provider.TokenUrl;
            UserInfoUrl    = provider.UserInfoUrl;
        }

        /// <summary>
        /// <para>Prepares a body for creating a new custom auth provider.</para>
        /// </summary>
        /// <param name="provider">The new provider specification.</param>
        [SuppressMessage("ReSharper", "NullableWarningSuppressionIsUsed")]
        internal static CreateCustomProviderBody For(NewCustomProvider provider, CustomProviderOptions options) =>
            new(provider ?? throw new ArgumentNullException(nameof(provider)), options);
    }
}
