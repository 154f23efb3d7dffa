using System;
using System.Collections.Generic;

namespace Supabase.Obvanor.Common
{
    /// <summary>
    /// SAML 2.0 identity provider configuration. The metadata is given either
    /// inline through <see cref="MetadataXml"/> or by location through
    /// <see cref="MetadataUrl"/>.
    /// </summary>
    public sealed record SamlConfiguration
    {
        /// <summary>
        /// IdP entityId.
        /// </summary>
        public string? EntityId { get; init; }

        /// <summary>
        /// IdP metadata XML document.
        /// </summary>
        public string? MetadataXml { get; init; }

        /// <summary>
        /// URL of the IdP metadata document.
        /// </summary>
        public Uri? MetadataUrl { get; init; }

        /// <summary>
        /// Override the SSO user's attribute names with provider-side names.
        /// </summary>
        public IReadOnlyDictionary<string, SamlAttribute> AttributeMapping { get; init; } =
            new Dictionary<string, SamlAttribute>();

        /// <summary>
        /// SAML <c>NameID</c> format. <see langword="null"/> leaves the field unset.
        /// </summary>
        public SamlNameIdFormat? NameIdFormat { get; init; }
    }
}
