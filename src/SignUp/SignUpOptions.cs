using System.Collections.Generic;

namespace Supabase.Obvanor.SignUp;

/// <summary>
/// Options for a sign-up by email or phone.
/// </summary>
public sealed record SignUpOptions
{
  /// <summary>
  /// Stored as the new user's user_metadata.
  /// </summary>
  public Dictionary<string, object>? Data { get; init; }

  /// <summary>
  /// Verification token received when the captcha component was solved.
  /// </summary>
  public string? CaptchaToken { get; init; }

  /// <summary>
  /// The channel a phone sign-up's code is sent over; SMS when null.
  /// </summary>
  public SignInWithPasswordlessPhoneOptions.MessagingChannel? Channel { get; init; }
}
