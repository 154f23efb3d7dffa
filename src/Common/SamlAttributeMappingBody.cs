using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Supabase.Obvanor.Common
{
    /// <summary>
    /// Wire-shape object for a SAML attribute mapping. Indexes per-key
    /// <see cref="SamlAttributeBody"/> under a top-level <c>keys</c> wrapper.
    /// </summary>
    internal sealed record SamlAttributeMappingBody
    {
        /// <summary>
        /// Each entry is converted eagerly, so later changes to the caller's dictionary do not
        /// reach this body. Duplicate keys cannot occur because the source is already a dictionary.
        /// </summary>
        private SamlAttributeMappingBody(IReadOnlyDictionary<string, SamlAttribute> mapping) =>
            Keys = mapping.ToDictionary(entry => entry.Key, entry => SamlAttributeBody.From(entry.Value));

        [JsonPropertyName("keys")]
        public IReadOnlyDictionary<string, SamlAttributeBody> Keys { get; }

        /// <summary>
        /// A null mapping yields no body at all, which is different from an empty keys object.
        /// </summary>
        internal static SamlAttributeMappingBody? From(IReadOnlyDictionary<string, SamlAttribute>? mapping) =>
            mapping is null ? null : new SamlAttributeMappingBody(mapping);
    }
}
