using System;
using System.Text;
using Supabase.Obvanor.Common;
using Supabase.Obvanor.CustomProviders;

// ReSharper disable NullableWarningSuppressionIsUsed

namespace Supabase.Obvanor.CreateCustomProvider
{
    /// <summary>
    /// <para>A new custom provider to create.</para>
    /// </summary>
    public sealed record NewCustomProvider
    {
        /// <summary>
        /// The OAuth2 and Oidc factories are the only way to build this, so each type always
        /// carries the addresses it needs.
        /// </summary>
        public CustomProviderType Type { get; }
        public string Identifier { get; }
        public string? Name { get; }
        public string? ClientId { get; }
        public string? ClientSecret { get; }
        public Uri? Issuer { get; private init; }
        public Uri? AuthorizationUrl { get; private init; }
        public Uri? TokenUrl { get; private init; }
        public Uri? UserInfoUrl { get; private init; }

        /// <summary>
        /// The identifier is checked for routability before name, client id and secret are checked
        /// for null, so a bad identifier is reported first.
        /// </summary>
        private NewCustomProvider(CustomProviderType type, string? identifier, string? name, string? clientId,
            string? clientSecret)
        {
            Type         = type;
            Identifier   = CustomProviderIdentifier.EnsureRoutable(identifier);
            // Only null is rejected; an empty string passes through unchanged.
            Name         = Required(name, nameof(name));
            ClientId     = Required(clientId, nameof(clientId));
            ClientSecret = Required(clientSecret, nameof(clientSecret));
        }

        /// <summary>
        /// <para>Configure a new OAuth2.0 custom provider.</para>
        /// </summary>
        /// <param name="identifier">Unique Identifier for this Provider</param>
        /// <param name="name">Display Name for this Provider</param>
        /// <param name="clientId">Client ID obtained from the identify provider.</param>
        /// <param name="clientSecret">Client secret obtain from the Identity Provider</param>
        /// <param name="authorizationUrl">OAuth2 authorization endpoint</param>
        /// <param name="tokenUrl">OAuth2 token endpoint URL</param>
        /// <param name="userInfoUrl">URL of the user info endpoint</param>
        public static NewCustomProvider OAuth2(string identifier, string name, string clientId, string clientSecret, Uri authorizationUrl, Uri tokenUrl, Uri userInfoUrl) =>
            new(CustomProviderType.OAuth2, identifier, name, clientId, clientSecret)
            {
                AuthorizationUrl = Required(authorizationUrl, nameof(authorizationUrl)),
                TokenUrl = Required(tokenUrl, nameof(tokenUrl)),
                UserInfoUrl = Required(userInfoUrl, nameof(userInfoUrl))
            };

        /// <summary>
        /// Configure a new OpenID Connect custom provider, described by its issuer alone.
        /// </summary>
        public static NewCustomProvider Oidc(string identifier, string name, string clientId, string clientSecret, Uri issuer) =>
            new(CustomProviderType.Oidc, identifier, name, clientId, clientSecret)
            {
                Issuer = Required(issuer, nameof(issuer))
            };

        /// <summary>
        /// Throws ArgumentNullException naming the caller's parameter, so the error points at the
        /// argument that was missing.
        /// </summary>
        private static T Required<T>(T? value, string parameterName) where T : class
        {
            if (value is null) throw new ArgumentNullException(parameterName);
            return value;
        }

        /// <summary>
        /// The record's generated ToString uses this, so the client secret and addresses are never
        /// printed.
        /// </summary>
        private bool PrintMembers(StringBuilder builder) {
            builder.Append($"Type = {Type}, Identifier = {Identifier}, Name = {Name}, ClientId = {ClientId}");
            return true;
        }
    }
}
