/*
 * Builds the optional request body for generating recovery codes, carrying only a friendly name.
 */
using System.Text.Json.Serialization;
using Supabase.Obvanor.GetRecoveryCodesStatus;

namespace Supabase.Obvanor.GenerateRecoveryCodes;

internal sealed record GenerateRecoveryCodesBody
{
    private GenerateRecoveryCodesBody(string friendlyName)
    {
        FriendlyName = friendlyName;
    }

    [JsonPropertyName("friendly_name")]
    public string FriendlyName { get; }

    /// <summary>
    /// Returns no body at all when the options or their FriendlyName are null; an empty name still
    /// gives one.
    /// </summary>
    internal static GenerateRecoveryCodesBody? For(GenerateRecoveryCodesOptions? options) =>
        options?.FriendlyName is { } friendlyName
            ? new GenerateRecoveryCodesBody(friendlyName)
            : null;
}
