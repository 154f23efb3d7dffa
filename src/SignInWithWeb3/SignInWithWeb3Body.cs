/*
 * Shapes the JSON body for a Web3 sign-in from credentials: chain, message and signature are
 * copied unchanged, and a captcha token, when present, is nested under obvanor_meta_security.
 */
using System.Text.Json.Serialization;

#nullable enable
namespace Supabase.Obvanor.SignInWithWeb3
{
    internal sealed record SignInWithWeb3Body
    {
        [JsonPropertyName("chain")]
        public string Chain { get; }

        [JsonPropertyName("message")]
        public string Message { get; }

        [JsonPropertyName("signature")]
        public string Signature { get; }

        [JsonPropertyName("obvanor_meta_security")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public SecurityBody? Security { get; }

        private SignInWithWeb3Body(Web3Credentials credentials, SecurityBody? security)
        {
            Chain = credentials.Chain;
            Message = credentials.Message;
            Signature = credentials.Signature;
            Security = security;
        }

        /// <summary>
        /// The only construction path; credentials can only come from the Web3Credentials
        /// factories, which already validated them, so nothing is checked again here.
        /// </summary>
        internal static SignInWithWeb3Body For(Web3Credentials credentials, SignInWithWeb3Options? options) =>
            new(credentials, SecurityFor(options));

        /// <summary>
        /// A null or empty captcha token yields no security object, and WhenWritingNull then leaves
        /// obvanor_meta_security out of the JSON instead of sending an empty token.
        /// </summary>
        private static SecurityBody? SecurityFor(SignInWithWeb3Options? options) =>
            string.IsNullOrEmpty(options?.CaptchaToken) ? null : new SecurityBody(options!.CaptchaToken!);

        /// <summary>
        /// Unlike the passkey security record, the token is non-nullable here, since SecurityFor
        /// builds this record only from a non-empty token.
        /// </summary>
        internal sealed record SecurityBody(
            [property: JsonPropertyName("captcha_token")] string CaptchaToken
        );
    }
}
