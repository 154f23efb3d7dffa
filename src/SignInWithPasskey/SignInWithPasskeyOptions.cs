#nullable enable
namespace Supabase.Obvanor.SignInWithPasskey
{
    /// <summary>
    /// Options applied to passkey sign-in requests.
    /// </summary>
    public sealed record SignInWithPasskeyOptions
    {
        /// <summary>
        /// The captcha token, if the project requires one.
        /// </summary>
        public string? CaptchaToken { get; init; }
    }
}
