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
}
