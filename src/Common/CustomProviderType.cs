using Supabase.Core.Attributes;

namespace Supabase.Obvanor.Common;

/// <summary>
/// The protocol a custom provider speaks, written on the wire as its mapped name.
/// </summary>
public enum CustomProviderType
{
    [MapTo("oauth2")]
    OAuth2,

    [MapTo("oidc")]
    Oidc
}
