using System;

namespace Supabase.Obvanor.CustomProviders;

/// <summary>
/// Builds the public key of a tenant's custom provider for a route segment.
///
/// Applies to the <c>{provider}</c> segment of the tenant's provider routes — the
/// <c>/auth/v1/{provider}/admin/*</c> management routes and the
/// <c>/auth/v1/authorize|callback?provider=…</c> routes. Other routes that take a
/// <c>{provider_id}</c> — <c>/auth/v1/oauth/*</c>, the admin CRUD routes,
/// <c>/auth/v1/sso/*</c>, and SAML SSO — use bare provider IDs.
/// </summary>
internal static class CustomProviderIdentifier
{
    private const string Prefix = "custom:";

    /// <summary>
    /// Characters that would change the route if placed in a path segment: path separators, query
    /// and fragment markers, and percent escapes.
    /// </summary>
    private static readonly char[] RouteChangingCharacters =
        ['/', '\\', '?', '#', '%'];

    /// <summary>
    /// The provider's public key: the identifier with the <c>custom:</c> prefix, which an identifier
    /// already carrying it keeps as it is.
    /// </summary>
    internal static string EnsureRoutable(string? identifier)
    {
        if (identifier is null)
            throw new ArgumentNullException(nameof(identifier));
        if (identifier.Length == 0)
            throw new ArgumentException("A custom provider identifier cannot be empty.", nameof(identifier));
        if (identifier.IndexOfAny(RouteChangingCharacters) >= 0)
            throw new ArgumentException(
                "A custom provider identifier cannot hold '/', '\\', '?', '#' or '%'.", nameof(identifier));

        return identifier.StartsWith(Prefix, StringComparison.Ordinal) ? identifier : Prefix + identifier;
    }
}
