#nullable enable
namespace Supabase.Obvanor.Resend;

public class ResendOptions
{
    /// <summary>
    /// Verification token received when the captcha component was solved.
    /// </summary>
    public string? CaptchaToken { get; }

    /// <summary>
    /// The URL to redirect the user to after they have confirmed their email address.
    /// </summary>
    public string? EmailRedirectTo { get; }

    /// <summary>
    /// Either value may be null. The properties are get-only, so options are fixed once
    /// constructed.
    /// </summary>
    public ResendOptions(string? captchaToken, string? emailRedirectTo)
    {
        CaptchaToken = captchaToken;
        EmailRedirectTo = emailRedirectTo;
    }
}
