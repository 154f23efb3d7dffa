/*
 * Runs the client's passkey and recovery-code calls against the shared StandIn fixture. Each test
 * builds its own clients, so sessions never carry over between tests. A passkey is registered by a
 * signed-in owner through StartPasskeyRegistration and then RegisterPasskey, and the same
 * credential element is then replayed through StartPasskeySignIn and SignInWithPasskey on a fresh
 * client. In both pairs, the Id returned by the start call must be handed to the finishing call.
 * Other tests cover the captcha body of a challenge request, local refusal of malformed
 * credentials, server refusal of unknown challenges and signed-out calls, and recovery-code
 * generation and status.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using Supabase.Obvanor.Exceptions;
using Supabase.Obvanor.GenerateRecoveryCodes;
using Supabase.Obvanor.SignInWithPasskey;
using Xunit;

namespace Supabase.Obvanor.Tests;

public class PasskeyAndRecoveryCodeTests(StandIn server) : IClassFixture<StandIn>
{
    /// <summary>
    /// Builds a minimal credential whose only varying part is its id, and the same element serves
    /// both registration and sign-in. With the $$ raw string, {{id}} is the interpolation hole
    /// while single braces stay literal JSON.
    /// </summary>
    private static JsonElement Credential(string id) =>
        JsonDocument.Parse($$"""{"response":{},"id":"{{id}}","type":"public-key"}""").RootElement;

    /// <summary>
    /// Signs up a fresh address so the returned client already holds a session, which the calls
    /// needing a signed-in user require.
    /// </summary>
    private async Task<Client> SignedInClient()
    {
        var client = server.NewClient();
        await client.SignUp(StandIn.NewEmail(), "password");
        return client;
    }

    [Fact]
    public async Task ARegisteredPasskeySignsInAndIsListedWithItsName()
    {
        var owner = await SignedInClient();
        // A GUID-based id keeps this credential apart from any other test's, so sign-in resolves
        // to this owner.
        var credential = Credential($"cred-{Guid.NewGuid():N}");
        var registration = await owner.StartPasskeyRegistration();
        var registered = await owner.RegisterPasskey(registration.Id, credential);

        // This second client has no session, so the owner's session it ends up with can only come
        // from the passkey.
        var client = server.NewClient();
        var challenge = await client.StartPasskeySignIn();
        var session = await client.SignInWithPasskey(challenge.Id, credential);
        var listed = Assert.Single(await client.ListPasskeys());

        // The registration options name the user by email. LastUsedAt stays null at registration
        // and is set in the listing after the first sign-in.
        Assert.Equal(owner.CurrentSession!.User!.Email, registration.Options.GetProperty("user").GetProperty("name").GetString());
        Assert.Null(registered.LastUsedAt);
        Assert.Same(session, client.CurrentSession);
        Assert.Equal(owner.CurrentSession.User.Id, session.User!.Id);
        Assert.Equal(registered.Id, listed.Id);
        // No name was given at registration, so the listing shows the default Passkey 1.
        Assert.Equal("Passkey 1", listed.FriendlyName);
        Assert.NotNull(listed.LastUsedAt);
    }

    [Fact]
    public async Task APasskeyChallengeSendsACaptchaTokenOnlyWhenGiven()
    {
        var client = server.NewClient();

        var withCaptcha = await client.StartPasskeySignIn(new SignInWithPasskeyOptions { CaptchaToken = "captcha-2" });
        // With a token, the body carries it under obvanor_meta_security; without one, the recorded
        // body is empty rather than an empty JSON object.
        Assert.Equal("""{"obvanor_meta_security":{"captcha_token":"captcha-2"}}""", server.LastBody("/auth/v1/passkeys/authentication/options"));
        var without = await client.StartPasskeySignIn();
        Assert.Equal("", server.LastBody("/auth/v1/passkeys/authentication/options"));

        // Each start call issues its own challenge Id, with an expiry in the future.
        Assert.NotEqual(withCaptcha.Id, without.Id);
        Assert.True(without.ExpiresAt > DateTimeOffset.UtcNow);
    }

    [Fact]
    public async Task ACredentialThatIsNotAJsonObjectIsRefusedBeforeAnyRequest()
    {
        var client = await SignedInClient();
        // Comparing the received-request count before and after shows both refusals happen in the
        // client, before anything is sent.
        var received = server.Store.Received.Count;
        var array = JsonDocument.Parse("[]").RootElement;

        await Assert.ThrowsAsync<ArgumentException>(() => client.SignInWithPasskey(Guid.NewGuid(), array));
        // default(JsonElement) has ValueKind Undefined, so it is refused just like the array.
        await Assert.ThrowsAsync<ArgumentException>(() => client.RegisterPasskey(Guid.NewGuid(), default));

        Assert.Equal(received, server.Store.Received.Count);
    }

    [Fact]
    public async Task AChallengeTheServerDidNotIssueIsRejected()
    {
        var client = server.NewClient();

        // A random Guid was never issued as a challenge, so the server answers 400 and no session
        // is stored.
        var error = await Assert.ThrowsAsync<ObvanorException>(() => client.SignInWithPasskey(Guid.NewGuid(), Credential("cred")));

        Assert.Equal(400, error.StatusCode);
        Assert.Null(client.CurrentSession);
    }

    [Fact]
    public async Task RecoveryCodesAreGeneratedWithOrWithoutAFriendlyNameAndTheirStatusRead()
    {
        var client = await SignedInClient();

        // Before any codes exist, status reads as null rather than failing.
        Assert.Null(await client.GetRecoveryCodesStatus());
        var unnamed = await client.GenerateRecoveryCodes();
        var named = await client.GenerateRecoveryCodes(new GenerateRecoveryCodesOptions { FriendlyName = "backup" });
        var status = await client.GetRecoveryCodesStatus();

        Assert.Null(unnamed.FriendlyName);
        Assert.Equal("backup", named.FriendlyName);
        Assert.Equal(10, named.Codes.Count);
        Assert.Equal(10, new System.Collections.Generic.HashSet<string>(named.Codes).Count);
        // After two generations, status follows the latest set: its FactorId matches the named
        // one, with all 10 codes remaining. The HashSet count of 10 shows the codes are distinct.
        Assert.Equal(named.FactorId, status!.FactorId);
        Assert.Equal(10, status.Total);
        Assert.Equal(10, status.Remaining);
    }

    [Fact]
    public async Task ASignedOutCallIsRejectedWithItsStatus()
    {
        // A client that never signed in gets 401 with Reason NoSession.
        var error = await Assert.ThrowsAsync<ObvanorException>(() => server.NewClient().GetRecoveryCodesStatus());

        Assert.Equal(401, error.StatusCode);
        Assert.Equal(FailureHint.Reason.NoSession, error.Reason);
    }
}
