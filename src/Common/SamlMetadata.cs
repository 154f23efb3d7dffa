using System;

namespace Supabase.Obvanor.Common;

/// <summary>
/// Where a SAML provider's metadata is delivered from: a URL or the XML itself.
/// </summary>
public sealed record SamlMetadata
{
    /// <summary>
    /// Private so only FromUrl and FromXml can build one, which leaves exactly one of Url and Xml
    /// set.
    /// </summary>
    private SamlMetadata(System.Uri? url, string? xml)
    {
        Url = url;
        Xml = xml;
    }

    /// <summary>The URL the auth server fetches the metadata from, if given as one.</summary>
    internal System.Uri? Url { get; }

    /// <summary>The metadata document itself, if given inline.</summary>
    internal string? Xml { get; }

    /// <param name="url">
    /// An absolute URL the auth server fetches the descriptor from.
    /// </param>
    public static SamlMetadata FromUrl(System.Uri url) => new(EnsureAbsolute(url), null);

    /// <param name="xml">The descriptor itself.</param>
    public static SamlMetadata FromXml(string xml) => new(null, EnsureNotBlank(xml));

    private static System.Uri EnsureAbsolute(System.Uri url)
    {
        if (url is null)
            throw new ArgumentNullException(nameof(url));
        // A relative URL has no host for the auth server to fetch from, so it is refused here
        // rather than on the server.
        if (!url.IsAbsoluteUri)
            throw new ArgumentException("The metadata URL must be absolute.", nameof(url));

        return url;
    }

    private static string EnsureNotBlank(string xml)
    {
        if (xml is null)
            throw new ArgumentNullException(nameof(xml));
        // Whitespace-only XML is rejected as well as empty, since it can hold no descriptor.
        if (string.IsNullOrWhiteSpace(xml))
            throw new ArgumentException("The metadata XML cannot be empty.", nameof(xml));

        return xml;
    }
}
