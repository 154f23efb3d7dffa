using System;
using System.Collections.Generic;

namespace Supabase.Obvanor.Common;

/// <summary>
/// Recovery codes for an MFA factor.
/// </summary>
public sealed record RecoveryCodes {
    /// <summary>
    /// The factor ID that owns these recovery codes.
    /// </summary>
    public string? FactorId { get; init; }

    /// <summary>
    /// The factor's user-facing name.
    /// </summary>
    public string? FriendlyName { get; init; }

    /// <summary>
    /// One-time recovery codes.
    /// </summary>
    public IReadOnlyList<string> Codes { get; init; } = Array.Empty<string>();
}
