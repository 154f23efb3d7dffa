/*
 * Wraps each auth-server operation as one async method that builds the operation's body, sends it
 * through the single Request method and deserializes the buffered reply with one shared set of
 * JSON options. Every request carries the API key header and a bearer token. That token is the
 * current session's access token, or the API key when there is no session, so a sign-in changes
 * who every later call acts as. Sign-in methods pass their reply through Keep, which replaces
 * CurrentSession, while sign-up keeps a session only when the reply holds an access token. A
 * non-success status never returns a value; it throws an ObvanorException.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using Supabase.Obvanor.Claims;
using Supabase.Obvanor.Common;
using Supabase.Obvanor.CreateCustomProvider;
using Supabase.Obvanor.CreateSsoProvider;
using Supabase.Obvanor.Exceptions;
using Supabase.Obvanor.GenerateRecoveryCodes;
using Supabase.Obvanor.GetRecoveryCodesStatus;
using Supabase.Obvanor.RegisterPasskey;
using Supabase.Obvanor.Resend;
using Supabase.Obvanor.Responses;
using Supabase.Obvanor.Serialization;
using Supabase.Obvanor.SignInWithPasskey;
using Supabase.Obvanor.SignInWithWeb3;
using Supabase.Obvanor.SignUp;
using Supabase.Obvanor.UpdateCustomProvider;

namespace Supabase.Obvanor
{
    /// <summary>
    /// Client of the auth server: sends each operation's body and keeps the session the last
    /// sign-in returned.
    /// </summary>
    public class Client
    {
        /// <summary>
        /// How email sign-up and resend confirm the user: PKCE sends a code challenge and hands
        /// back its verifier.
        /// </summary>
        public enum FlowType
        {
            Implicit,
            PKCE
        }

        /// <summary>
        /// Shared by every Client instance. Each request sets its own headers on its
        /// HttpRequestMessage, not on this client, so instances with different keys and sessions do
        /// not interfere.
        /// </summary>
        private static readonly HttpClient Http = new();

        /// <summary>
        /// One instance serves every serialize and deserialize call here, so the converter it
        /// registers applies to all reads and writes alike.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            Converters = { new ObjectToInferredTypesConverter() }
        };

        private readonly string url;
        private readonly string apiKey;

        /// <param name="url">The auth server's base URL, such as <c>http://127.0.0.1:9999/auth/v1</c>.</param>
        /// <param name="apiKey">The project's API key; the service key makes the admin calls work.</param>
        public Client(string url, string apiKey)
        {
            this.url = url.TrimEnd('/');
            this.apiKey = apiKey;
        }

        /// <summary>
        /// Read only when an email sign-up or resend runs, so a change affects later calls only.
        /// </summary>
        public FlowType Flow { get; set; } = FlowType.Implicit;

        /// <summary>
        /// The session of the last sign-in, sent as the bearer token of each request.
        /// </summary>
        public Session? CurrentSession { get; private set; }

        /// <summary>
        /// The verifier is created before the body so the same value goes into the request and back
        /// to the caller. Under the implicit flow it is null, so the state's PKCEVerifier is null
        /// too.
        /// </summary>
        public async Task<SignUpState> SignUp(string email, string password, SignUpOptions? options = null)
        {
            var verifier = NewPKCEVerifier();
            var state = await SignUp(SignUpBody.ForEmail(email, password, options, verifier));
            return state with { PKCEVerifier = verifier };
        }

        /// <summary>
        /// No verifier is made here, so the returned state leaves PKCEVerifier unset whatever Flow
        /// is.
        /// </summary>
        public Task<SignUpState> SignUpWithPhone(string phone, string password, SignUpOptions? options = null) =>
            SignUp(SignUpBody.ForPhone(phone, password, options));

        public async Task<ResendState> Resend(string email, ResendOptions? options = null)
        {
            var verifier = NewPKCEVerifier();
            var query = options?.EmailRedirectTo is { } redirectTo ? "?redirect_to=" + Uri.EscapeDataString(redirectTo) : "";
            // The reply body is discarded; only a failure matters, and that throws inside Request.
            await Request(HttpMethod.Post, "/resend" + query, ResendBody.ForSignUp(email, options, verifier));
            return new ResendState { PKCEVerifier = verifier };
        }

        /// <summary>
        /// Keep stores the session before it is returned, so every following call is authorized
        /// with its access token.
        /// </summary>
        public async Task<Session> SignInWithWeb3(Web3Credentials credentials, SignInWithWeb3Options? options = null) =>
            Keep(Read<Session>(await Request(HttpMethod.Post, "/token?grant_type=web3",
                SignInWithWeb3Body.For(credentials, options))));

        /// <summary>
        /// First half of a passkey sign-in: the challenge id returned must be passed with the
        /// authenticator's credential to SignInWithPasskey.
        /// </summary>
        public async Task<PasskeyChallenge> StartPasskeySignIn(SignInWithPasskeyOptions? options = null) =>
            PasskeyChallengeResponse.Read(Read<PasskeyChallengeResponse>(await Request(HttpMethod.Post,
                "/passkeys/authentication/options", StartPasskeySignInBody.For(options))));

        public async Task<Session> SignInWithPasskey(Guid challengeId, JsonElement credential) =>
            Keep(Read<Session>(await Request(HttpMethod.Post, "/passkeys/authentication/verify",
                SignInWithPasskeyBody.For(challengeId, credential))));

        /// <summary>
        /// Sends no body, so only the bearer token tells the server whose passkey is being
        /// registered.
        /// </summary>
        public async Task<PasskeyChallenge> StartPasskeyRegistration() =>
            PasskeyChallengeResponse.Read(Read<PasskeyChallengeResponse>(await Request(HttpMethod.Post,
                "/passkeys/registration/options", null)));

        public async Task<Passkey> RegisterPasskey(Guid challengeId, JsonElement credential) =>
            PasskeyResponse.Read(Read<PasskeyResponse>(await Request(HttpMethod.Post,
                "/passkeys/registration/verify", RegisterPasskeyBody.For(challengeId, credential))));

        /// <summary>
        /// The reply is a JSON array, read as a list and converted as a whole.
        /// </summary>
        public async Task<IReadOnlyList<Passkey>> ListPasskeys() =>
            PasskeyResponse.Read(Read<List<PasskeyResponse>>(await Request(HttpMethod.Get, "/passkeys", null)));

        public async Task<RecoveryCodes> GenerateRecoveryCodes(GenerateRecoveryCodesOptions? options = null) =>
            RecoveryCodesResponse.Read(Read<RecoveryCodesResponse>(await Request(HttpMethod.Post,
                "/factors/recovery-codes", GenerateRecoveryCodesBody.For(options))));

        /// <summary>
        /// Null for a user who has no recovery codes.
        /// </summary>
        public async Task<RecoveryCodesStatus?> GetRecoveryCodesStatus()
        {
            RecoveryCodesStatusResponse status;
            try
            {
                // The exception filter lets every other rejection propagate. Only one that
                // MeansNotEnrolled accepts is replaced by NotEnrolled, which then goes through the
                // same Read as a real reply.
                status = Read<RecoveryCodesStatusResponse>(await Request(HttpMethod.Get, "/factors/recovery-codes", null));
            }
            catch (ObvanorException rejection) when (RecoveryCodesStatusResponse.MeansNotEnrolled(rejection))
            {
                status = RecoveryCodesStatusResponse.NotEnrolled;
            }

            return RecoveryCodesStatusResponse.Read(status);
        }

        /// <summary>
        /// The claims of the current session's access token, read from its payload without a request.
        /// </summary>
        public SessionClaims GetClaims()
        {
            // No request is made, so the claims describe the token as issued, not whether the
            // server still accepts it.
            var token = CurrentSession?.AccessToken
                        ?? throw new ObvanorException("There is no session to read claims from.", FailureHint.Reason.NoSession);
            // A JWT is header.payload.signature. The list pattern takes the second segment and
            // throws when the token has no dot; only the payload is decoded.
            var payload = token.Split('.') is [_, var part, ..]
                ? part
                : throw new ObvanorException("The session's access token is not a JWT.");
            // Base64UrlEncoder.Decode restores the padding the URL-safe form drops and returns the
            // decoded text, which is then parsed as JSON.
            return JsonSerializer.Deserialize<SessionClaims>(Base64UrlEncoder.Decode(payload), JsonOptions)!;
        }

        /// <summary>
        /// The ! only silences the nullable warning, so a call without options passes null through
        /// to For.
        /// </summary>
        public async Task<CustomProvider> CreateCustomProvider(NewCustomProvider provider, CustomProviderOptions? options = null) =>
            CustomProviderResponse.Read(Read<CustomProviderResponse>(await Request(HttpMethod.Post,
                "/admin/custom-providers", CreateCustomProviderBody.For(provider, options!))));

        public async Task<CustomProvider> UpdateCustomProvider(Guid id, CustomProviderChanges changes) =>
            CustomProviderResponse.Read(Read<CustomProviderResponse>(await Request(HttpMethod.Put,
                $"/admin/custom-providers/{id}", UpdateCustomProviderBody.For(changes))));

        public async Task<SsoProvider> CreateSsoProvider(SamlMetadata metadata, SsoProviderOptions? options = null) =>
            SsoProviderResponse.Read(Read<SsoProviderResponse>(await Request(HttpMethod.Post,
                "/admin/sso/providers", CreateSsoProviderBody.For(metadata, options!))));

        public async Task<SsoProvider> GetSsoProvider(SsoProviderReference reference) =>
            SsoProviderResponse.Read(Read<SsoProviderResponse>(await Request(HttpMethod.Get,
                "/admin/sso/providers/" + reference.RouteSegment, null)));

        /// <summary>
        /// Request serializes the body by its runtime type, so this anonymous object goes out as
        /// {"type":...,"email":...}.
        /// </summary>
        public async Task<GenerateLinkResponse> GenerateLink(string type, string email) =>
            Read<GenerateLinkResponse>(await Request(HttpMethod.Post, "/admin/generate_link", new { type, email }));

        /// <summary>
        /// A reply without an access token is a user whose confirmation is pending.
        /// </summary>
        private async Task<SignUpState> SignUp(SignUpBody body)
        {
            var response = await Request(HttpMethod.Post, "/signup", body);
            // One reply is read twice. It is first read as a Session, and when it has no access
            // token it is a bare user, so it is read again as a User.
            var session = Read<Session>(response);
            return session.AccessToken is null
                ? new SignUpState { User = Read<User>(response) }
                : new SignUpState { Session = Keep(session), User = session.User! };
        }

        private string? NewPKCEVerifier() => Flow == FlowType.PKCE ? Helpers.GenerateNonce() : null;

        /// <summary>
        /// The assignment expression both stores and returns the session, so callers can wrap a
        /// Read in it.
        /// </summary>
        private Session Keep(Session session) => CurrentSession = session;

        /// <summary>
        /// Reads from text that Request has already buffered, so one reply can be read more than
        /// once, as SignUp does.
        /// </summary>
        private static T Read<T>(BaseResponse response) => JsonSerializer.Deserialize<T>(response.Content, JsonOptions)!;

        /// <summary>
        /// The one request path: a success gives the reply, any other status throws an
        /// <see cref="ObvanorException"/> carrying the reply and its reason.
        /// </summary>
        private async Task<BaseResponse> Request(HttpMethod method, string path, object? body)
        {
            using var request = new HttpRequestMessage(method, url + path);
            request.Headers.Add("apikey", apiKey);
            // When signed out, the API key doubles as the bearer token; this is how a client built
            // with the service key authorizes admin calls.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", CurrentSession?.AccessToken ?? apiKey);
            // A null body sends no content at all, not a JSON null, which the GET calls and
            // StartPasskeyRegistration rely on.
            if (body is not null)
                request.Content = new StringContent(JsonSerializer.Serialize(body, body.GetType(), JsonOptions),
                    Encoding.UTF8, "application/json");

            var response = await Http.SendAsync(request);
            // The body is read on both paths so an error reply's text can go into the exception.
            var content = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
                return new BaseResponse { ResponseMessage = response, Content = content };

            var exception = new ObvanorException($"The auth server answered {(int)response.StatusCode}: {content}")
            {
                Response = response,
                Content = content,
                StatusCode = (int)response.StatusCode
            };
            // Called only once the status code and content are set on the exception.
            exception.AddReason();
            throw exception;
        }
    }
}
