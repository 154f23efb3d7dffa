/*
 * Builds the JSON request body for creating a SAML SSO provider. For is the only way in: it
 * rejects null metadata and swaps null options for one shared empty options record. The private
 * constructor then copies the metadata URL and XML and each option onto the body, running the
 * attribute mapping and NameID format through their converters. Properties left null are not
 * written.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Supabase.Obvanor.Common;

namespace Supabase.Obvanor.CreateSsoProvider;

internal sealed record CreateSsoProviderBody
{
    private const string SamlProviderType = "saml";

    private CreateSsoProviderBody(
        SamlMetadata metadata,
        SsoProviderOptions options
    )
    {
        MetadataUrl = metadata.Url;
        MetadataXml = metadata.Xml;
        Domains = options.Domains;
        AttributeMapping = SamlAttributeMappingBody.From(options.AttributeMapping);
        NameIdFormat = SamlNameIdFormatUrn.Of(options.NameIdFormat);
        ResourceId = options.ResourceId;
        // Enabled is turned into its opposite: true gives false, false gives true, and null stays
        // null, so "disabled" is left out of the JSON.
        Disabled = options.Enabled is { } enabled ? !enabled : null;
    }

    /// <summary>
    /// Constant, so every body sent through this type declares the provider as SAML.
    /// </summary>
    [JsonPropertyName("type")]
    public string Type => SamlProviderType;

    [JsonPropertyName("metadata_url")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Uri? MetadataUrl { get; }

    [JsonPropertyName("metadata_xml")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? MetadataXml { get; }

    [JsonPropertyName("domains")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string>? Domains { get; }

    [JsonPropertyName("attribute_mapping")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public SamlAttributeMappingBody? AttributeMapping { get; }

    [JsonPropertyName("name_id_format")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? NameIdFormat { get; }

    [JsonPropertyName("resource_id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ResourceId { get; }

    [JsonPropertyName("disabled")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Disabled { get; }

    /// <summary>
    /// Null metadata throws ArgumentNullException at once, while null options are not an error.
    /// </summary>
    internal static CreateSsoProviderBody For(
        SamlMetadata metadata,
        SsoProviderOptions options
    ) =>
        new(
            metadata ?? throw new ArgumentNullException(nameof(metadata)),
            options ?? NoOptions
        );

    private static readonly SsoProviderOptions NoOptions = new();
}
