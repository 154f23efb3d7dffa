/*
 * Drives sign-up, resend and Web3 sign-in through the client against the shared StandIn fixture.
 * It checks both what the client keeps (CurrentSession, PKCEVerifier, decoded claims) and what it
 * sent, read back through LastBody and Store.Received. Failure tests assert the ObvanorException
 * fields: status code, error code and the mapped FailureHint reason, including a reply that is not
 * JSON. A last test deserializes SessionClaims directly to pin how the aud claim is read.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Supabase.Obvanor.Claims;
using Supabase.Obvanor.Exceptions;
using Supabase.Obvanor.Resend;
using Supabase.Obvanor.SignInWithWeb3;
using Supabase.Obvanor.SignUp;
using Xunit;

namespace Supabase.Obvanor.Tests;

public class SignUpAndSignInTests(StandIn server) : IClassFixture<StandIn>
{
    [Fact]
    public async Task EmailSignUpReturnsASessionWhoseUserHoldsTheData()
    {
        var client = server.NewClient();
        var email = StandIn.NewEmail();

        // Metadata round-trips through JSON, so the int 3 comes back as a long. That is why the
        // assertion compares against 3L, since a boxed long never equals a boxed int.
        var state = await client.SignUp(email, "password",
            new SignUpOptions { Data = new Dictionary<string, object> { ["plan"] = "pro", ["seats"] = 3 } });

        // In the default flow no verifier is returned, and the returned session becomes the
        // client's current one.
        Assert.Null(state.PKCEVerifier);
        Assert.Same(state.Session, client.CurrentSession);
        Assert.Equal(email, state.User.Email);
        Assert.Equal("pro", state.User.UserMetadata["plan"]);
        Assert.Equal(3L, state.User.UserMetadata["seats"]);
    }

    [Fact]
    public async Task EmailSignUpWithPkceSendsTheVerifiersChallengeAndLeavesTheUserPending()
    {
        var client = server.NewClient();
        // In PKCE flow, sign-up returns a verifier and a user with an Id but no session, and the
        // client stays signed out.
        client.Flow = Client.FlowType.PKCE;

        var state = await client.SignUp(StandIn.NewEmail(), "password");

        Assert.NotNull(state.PKCEVerifier);
        Assert.Null(state.Session);
        Assert.Null(client.CurrentSession);
        Assert.NotNull(state.User.Id);
        var sent = JsonDocument.Parse(server.LastBody("/auth/v1/signup")).RootElement;
        // The sent code_challenge must equal the SHA-256 hash of the ASCII verifier,
        // base64url-encoded without padding, so the verifier kept locally matches what the server
        // received.
        Assert.Equal(Base64UrlEncoder.Encode(SHA256.HashData(Encoding.ASCII.GetBytes(state.PKCEVerifier))),
            sent.GetProperty("code_challenge").GetString());
    }

    [Fact]
    public async Task PhoneSignUpSendsSmsUnlessWhatsAppIsChosen()
    {
        var client = server.NewClient();

        // Without a Channel option the body carries sms, and choosing the WhatsApp channel puts
        // whatsapp in its place.
        var sms = await client.SignUpWithPhone("+15550100", "password");
        Assert.Contains("\"channel\":\"sms\"", server.LastBody("/auth/v1/signup"));
        await client.SignUpWithPhone("+15550101", "password",
            new SignUpOptions { Channel = SignInWithPasswordlessPhoneOptions.MessagingChannel.WhatsApp });
        Assert.Contains("\"channel\":\"whatsapp\"", server.LastBody("/auth/v1/signup"));

        // A phone sign-up fills Phone and leaves Email null.
        Assert.Equal("+15550100", sms.User.Phone);
        Assert.Null(sms.User.Email);
    }

    [Fact]
    public async Task PhoneSignUpWithoutAPhoneFailsBeforeAnyRequest()
    {
        // The unchanged request count shows the empty phone is refused with UserBadPhoneNumber
        // before anything is sent.
        var received = server.Store.Received.Count;

        var error = await Assert.ThrowsAsync<ObvanorException>(() => server.NewClient().SignUpWithPhone("", "password"));

        Assert.Equal(FailureHint.Reason.UserBadPhoneNumber, error.Reason);
        Assert.Equal(received, server.Store.Received.Count);
    }

    [Fact]
    public async Task SignUpOfAKnownEmailIsRejectedWithItsReason()
    {
        var client = server.NewClient();
        var email = StandIn.NewEmail();
        await client.SignUp(email, "password");

        // Signing up the same address twice gives 422 with code user_already_exists, mapped to
        // UserAlreadyRegistered. The exception also keeps the raw response and its content text.
        var error = await Assert.ThrowsAsync<ObvanorException>(() => client.SignUp(email, "password"));

        Assert.Equal(422, error.StatusCode);
        Assert.Equal("user_already_exists", error.ErrorCode);
        Assert.Equal(FailureHint.Reason.UserAlreadyRegistered, error.Reason);
        Assert.NotNull(error.Response);
        Assert.Contains("User already registered", error.Content);
    }

    [Fact]
    public async Task AReplyThatIsNotJsonLeavesTheReasonUnknown()
    {
        // Swapping /auth/v1 for /elsewhere reaches a path that answers 404 with a body that is not
        // JSON. No ErrorCode is then parsed, and Reason falls back to Unknown.
        var client = new Client(server.Url.Replace("/auth/v1", "/elsewhere"), "anon-key");

        var error = await Assert.ThrowsAsync<ObvanorException>(() => client.SignUp(StandIn.NewEmail(), "password"));

        Assert.Equal(404, error.StatusCode);
        Assert.Null(error.ErrorCode);
        Assert.Equal(FailureHint.Reason.Unknown, error.Reason);
    }

    [Fact]
    public async Task ResendSendsTheCaptchaAndRedirectAndRefusesAnUnknownEmail()
    {
        var client = server.NewClient();
        var email = StandIn.NewEmail();
        await client.SignUp(email, "password");

        // ResendOptions takes the captcha token, then the redirect. The redirect is
        // percent-encoded into the query as redirect_to, while the captcha and type signup go into
        // the body.
        var state = await client.Resend(email, new ResendOptions("captcha-1", "https://app.example.com/welcome?a=1"));

        Assert.Null(state.PKCEVerifier);
        // The [^1] index takes the last recorded request, which is this resend.
        var (route, body) = server.Store.Received.ToArray()[^1];
        Assert.Equal("/auth/v1/resend?redirect_to=https%3A%2F%2Fapp.example.com%2Fwelcome%3Fa%3D1", route);
        Assert.Contains("\"captcha_token\":\"captcha-1\"", body);
        Assert.Contains("\"type\":\"signup\"", body);
        // An address that never signed up gets 404.
        var error = await Assert.ThrowsAsync<ObvanorException>(() => client.Resend(StandIn.NewEmail()));
        Assert.Equal(404, error.StatusCode);
    }

    [Fact]
    public async Task Web3SignInKeepsTheSessionOfTheChainsAccountAndItsClaimsAreRead()
    {
        var client = server.NewClient();
        var message = "app.example.com wants you to sign in with your Ethereum account:\n0x00000000000000000000000000000000000000a1\n\nSign in";

        // GetClaims is synchronous and throws with Reason NoSession while nothing is signed in.
        Assert.Equal(FailureHint.Reason.NoSession, Assert.Throws<ObvanorException>(() => client.GetClaims()).Reason);
        var session = await client.SignInWithWeb3(Web3Credentials.ForEthereum(message, new string('b', 130)));
        // A second client signing the same message with a different signature reaches the same
        // user Id. The address from the message is stored as the address metadata.
        var again = await server.NewClient().SignInWithWeb3(Web3Credentials.ForEthereum(message, new string('c', 130)));
        var claims = client.GetClaims();

        Assert.Same(session, client.CurrentSession);
        Assert.Equal(session.User!.Id, again.User!.Id);
        Assert.Equal("0x00000000000000000000000000000000000000a1", session.User.UserMetadata["address"]);
        Assert.Equal(session.User.Id, claims.Subject);
        Assert.Equal(["authenticated"], claims.Audience);
        Assert.Equal("authenticated", claims.Role);
        // The expiry is in Unix seconds and must lie between now and two hours ahead.
        Assert.InRange(claims.ExpiresAt, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), DateTimeOffset.UtcNow.AddHours(2).ToUnixTimeSeconds());
    }

    [Fact]
    public void AudienceIsReadAsAListFromAStringOrAnArrayAndNeverFromNull()
    {
        // aud may be a single string or an array and is always exposed as a list. A null aud, or a
        // null element inside the array, throws JsonException.
        Assert.Equal(["a"], JsonSerializer.Deserialize<SessionClaims>("""{"aud":"a"}""")!.Audience);
        Assert.Equal(["a", "b"], JsonSerializer.Deserialize<SessionClaims>("""{"aud":["a","b"]}""")!.Audience);
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<SessionClaims>("""{"aud":null}"""));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<SessionClaims>("""{"aud":["a",null]}"""));
    }
}
