// Plain stand-in for the auth server, which is not rebuilt here: an in-memory ASP.NET Core minimal API
// serving the routes of the wire contract under /auth/v1, bound to 127.0.0.1 at the port its command
// line gives. Its service key is the ServiceKey setting (appsettings.json, the environment, or
// --ServiceKey=... on the command line). Each reply is computed from what it was sent and what it
// stored; Web3 signatures, captcha tokens and passkey attestations are taken as they come, unchecked.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml;
using System.Xml.Linq;

namespace AuthServer;

public static class Program
{
    /// <summary>
    /// <c>dotnet run --project stubs/AuthServer -- &lt;port&gt;</c>
    /// </summary>
    public static void Main(string[] args) => Build(args, int.Parse(args[0])).Run();

    /// <summary>
    /// The server on 127.0.0.1:port; port 0 takes a free one, which app.Urls names once started.
    /// </summary>
    public static WebApplication Build(string[] args, int port)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args, ContentRootPath = AppContext.BaseDirectory
        });
        builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
        builder.Services.AddSingleton<Store>();
        var app = builder.Build();
        var serviceKey = app.Configuration["ServiceKey"]
                         ?? throw new InvalidOperationException("The ServiceKey setting is missing.");
        new Routes(app.Services.GetRequiredService<Store>(), serviceKey).Map(app.MapGroup("/auth/v1"));
        return app;
    }
}

internal sealed class Routes(Store store, string serviceKey)
{
    private const string CustomPrefix = "custom:";
    private const string ResourcePrefix = "resource_";

    /// <summary>
    /// The settings a custom provider takes on creation and an update merges.
    /// </summary>
    private static readonly string[] ProviderSettings =
    [
        "name", "client_id", "acceptable_client_ids", "scopes", "pkce_enabled", "attribute_mapping",
        "custom_claims_allowlist", "authorization_params", "enabled", "email_optional", "issuer", "discovery_url",
        "skip_nonce_check", "authorization_url", "token_url", "userinfo_url", "jwks_uri"
    ];

    public void Map(RouteGroupBuilder auth)
    {
        auth.MapPost("/signup", (Delegate)SignUp);
        auth.MapPost("/resend", (Delegate)Resend);
        // This stub answers only the web3 grant; the real auth server's /token also serves grants
        // such as password and refresh_token, which get 400 here.
        auth.MapPost("/token", (Delegate)SignInWithWeb3);
        auth.MapPost("/passkeys/authentication/options", (Delegate)StartPasskeySignIn);
        auth.MapPost("/passkeys/authentication/verify", (Delegate)SignInWithPasskey);
        auth.MapPost("/passkeys/registration/options", (Delegate)StartPasskeyRegistration);
        auth.MapPost("/passkeys/registration/verify", (Delegate)RegisterPasskey);
        auth.MapGet("/passkeys", ListPasskeys);
        auth.MapPost("/factors/recovery-codes", (Delegate)GenerateRecoveryCodes);
        auth.MapGet("/factors/recovery-codes", GetRecoveryCodesStatus);
        auth.MapPost("/admin/custom-providers", (Delegate)CreateCustomProvider);
        auth.MapPut("/admin/custom-providers/{id}", UpdateCustomProvider);
        auth.MapPost("/admin/sso/providers", (Delegate)CreateSsoProvider);
        auth.MapGet("/admin/sso/providers/{reference}", GetSsoProvider);
        auth.MapPost("/admin/generate_link", (Delegate)GenerateLink);
    }

    private async Task<IResult> SignUp(HttpContext context)
    {
        var body = await Receive(context);
        // The password in the body is never read or stored here, whereas the real server stores it
        // so the user can later sign in with it.
        var (email, phone) = ((string?)body["email"], (string?)body["phone"]);
        if (email is null && phone is null)
            return Error(400, "validation_failed", "An email or a phone is needed.");
        lock (store)
        {
            if (store.Users.Exists(user => (email is not null && user.Email == email) || (phone is not null && user.Phone == phone)))
                return Error(422, "user_already_exists", "User already registered");
            var user = new StoredUser { Email = email, Phone = phone, Metadata = body["data"]?.DeepClone() as JsonObject ?? [] };
            store.Users.Add(user);
            // A code challenge means the user confirms by email first, so no session yet.
            return Results.Json(body["code_challenge"] is null ? store.SessionFor(user) : user.ToJson());
        }
    }

    private async Task<IResult> Resend(HttpContext context)
    {
        var email = (string?)(await Receive(context))["email"];
        lock (store)
            return email is not null && store.Users.Exists(user => user.Email == email)
                ? Results.Json(new JsonObject())
                : Error(404, "user_not_found", "User not found");
    }

