using System.Collections.Generic;

namespace Supabase.Obvanor.Common;

/// <summary>
/// A configured external identity provider, as ObvaNor serialises it.
/// </summary>
public sealed record SsoProvider
{
    /// <summary>
    /// The ObvaNor-assigned identifier.
    /// </summary>
    public System.Guid Id { get; init; }

    /// <summary>
    /// An identifier the auth server can also address the provider by.
    /// </summary>
    public string? ResourceId { get; init; }

    /// <summary>
    /// Whether the auth server routes sign-ins through this provider.
    /// </summary>
    public bool Enabled { get; init; }

    /// <summary>
    /// The SAML 2.0 configuration the provider speaks.
    /// </summary>
    public SamlConfiguration Saml { get; init; }

    /// <summary>
    /// The email domains whose users the auth server routes to this provider.
    /// </summary>
    public IReadOnlyList<string> Domains { get; init; } = System.Array.Empty<string>();

    /// <summary>
    /// When the provider was created.
    /// </summary>
    public System.DateTimeOffset CreatedAt { get; init; }

    /// <summary>
    /// When the provider was last mutated.
    /// </summary>
    public System.DateTimeOffset UpdatedAt { get; init; }
}
