using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Supabase.Obvanor.Common
{
    /// <summary>
    /// Wire shape of a single SAML attribute mapping entry.
    /// </summary>
    internal sealed record SamlAttributeResponse
    {
        /// <summary>
        /// The legacy single candidate name.
        /// </summary>
        [JsonPropertyName("name")]
        public string? Name { get; init; }

        /// <summary>
        /// The candidate name list in server-side lookup order.
        /// </summary>
        [JsonPropertyName("names")]
        public IReadOnlyList<string>? Names { get; init; }

        /// <summary>
        /// Default value to apply when no candidate name resolves an attribute.
        /// Typed as <c>object?</c>; <see cref="System.Text.Json"/> materialises it
        /// as <see cref="System.Text.Json.JsonElement"/> when called without a
        /// strongly-typed target.
        /// </summary>
        [JsonPropertyName("default")]
        public object? Default { get; init; }

        /// <summary>
        /// When true, the server preserves every value rather than keeping only
        /// the first one. Defaults to <see langword="false"/>.
        /// </summary>
        [JsonPropertyName("array")]
        public bool Array { get; init; }

        /// <summary>
        /// Convert into the public <c>SamlAttribute</c> shape, normalising the
        /// legacy single-<c>name</c> form into a one-element <c>Names</c> list so
        /// callers only deal with the modern array variant.
        /// </summary>
        internal SamlAttribute ToSamlAttribute() => new()
        {
            Names = NamesInLookupOrder(),
            Default = Default,
            KeepsAllValues = Array,
        };

        /// <summary>
        /// The legacy name comes first, then the names list. For example, name "mail" with names
        /// ["email"] gives ["mail", "email"]. Duplicates are kept.
        /// </summary>
        private IReadOnlyList<string> NamesInLookupOrder() =>
            SingleName().Concat(Names ?? System.Array.Empty<string>()).ToList();

        /// <summary>
        /// A null name adds nothing, so a response carrying only names passes that list through
        /// unchanged.
        /// </summary>
        private IEnumerable<string> SingleName() =>
            Name is { } single ? new[] { single } : Enumerable.Empty<string>();
    }
}
