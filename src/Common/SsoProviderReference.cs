using System;
using System.Linq;

namespace Supabase.Obvanor.Common;

/// <summary>
/// A reference to an SSO provider, by its primary key or by its resource ID.
/// </summary>
/// <remarks><para>
/// The reference is written into a URL route segment, where a <c>/</c> would truncate the
/// path, so <see cref="ByResourceId"/> rejects a resource ID containing one; a resource ID is
/// sent prefixed with <c>resource_</c>.
/// </para></remarks>
public sealed record SsoProviderReference
{
    /// <summary>
    /// The prefix that marks a route segment as a resource ID rather than a primary key.
    /// </summary>
    private const string ResourceIdPrefix = "resource_";

    /// <summary>
    /// Characters left unescaped in a resource ID's route segment.
    /// </summary>
    private static readonly string[] CharactersTheServerReadsOnlyUnescaped =
        ["+", "$", "&", ",", ":", ";", "=", "@"];

    /// <summary>
    /// What the reference says, as its string form shows it.
    /// </summary>
    private readonly string? addressee;

    /// <summary>
    /// A provider's primary key, written the way the URL route segment takes it, or a
    /// `resource_` prefixed resource ID already escaped for one.
    /// </summary>
    internal string RouteSegment { get; }

    /// <summary>
    /// The addressee is kept apart from the route segment so the string form shows the unescaped
    /// ID.
    /// </summary>
    private SsoProviderReference(string routeSegment, string? addressee)
    {
        RouteSegment = routeSegment;
        this.addressee = addressee;
    }

    /// <param name="id">The provider's primary key, as returned on creation.</param>
    public static SsoProviderReference ById(System.Guid id) =>
        new(id.ToString(), $"Id = {id}");

    /// <param name="resourceId">
    /// A provider's resource identifier, such as <c>urn:my_custom_scheme:12345</c>. Slashes
    /// are rejected.
    /// </param>
    public static SsoProviderReference ByResourceId(string resourceId) =>
        new(ResourceIdPrefix + EscapeForRoute(EnsureAddressable(resourceId)), "ResourceId = " + resourceId);

    /// <summary>
    /// Writes what the reference says rather than exposing the escaped route segment.
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        // Returning true tells the record's ToString that members were written, giving e.g.
        // "SsoProviderReference { ResourceId = x }".
        builder.Append(this.addressee);
        return true;
    }

    private static string EnsureAddressable(string? resourceId)
    {
        if (resourceId is null)
            throw new ArgumentNullException(nameof(resourceId));
        // An empty ID would leave the bare prefix "resource_" as the segment.
        if (resourceId.Length == 0)
            throw new ArgumentException("A resource ID cannot be empty.", nameof(resourceId));
        // Checked before escaping, so a slash is refused outright instead of being sent as %2F.
        if (resourceId.Contains('/'))
            throw new ArgumentException(
                "The auth server cannot address a provider by a resource ID containing '/': address it by id instead.",
                nameof(resourceId));

        return resourceId;
    }

    private static string EscapeForRoute(string resourceId)
    {
        // EscapeDataString escapes everything outside the unreserved set; the listed characters
        // are then put back raw. For example "a:b c" becomes "a%3Ab%20c", then "a:b%20c".
        return CharactersTheServerReadsOnlyUnescaped.Aggregate(
            Uri.EscapeDataString(resourceId),
            (escaped, character) => escaped.Replace(Uri.EscapeDataString(character), character));
    }

}
