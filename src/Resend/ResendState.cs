#nullable enable
namespace Supabase.Obvanor.Resend;

/// <summary>
/// Holds one settable verifier, which stays null until it is assigned.
/// </summary>
public class ResendState
{
    /// <summary>
    /// The original PKCE verifier (used in case of a resend is called)
    /// </summary>
    public string? PKCEVerifier { get; set; }
}
