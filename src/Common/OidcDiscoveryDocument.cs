/*
 * Holds the endpoints and supported-value lists of an OpenID Connect discovery document as an
 * immutable public record.
 */
using System;
using System.Collections.Generic;

#nullable enable
namespace Supabase.Obvanor.Common
{
    public sealed record OidcDiscoveryDocument
    {
        public required Uri Issuer { get; init; }

        public required Uri AuthorizationEndpoint { get; init; }

        public required Uri TokenEndpoint { get; init; }

        /// <summary>
        /// This is the only endpoint that is not required, so it may be null.
        /// </summary>
        public Uri? UserInfoEndpoint { get; init; }

        public required Uri JwksUri { get; init; }

        /// <summary>
        /// The supported-value lists default to empty, so a list left unset reads as empty rather
        /// than null.
        /// </summary>
        public IReadOnlyList<string> ScopesSupported { get; init; } = [];

        public IReadOnlyList<string> ResponseTypesSupported { get; init; } = [];

        public IReadOnlyList<string> GrantTypesSupported { get; init; } = [];

        public IReadOnlyList<string> SubjectTypesSupported { get; init; } = [];
    }
}
