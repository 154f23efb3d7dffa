/*
 * Builds the common JSON request body for custom provider settings. A derived record passes a
 * CustomProviderOptions to the protected constructor, which copies each option into a getter-only
 * property. On serialization those properties are written under snake_case names in the order that
 * JsonPropertyOrder gives. Any property that is null is left out, so options that were never set
 * do not appear in the payload.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Supabase.Obvanor.Common;

internal abstract record CustomProviderOptionsBody
{
    /// <summary>
    /// This shared default instance is used when the constructor gets null, so the property reads
    /// never dereference null. The values that result are whatever CustomProviderOptions has by
    /// default.
    /// </summary>
    private static readonly CustomProviderOptions NoOptions = new();

    /// <summary>
    /// In System.Text.Json, members without JsonPropertyOrder have order 0, so any such members of
    /// a derived record are written before these. The numbers used here skip 14 and 17 to 19.
    /// </summary>
    [JsonPropertyName("acceptable_client_ids")]
    [JsonPropertyOrder(6)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string> AcceptableClientIds { get; }

    [JsonPropertyName("scopes")]
    [JsonPropertyOrder(7)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string> Scopes { get; }

    /// <summary>
    /// The flag is nullable so that an explicit false is still written while an unset value is
    /// dropped from the output.
    /// </summary>
    [JsonPropertyName("pkce_enabled")]
    [JsonPropertyOrder(8)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? PkceEnabled { get; }

    [JsonPropertyName("attribute_mapping")]
    [JsonPropertyOrder(9)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, object> AttributeMapping { get; }

    [JsonPropertyName("custom_claims_allowlist")]
    [JsonPropertyOrder(10)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyList<string> CustomClaimsAllowlist { get; }

    [JsonPropertyName("authorization_params")]
    [JsonPropertyOrder(11)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IReadOnlyDictionary<string, string> AuthorizationParameters { get; }

    [JsonPropertyName("enabled")]
    [JsonPropertyOrder(12)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? Enabled { get; }

    [JsonPropertyName("email_optional")]
    [JsonPropertyOrder(13)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? EmailOptional { get; }

    [JsonPropertyName("discovery_url")]
    [JsonPropertyOrder(15)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Uri DiscoveryUrl { get; }

    [JsonPropertyName("skip_nonce_check")]
    [JsonPropertyOrder(16)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? SkipNonceCheck { get; }

    [JsonPropertyName("jwks_uri")]
    [JsonPropertyOrder(20)]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public Uri JwksUri { get; }

    /// <summary>
    /// Because every property is getter-only, these assignments are the only place their values are
    /// set.
    /// </summary>
    protected CustomProviderOptionsBody(CustomProviderOptions options)
    {
        var o = options ?? NoOptions;

        AcceptableClientIds = o.AcceptableClientIds;
        Scopes = o.Scopes;
        PkceEnabled = o.PkceEnabled;
        AttributeMapping = o.AttributeMapping;
        CustomClaimsAllowlist = o.CustomClaimsAllowlist;
        AuthorizationParameters = o.AuthorizationParameters;
        Enabled = o.Enabled;
        EmailOptional = o.EmailOptional;
        DiscoveryUrl = o.DiscoveryUrl;
        SkipNonceCheck = o.SkipNonceCheck;
        JwksUri = o.JwksUri;
    }
}
