namespace Supabase.Obvanor.GenerateRecoveryCodes;

/// <summary>
/// Options for generating recovery codes. Leaving FriendlyName null yields no body.
/// </summary>
public sealed record GenerateRecoveryCodesOptions
{
    /// <summary>
    /// An optional name for the recovery codes.
    /// </summary>
    public string? FriendlyName { get; init; }
}
