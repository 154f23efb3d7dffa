/*
 * Reads the auth server's recovery codes status reply and turns it into a RecoveryCodesStatus. A
 * shared NotEnrolled instance marks a missing factor. Read throws on a null reply, returns null
 * for that instance, and otherwise copies id, total and remaining. MeansNotEnrolled spots the
 * rejection whose error code signals no enrolled factor.
 */
using System.Text.Json.Serialization;
using Supabase.Obvanor.Exceptions;

namespace Supabase.Obvanor.GetRecoveryCodesStatus;

internal sealed record RecoveryCodesStatusResponse
{
    private const string NotEnrolledErrorCode = "mfa_factor_not_found";

    [JsonPropertyName("id")]
    public string Id { get; init; }

    [JsonPropertyName("total")]
    public int Total { get; init; }

    [JsonPropertyName("remaining")]
    public int Remaining { get; init; }

    /// <summary>
    /// Defaults to true, so every deserialized reply counts as enrolled; only NotEnrolled sets it
    /// false.
    /// </summary>
    [JsonIgnore]
    public bool IsEnrolled { get; private init; } = true;

    internal static RecoveryCodesStatusResponse NotEnrolled { get; } =
        new() { IsEnrolled = false };

    internal static RecoveryCodesStatus Read(RecoveryCodesStatusResponse response) =>
        response switch
        {
            null => throw new ObvanorException(
                "The auth server returned no recovery codes status."
            ),
            { IsEnrolled: false } => null,
            _ => response.ToRecoveryCodesStatus(),
        };

    /// <summary>
    /// True only when the platform rejection means there is no enrolled factor —
    /// matched by its internal error code, not by message text.
    /// </summary>
    internal static bool MeansNotEnrolled(ObvanorException rejection) =>
        rejection.ErrorCode == NotEnrolledErrorCode;

    private RecoveryCodesStatus ToRecoveryCodesStatus() =>
        new() { FactorId = Id, Total = Total, Remaining = Remaining };
}
