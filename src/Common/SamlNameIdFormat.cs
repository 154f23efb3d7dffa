using Supabase.Core.Attributes;

namespace Supabase.Obvanor.Common;

/// <summary>
/// A SAML NameID format: the URN a service provider names to have the NameID carried in a
/// given syntax.
/// </summary>
public enum SamlNameIdFormat
{
    /// <summary>
    /// An opaque identifier the identity provider issues per service provider.
    /// </summary>
    /// <remarks>
    /// <c>urn:oasis:names:tc:SAML:2.0:nameid-format:transient</c>
    /// </remarks>
    [MapTo("urn:oasis:names:tc:SAML:2.0:nameid-format:transient")]
    Transient,

    /// <summary>
    /// A stable identifier, the same for a given user of a given service provider on each
    /// sign-in.
    /// </summary>
    /// <remarks><c>urn:oasis:names:tc:SAML:2.0:nameid-format:persistent</c></remarks>
    [MapTo("urn:oasis:names:tc:SAML:2.0:nameid-format:persistent")]
    Persistent,

    /// <summary>
    /// An email address.
    /// </summary>
    /// <remarks>
    /// <c>urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress</c>
    /// </remarks>
    [MapTo("urn:oasis:names:tc:SAML:1.1:nameid-format:emailAddress")]
    EmailAddress
}
