using Supabase.Core;

namespace Supabase.Obvanor.Common;

/// <summary>
/// Writes a <see cref="SamlNameIdFormat"/> as the URN it travels as on the wire.
/// </summary>
internal static class SamlNameIdFormatUrn
{
    /// <summary>
    /// A null format maps to null so an unset field is left out rather than written as a URN.
    /// </summary>
    internal static string? Of(SamlNameIdFormat? format) =>
        format is null ? null : format.Value.GetMappedToAttr().Mapping;
}
