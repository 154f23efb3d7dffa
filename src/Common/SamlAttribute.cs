using System;
using System.Collections.Generic;

namespace Supabase.Obvanor.Common
{
    /// <summary>
    /// One entry of a SAML attribute mapping: the provider-side candidate names,
    /// an optional default value and whether every value is kept.
    /// </summary>
    public sealed record SamlAttribute
    {
        /// <summary>
        /// Candidate attribute names in lookup order.
        /// </summary>
        public IReadOnlyList<string> Names { get; init; } = Array.Empty<string>();

        /// <summary>
        /// Default value when no candidate matches, or <see langword="null"/> when no default.
        /// </summary>
        public object? Default { get; init; }

        /// <summary>
        /// When true every value is kept; when false only the first.
        /// </summary>
        public bool KeepsAllValues { get; init; }
    }
}
