using System.Collections.Generic;
using Supabase.Obvanor.Common;

namespace Supabase.Obvanor.CreateSsoProvider;

/// <summary>
/// Optional settings for registering a SAML provider. Each null member is omitted from the request.
/// For ResourceId, null leaves the field out, while an empty string is sent and clears any stored
/// value.
/// </summary>
public sealed record SsoProviderOptions
{
    /// <summary>
    /// Email domains routed to this provider at sign-in.
    /// </summary>
    public IReadOnlyList<string>? Domains { get; init; }

    /// <summary>
    /// Maps the attributes in the provider's assertions onto user fields.
    /// </summary>
    public IReadOnlyDictionary<string, SamlAttribute>? AttributeMapping { get; init; }

    /// <summary>
    /// The format of the <c>NameID</c> the provider addresses users by.
    /// </summary>
    public SamlNameIdFormat? NameIdFormat { get; init; }

    /// <summary>
    /// An identifier your provider echoes back in its AuthnRequests, so a single SSO
    /// provider can serve several of your properties.
    ///
    /// The platform treats this as a literal URI the provider matches verbatim, with no
    /// normalization. Supplying an empty value clears any stored one.
    /// </summary>
    public string? ResourceId { get; init; }

    /// <summary>
    /// Whether the provider is enabled. Null defers to the platform's per-provider
    /// default.
    /// </summary>
    public bool? Enabled { get; init; }
}
