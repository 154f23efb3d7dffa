// Plain stand-in for the auth server, which is not rebuilt: what it keeps in memory.
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace AuthServer;

public sealed class StoredUser
{
    public Guid Id { get; } = Guid.NewGuid();
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public string? Web3Account { get; init; }
    public JsonObject Metadata { get; init; } = new();

    public JsonObject ToJson() => new()
    {
        ["id"] = Id.ToString(), ["email"] = Email, ["phone"] = Phone, ["user_metadata"] = Metadata.DeepClone()
    };
}

public sealed record Challenge(Guid Id, Guid? UserId, DateTimeOffset ExpiresAt);

public sealed class StoredPasskey
{
    public Guid Id { get; } = Guid.NewGuid();
    public required Guid UserId { get; init; }
    public required string CredentialId { get; init; }
    public required string FriendlyName { get; init; }
    public DateTimeOffset CreatedAt { get; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? LastUsedAt { get; set; }

    public JsonObject ToJson() => new()
    {
        ["id"] = Id, ["friendly_name"] = FriendlyName, ["created_at"] = CreatedAt, ["last_used_at"] = LastUsedAt
    };
}

public sealed record RecoveryFactor(Guid Id, string? FriendlyName, IReadOnlyList<string> Codes);

/// <summary>
/// The server's state. Handlers lock the store while they read or change it.
/// </summary>
public sealed class Store
{
    /// <summary>
    /// Each request body the server was sent, with its route and query, in arrival order.
    /// </summary>
    public ConcurrentQueue<(string Route, string Body)> Received { get; } = new();

    public List<StoredUser> Users { get; } = [];
    public Dictionary<string, Guid> AccessTokens { get; } = [];
    public Dictionary<Guid, Challenge> SignInChallenges { get; } = [];
    public Dictionary<Guid, Challenge> RegistrationChallenges { get; } = [];
    public List<StoredPasskey> Passkeys { get; } = [];
    public Dictionary<Guid, RecoveryFactor> RecoveryFactors { get; } = [];
    public Dictionary<Guid, JsonObject> CustomProviders { get; } = [];
    public List<JsonObject> SsoProviders { get; } = [];

    public static string RandomText(int bytes) => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(bytes));

    /// <summary>
    /// A session for the user, whose access token is an unsigned JWT this store will accept.
    /// </summary>
    public JsonObject SessionFor(StoredUser user)
    {
        const int lifetime = 3600;
        var header = new JsonObject { ["alg"] = "none", ["typ"] = "JWT" };
        var payload = new JsonObject
        {
            ["sub"] = user.Id.ToString(), ["aud"] = "authenticated", ["role"] = "authenticated",
            ["exp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + lifetime
        };
        var token = $"{Encode(header)}.{Encode(payload)}.";
        AccessTokens[token] = user.Id;
        return new JsonObject
        {
            ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = lifetime,
            ["refresh_token"] = RandomText(16), ["user"] = user.ToJson()
        };
    }

    private static string Encode(JsonObject part) => Base64Url.EncodeToString(System.Text.Encoding.UTF8.GetBytes(part.ToJsonString()));
}
