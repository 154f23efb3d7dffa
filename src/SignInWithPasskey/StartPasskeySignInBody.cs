/*
 * Builds the optional body that starts a passkey sign-in, nesting a captcha token under
 * obvanor_meta_security.
 */
using System.Text.Json.Serialization;

#nullable enable
namespace Supabase.Obvanor.SignInWithPasskey
{
    internal sealed record StartPasskeySignInBody
    {
        [JsonPropertyName("obvanor_meta_security")]
        public SecurityBody Security { get; }

        private StartPasskeySignInBody(string? captchaToken) =>
            Security = new SecurityBody(captchaToken);

        /// <summary>
        /// Returns null when the options or their token are null or empty, so a body object exists
        /// only when a token was given.
        /// </summary>
        internal static StartPasskeySignInBody? For(SignInWithPasskeyOptions? options) =>
            string.IsNullOrEmpty(options?.CaptchaToken) ? null : new StartPasskeySignInBody(options!.CaptchaToken!);

        internal sealed record SecurityBody(
            [property: JsonPropertyName("captcha_token")] string? CaptchaToken
        );
    }
}
