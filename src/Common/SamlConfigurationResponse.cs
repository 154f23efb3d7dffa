using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Supabase.Core;
using Supabase.Obvanor.Exceptions;

namespace Supabase.Obvanor.Common;

/// <summary>
/// The SAML block of an identity provider, as the auth server serialises it on the wire.
/// </summary>
internal sealed record SamlConfigurationResponse
{
    /// <summary>
    /// Every property is nullable because the server may omit any of them; only the conversion
    /// decides which absences are errors.
    /// </summary>
    [JsonPropertyName("entity_id")]
    public string? EntityId { get; init; }

    [JsonPropertyName("metadata_xml")]
    public string? MetadataXml { get; init; }

    [JsonPropertyName("metadata_url")]
    public System.Uri? MetadataUrl { get; init; }

    [JsonPropertyName("attribute_mapping")]
    public SamlAttributeMappingResponse? AttributeMapping { get; init; }

    [JsonPropertyName("name_id_format")]
    public string? NameIdFormat { get; init; }

    /// <summary>
    /// The URN mapped to each <see cref="SamlNameIdFormat"/>. The reverse lookup of what
    /// <see cref="SamlNameIdFormatUrn.Of"/> writes.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, SamlNameIdFormat> NameIdFormatsByUrn =
        Enum.GetValues(typeof(SamlNameIdFormat)).Cast<SamlNameIdFormat>()
            .ToDictionary(format => format.GetMappedToAttr().Mapping);

    /// <summary>
    /// A null name_id_format stays null, but any URN outside the three mapped formats throws, so a
    /// new server-side format fails the whole read rather than being dropped.
    /// </summary>
    internal SamlConfiguration ToSamlConfiguration() => new()
    {
        EntityId = EntityId,
        MetadataXml = MetadataXml,
        MetadataUrl = MetadataUrl,
        AttributeMapping = SamlAttributeMappingResponse.Read(AttributeMapping),
        NameIdFormat = NameIdFormat is null ? null : ParseNameIdFormat(NameIdFormat)
    };

    /// <summary>
    /// Matching is exact and case-sensitive: the dictionary uses the default string comparer.
    /// </summary>
    private static SamlNameIdFormat ParseNameIdFormat(string urn) =>
        NameIdFormatsByUrn.TryGetValue(urn, out var format)
            ? format
            : throw new ObvanorException(
                $"The auth server returned an unrecognized SAML NameID format '{urn}'.");
}
