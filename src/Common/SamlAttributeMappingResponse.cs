using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Supabase.Obvanor.Common
{
    /// <summary>
    /// Wire shape of the SAML attribute mapping object. The <c>keys</c> dictionary
    /// maps a provider-side attribute name to its <see cref="SamlAttributeResponse"/>
    /// view.
    /// </summary>
    internal sealed record SamlAttributeMappingResponse
    {
        /// <summary>
        /// A missing or null keys object reads as an empty mapping, not an error.
        /// </summary>
        [JsonPropertyName("keys")]
        public IReadOnlyDictionary<string, SamlAttributeResponse>? Keys { get; init; }

        /// <summary>
        /// Convert into the public <see cref="IReadOnlyDictionary{TKey,TValue}"/> of
        /// <see cref="SamlAttribute"/> shape.
        /// </summary>
        internal static IReadOnlyDictionary<string, SamlAttribute> Read(SamlAttributeMappingResponse? mapping) =>
            (mapping?.Keys ?? new Dictionary<string, SamlAttributeResponse>())
                .ToDictionary(entry => entry.Key, entry => entry.Value.ToSamlAttribute());
    }
}
