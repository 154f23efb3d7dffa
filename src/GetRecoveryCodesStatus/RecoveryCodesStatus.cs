namespace Supabase.Obvanor.GetRecoveryCodesStatus;

/// <summary>
/// How many of an MFA factor's recovery codes are left.
/// </summary>
public sealed record RecoveryCodesStatus
{
    /// <summary>
    /// The factor ID that owns the recovery codes.
    /// </summary>
    public string? FactorId { get; init; }

    /// <summary>
    /// How many codes were generated.
    /// </summary>
    public int Total { get; init; }

    /// <summary>
    /// How many codes are still unused.
    /// </summary>
    public int Remaining { get; init; }
}