    /// <summary>
    /// The user is the chain plus the account line, the message's second line.
    /// </summary>
    private async Task<IResult> SignInWithWeb3(HttpContext context)
    {
        var body = await Receive(context);
        var chain = (string?)body["chain"];
        if (context.Request.Query["grant_type"] != "web3" || chain is null
            || ((string?)body["message"])?.Split('\n') is not [_, var line, ..])
            return Error(400, "validation_failed", "A web3 grant needs a chain and a message naming the account.");
        var address = line.Trim();
        lock (store)
        {
            var user = store.Users.Find(user => user.Web3Account == $"{chain}:{address}");
            if (user is null)
            {
                user = new StoredUser { Web3Account = $"{chain}:{address}", Metadata = new() { ["chain"] = chain, ["address"] = address } };
                store.Users.Add(user);
            }
            return Results.Json(store.SessionFor(user));
        }
    }

    private async Task<IResult> StartPasskeySignIn(HttpContext context)
    {
        await Receive(context);
        lock (store)
            return Results.Json(NewChallenge(store.SignInChallenges, null));
    }

    private async Task<IResult> SignInWithPasskey(HttpContext context)
    {
        var body = await Receive(context);
        lock (store)
        {
            if (!TakeLiveChallenge(store.SignInChallenges, body, null))
                return Error(400, "validation_failed", "The challenge is unknown or has expired.");
            var credentialId = (string?)body["credential"]?["id"];
            var passkey = store.Passkeys.Find(passkey => passkey.CredentialId == credentialId);
            if (passkey is null)
                return Error(400, "validation_failed", "The credential is not registered.");
            passkey.LastUsedAt = DateTimeOffset.UtcNow;
            return Results.Json(store.SessionFor(store.Users.Find(user => user.Id == passkey.UserId)!));
        }
    }

    private async Task<IResult> StartPasskeyRegistration(HttpContext context)
    {
        await Receive(context);
        lock (store)
            return Caller(context) is { } user
                ? Results.Json(NewChallenge(store.RegistrationChallenges, user))
                : NoSession();
    }

    private async Task<IResult> RegisterPasskey(HttpContext context)
    {
        var body = await Receive(context);
        lock (store)
        {
            // A token counts here only if this stub's store holds it. The real server instead
            // accepts any access token whose JWT signature and expiry check out.
            if (Caller(context) is not { } user)
                return NoSession();
            if (!TakeLiveChallenge(store.RegistrationChallenges, body, user))
                return Error(400, "validation_failed", "The challenge is unknown or has expired.");
            if ((string?)body["credential"]?["id"] is not { } credentialId)
                return Error(400, "validation_failed", "The credential has no id.");
            var passkey = new StoredPasskey
            {
                UserId = user.Id, CredentialId = credentialId,
                FriendlyName = $"Passkey {store.Passkeys.Count(passkey => passkey.UserId == user.Id) + 1}"
            };
            store.Passkeys.Add(passkey);
            return Results.Json(passkey.ToJson());
        }
    }

    private IResult ListPasskeys(HttpContext context)
    {
        lock (store)
            return Caller(context) is { } user
                ? Results.Json(new JsonArray([.. store.Passkeys.Where(passkey => passkey.UserId == user.Id).Select(passkey => passkey.ToJson())]))
                : NoSession();
    }

