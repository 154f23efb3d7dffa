#nullable enable
namespace Supabase.Obvanor.SignInWithWeb3
{
    /// <summary>
    /// Options applied to cryptographic Web3 sign-in requests.
    /// </summary>
    public sealed record SignInWithWeb3Options
    {
        /// <summary>
        /// The captcha token, if the project requires one.
        /// </summary>
        public string? CaptchaToken { get; init; }
    }
}
