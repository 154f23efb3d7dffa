using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Supabase.Obvanor.Exceptions;

namespace Supabase.Obvanor.Common;

/// <summary>
/// A passkey recorded for the current user.
/// </summary>
public sealed record Passkey {
    /// <summary>
    /// The passkey ID.
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>
    /// The user-facing passkey name.
    /// </summary>
    public string? FriendlyName { get; init; }

    /// <summary>
    /// The creation timestamp.
    /// </summary>
    public required DateTimeOffset CreatedAt { get; init; }

    /// <summary>
    /// The last successful use timestamp.
    /// </summary>
    public DateTimeOffset? LastUsedAt { get; init; }
}

/// <summary>
/// WebAuthn options and challenge ID returned before client-side passkey ceremonies.
/// </summary>
public sealed record PasskeyChallenge {
    /// <summary>
    /// The challenge ID.
    /// </summary>
    public required Guid Id { get; init; }

    /// <summary>
    /// The registration or authentication options for the browser API.
    /// </summary>
    public required JsonElement Options { get; init; }

    /// <summary>
    /// The challenge expiration timestamp.
    /// </summary>
    public required DateTimeOffset ExpiresAt { get; init; }
}

/// <summary>
/// Server reply for a single passkey, with snake_case JSON names, mapped to the public Passkey
/// record.
/// </summary>
internal sealed record PasskeyResponse {
    /// <summary>
    /// The passkey ID.
    /// </summary>
    [JsonPropertyName("id")]
    public required Guid Id { get; init; }

    /// <summary>
    /// The user-facing passkey name.
    /// </summary>
    [JsonPropertyName("friendly_name")]
    public string? FriendlyName { get; init; }

    /// <summary>
    /// The creation timestamp.
    /// </summary>
    [JsonPropertyName("created_at")]
    public required DateTimeOffset CreatedAt { get; init; }

    /// <summary>
    /// The last successful use timestamp.
    /// </summary>
    [JsonPropertyName("last_used_at")]
    public DateTimeOffset? LastUsedAt { get; init; }

    /// <summary>
    /// A missing list is read as no passkeys and gives an empty list, never null; order follows the
    /// server's reply.
    /// </summary>
    internal static IReadOnlyList<Passkey> Read(
        IReadOnlyList<PasskeyResponse>? response) =>
        (response ?? Array.Empty<PasskeyResponse>())
        .Select(passkey => passkey.ToPasskey())
        .ToList();

    /// <summary>
    /// A null reply throws ObvanorException rather than producing an empty passkey.
    /// </summary>
    internal static Passkey Read(PasskeyResponse response) =>
        response?.ToPasskey() ??
        throw new ObvanorException("The auth server returned no passkey.");

    /// <summary>
    /// Copies every field unchanged; a null FriendlyName or LastUsedAt stays null.
    /// </summary>
    private Passkey ToPasskey() => new() {
        Id = this.Id,
        FriendlyName = this.FriendlyName,
        CreatedAt = this.CreatedAt,
        LastUsedAt = this.LastUsedAt,
    };
}

/// <summary>
/// Server reply for a passkey challenge; the challenge_id field becomes PasskeyChallenge.Id and
/// expires_at is read as Unix seconds.
/// </summary>
internal sealed record PasskeyChallengeResponse {
    /// <summary>
    /// The challenge ID.
    /// </summary>
    [JsonPropertyName("challenge_id")]
    public required Guid ChallengeId { get; init; }

    /// <summary>
    /// The registration or authentication options for the browser API.
    /// </summary>
    [JsonPropertyName("options")]
    public required JsonElement Options { get; init; }

    /// <summary>
    /// The challenge expiration Unix timestamp in seconds.
    /// </summary>
    [JsonPropertyName("expires_at")]
    public required long ExpiresAt { get; init; }

    /// <summary>
    /// A null reply throws ObvanorException instead of returning null, so callers always get a
    /// challenge or an error.
    /// </summary>
    internal static PasskeyChallenge Read(
        PasskeyChallengeResponse response) =>
        response?.ToChallenge() ??
        throw new ObvanorException("The auth server returned no passkey challenge.");

    /// <summary>
    /// Converts the Unix-seconds expiry to a UTC offset, so 1700000000 becomes
    /// 2023-11-14T22:13:20+00:00; Options is kept as the raw JSON element for the browser API.
    /// </summary>
    private PasskeyChallenge ToChallenge() => new() {
        Id = this.ChallengeId,
        Options = this.Options,
        ExpiresAt = DateTimeOffset.FromUnixTimeSeconds(this.ExpiresAt),
    };
}
