using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Supabase.Obvanor.Common
{
    /// <summary>
    /// Request body shape for one entry of the SAML mapping
    /// <see cref="SamlConfiguration.AttributeMapping"/>. Names are serialised
    /// in public lookup order; the wire-format <c>name</c> key is omitted on
    /// the request side.
    /// </summary>
    internal sealed record SamlAttributeBody
    {
        /// <summary>
        /// Only names are written; the legacy single name is never sent.
        /// </summary>
        private SamlAttributeBody(SamlAttribute attribute)
        {
            // The list is held by reference, not copied, so it serialises whatever the list holds
            // at write time.
            Names = attribute.Names;
            Default = attribute.Default;
            // Because of the WhenWritingDefault condition below, false is left out of the output
            // and only true is written.
            Array = attribute.KeepsAllValues;
        }

        /// <summary>
        /// Lookup names in public order.
        /// </summary>
        [JsonPropertyName("names")]
        public IReadOnlyList<string> Names { get; }

        /// <summary>
        /// Default value when no candidate matches, or <c>null</c> when no default.
        /// </summary>
        [JsonPropertyName("default")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public object? Default { get; }

        /// <summary>
        /// When true the server preserves every value; when false keeps the first only.
        /// </summary>
        [JsonPropertyName("array")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool Array { get; }

        /// <summary>
        /// The attribute must not be null; the constructor dereferences it.
        /// </summary>
        internal static SamlAttributeBody From(SamlAttribute attribute) => new(attribute);
    }
}