    private async Task<IResult> GenerateRecoveryCodes(HttpContext context)
    {
        var body = await Receive(context);
        lock (store)
        {
            if (Caller(context) is not { } user)
                return NoSession();
            var codes = Enumerable.Range(0, 10).Select(_ => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(5))).ToList();
            var factor = new RecoveryFactor(Guid.NewGuid(), (string?)body["friendly_name"], codes);
            store.RecoveryFactors[user.Id] = factor;
            return Results.Json(new JsonObject
            {
                ["id"] = factor.Id, ["friendly_name"] = factor.FriendlyName,
                ["codes"] = new JsonArray([.. codes.Select(code => JsonValue.Create(code))])
            });
        }
    }

    /// <summary>
    /// No route spends a code, so every stored code remains.
    /// </summary>
    private IResult GetRecoveryCodesStatus(HttpContext context)
    {
        lock (store)
        {
            if (Caller(context) is not { } user)
                return NoSession();
            return store.RecoveryFactors.TryGetValue(user.Id, out var factor)
                ? Results.Json(new JsonObject { ["id"] = factor.Id, ["total"] = factor.Codes.Count, ["remaining"] = factor.Codes.Count })
                : Error(404, "mfa_factor_not_found", "The user has no recovery codes.");
        }
    }

    private async Task<IResult> CreateCustomProvider(HttpContext context)
    {
        var body = await Receive(context);
        if (!IsAdmin(context))
            return NotAdmin();
        var (type, identifier) = ((string?)body["provider_type"], (string?)body["identifier"]);
        if (identifier is null || !identifier.StartsWith(CustomPrefix, StringComparison.Ordinal) || identifier.Length == CustomPrefix.Length)
            return Error(400, "validation_failed", "The identifier must be custom: followed by a name.");
        if (type is not ("oauth2" or "oidc") || (type == "oidc" && body["issuer"] is null))
            return Error(400, "validation_failed", "The provider type must be oauth2, or oidc with an issuer.");

        var now = DateTimeOffset.UtcNow;
        var provider = new JsonObject
        {
            ["id"] = Guid.NewGuid(), ["provider_type"] = type, ["identifier"] = identifier, ["created_at"] = now
        };
        foreach (var setting in ProviderSettings)
            provider[setting] = body[setting]?.DeepClone();
        provider["pkce_enabled"] ??= false;
        provider["enabled"] ??= true;
        provider["email_optional"] ??= false;
        provider["skip_nonce_check"] ??= false;
        Describe(provider, now);
        lock (store)
            store.CustomProviders[(Guid)provider["id"]!] = provider;
        return Results.Json(provider.DeepClone());
    }

    private async Task<IResult> UpdateCustomProvider(HttpContext context, string id)
    {
        var body = await Receive(context);
        if (!IsAdmin(context))
            return NotAdmin();
        lock (store)
        {
            if (!Guid.TryParse(id, out var key) || !store.CustomProviders.TryGetValue(key, out var provider))
                return Error(404, "custom_provider_not_found", "No custom provider has this id.");
            foreach (var setting in ProviderSettings)
                if (body[setting] is { } value)
                    provider[setting] = value.DeepClone();
            Describe(provider, DateTimeOffset.UtcNow);
            return Results.Json(provider.DeepClone());
        }
    }

    private async Task<IResult> CreateSsoProvider(HttpContext context)
    {
        var body = await Receive(context);
        if (!IsAdmin(context))
            return NotAdmin();
        // The body's type field is never read, and a metadata_url is stored without being fetched,
        // which leaves entity_id null. The real server rejects any type but saml and downloads the
        // URL's metadata to take the entity id from it.
        var xml = (string?)body["metadata_xml"];
        string? entityId = null;
        if (xml is not null)
        {
            try
            {
                entityId = XDocument.Parse(xml).Root?.Attribute("entityID")?.Value;
            }
            catch (XmlException)
            {
            }
            if (entityId is null)
                return Error(400, "validation_failed", "The metadata XML names no entityID.");
        }
        else if (body["metadata_url"] is null)
            return Error(400, "validation_failed", "Metadata XML or a metadata URL is needed.");

        var now = DateTimeOffset.UtcNow;
        var provider = new JsonObject
        {
            ["id"] = Guid.NewGuid().ToString(), ["resource_id"] = body["resource_id"]?.DeepClone(),
            ["disabled"] = (bool?)body["disabled"] ?? false,
            ["saml"] = new JsonObject
            {
                ["entity_id"] = entityId, ["metadata_xml"] = xml, ["metadata_url"] = body["metadata_url"]?.DeepClone(),
                ["attribute_mapping"] = body["attribute_mapping"]?.DeepClone(), ["name_id_format"] = body["name_id_format"]?.DeepClone()
            },
            ["domains"] = new JsonArray([.. (body["domains"] as JsonArray ?? []).Select(domain => new JsonObject { ["domain"] = domain?.DeepClone() })]),
            ["created_at"] = now, ["updated_at"] = now
        };
        lock (store)
            store.SsoProviders.Add(provider);
        return Results.Json(provider.DeepClone());
    }

    /// <summary>
    /// The reference is a provider's id, or <c>resource_</c> and its resource id.
    /// </summary>
    private IResult GetSsoProvider(HttpContext context, string reference)
    {
        if (!IsAdmin(context))
            return NotAdmin();
        lock (store)
        {
            var provider = reference.StartsWith(ResourcePrefix, StringComparison.Ordinal)
                ? store.SsoProviders.Find(provider => (string?)provider["resource_id"] == reference[ResourcePrefix.Length..])
                : store.SsoProviders.Find(provider => Guid.TryParse(reference, out var id) && (string?)provider["id"] == id.ToString());
            return provider is null
                ? Error(404, "sso_provider_not_found", "No SSO provider matches the reference.")
                : Results.Json(provider.DeepClone());
        }
    }

    private async Task<IResult> GenerateLink(HttpContext context)
    {
        var body = await Receive(context);
        if (!IsAdmin(context))
            return NotAdmin();
        var (type, email) = ((string?)body["type"], (string?)body["email"]);
        if (type is null)
            return Error(400, "validation_failed", "A link type is needed.");
        lock (store)
        {
            var user = store.Users.Find(user => email is not null && user.Email == email);
            if (user is null)
                return Error(404, "user_not_found", "User not found");
            var otp = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6");
            var hashedToken = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(email + otp)));
            var site = $"{context.Request.Scheme}://{context.Request.Host}";
            var reply = user.ToJson();
            reply["action_link"] = $"{site}/auth/v1/verify?token={hashedToken}&type={type}&redirect_to={Uri.EscapeDataString(site)}";
            reply["email_otp"] = otp;
            reply["hashed_token"] = hashedToken;
            reply["redirect_to"] = site;
            reply["verification_type"] = type;
            return Results.Json(reply);
        }
    }

    /// <summary>
    /// Reads the JSON body, an empty one as an empty object, and logs it with its route.
    /// </summary>
    private async Task<JsonObject> Receive(HttpContext context)
    {
        var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
        store.Received.Enqueue((context.Request.Path + context.Request.QueryString, text));
        return text.Length == 0 ? [] : JsonNode.Parse(text) as JsonObject ?? [];
    }

    /// <summary>
    /// The signed-in user whose access token this server issued, or null.
    /// </summary>
    private StoredUser? Caller(HttpContext context) =>
        context.Request.Headers.Authorization.ToString() is var header && header.StartsWith("Bearer ", StringComparison.Ordinal)
        && store.AccessTokens.TryGetValue(header["Bearer ".Length..], out var id)
            ? store.Users.Find(user => user.Id == id)
            : null;

    /// <summary>
    /// Admin rights here need the bearer to equal the configured service key exactly. The real
    /// server decodes the bearer as a JWT and admits any validly signed token whose role claim is
    /// an admin role.
    /// </summary>
    private bool IsAdmin(HttpContext context) => context.Request.Headers.Authorization.ToString() == "Bearer " + serviceKey;

    private static JsonObject NewChallenge(Dictionary<Guid, Challenge> challenges, StoredUser? user)
    {
        var challenge = new Challenge(Guid.NewGuid(), user?.Id, DateTimeOffset.UtcNow.AddMinutes(5));
        challenges[challenge.Id] = challenge;
        var options = new JsonObject { ["challenge"] = Store.RandomText(32) };
        if (user is not null)
            options["user"] = new JsonObject { ["id"] = user.Id.ToString(), ["name"] = user.Email ?? user.Phone ?? user.Web3Account };
        return new JsonObject
        {
            ["challenge_id"] = challenge.Id, ["options"] = options, ["expires_at"] = challenge.ExpiresAt.ToUnixTimeSeconds()
        };
    }

    /// <summary>
    /// Spends the body's challenge: true when this server issued it to this user and it is still live.
    /// </summary>
    private static bool TakeLiveChallenge(Dictionary<Guid, Challenge> challenges, JsonObject body, StoredUser? user) =>
        Guid.TryParse((string?)body["challenge_id"], out var id) && challenges.Remove(id, out var challenge)
        && challenge.ExpiresAt > DateTimeOffset.UtcNow && challenge.UserId == user?.Id;

    /// <summary>
    /// Stamps the change; an oidc provider's discovery document is built from its issuer.
    /// </summary>
    private static void Describe(JsonObject provider, DateTimeOffset now)
    {
        provider["updated_at"] = now;
        provider["discovery_document"] = null;
        if ((string?)provider["provider_type"] != "oidc")
            return;
        var issuer = ((string)provider["issuer"]!).TrimEnd('/');
        var document = new JsonObject
        {
            ["issuer"] = issuer, ["authorization_endpoint"] = issuer + "/authorize", ["token_endpoint"] = issuer + "/token",
            ["userinfo_endpoint"] = issuer + "/userinfo", ["jwks_uri"] = issuer + "/.well-known/jwks.json"
        };
        provider["discovery_document"] = document;
        provider["discovery_url"] ??= issuer + "/.well-known/openid-configuration";
        provider["authorization_url"] ??= document["authorization_endpoint"]!.DeepClone();
        provider["token_url"] ??= document["token_endpoint"]!.DeepClone();
        provider["userinfo_url"] ??= document["userinfo_endpoint"]!.DeepClone();
        provider["jwks_uri"] ??= document["jwks_uri"]!.DeepClone();
    }

    private static IResult NoSession() => Error(401, "no_authorization", "This endpoint requires a signed-in user.");

    private static IResult NotAdmin() => Error(403, "not_admin", "This endpoint requires the service key.");

    private static IResult Error(int status, string errorCode, string message) =>
        Results.Json(new JsonObject { ["code"] = status, ["error_code"] = errorCode, ["msg"] = message }, statusCode: status);
}
