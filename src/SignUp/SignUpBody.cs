/*
 * Builds the JSON request body for a password sign-up by email or by phone. ForEmail and ForPhone
 * both run the private constructor, which copies the password, the user data and the captcha
 * token, and then set the identity field through its init accessor. The email path adds a PKCE
 * code challenge when a verifier is given. The phone path requires a number and fills in the
 * messaging channel. Properties that are null are left out of the written JSON.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Supabase.Core;
using Supabase.Obvanor.Exceptions;

namespace Supabase.Obvanor.SignUp;

internal sealed record SignUpBody
{
  private const string MissingPhone = "Phone number not provided.";

  private SignUpBody(string password, SignUpOptions? options)
  {
    Password = password;
    Data     = options?.Data;
    // A null or empty captcha token leaves Security null, so obvanor_meta_security is left out of
    // the JSON.
    Security = string.IsNullOrEmpty(options?.CaptchaToken) ? null : new SecurityBody(options!.CaptchaToken!);
  }

  [JsonPropertyName("email")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public string? Email { get; private init; }

  [JsonPropertyName("phone")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public string? Phone { get; private init; }

  [JsonPropertyName("password")]
  public string Password { get; }

  [JsonPropertyName("data")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public Dictionary<string, object>? Data { get; }

  [JsonPropertyName("obvanor_meta_security")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public SecurityBody? Security { get; }

  [JsonPropertyName("channel")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public string? Channel { get; private init; }

  [JsonPropertyName("code_challenge")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public string? CodeChallenge { get; private init; }

  [JsonPropertyName("code_challenge_method")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public string? CodeChallengeMethod { get; private init; }

  internal static SignUpBody ForEmail(string email, string password, SignUpOptions? options, string? codeVerifier)
  {
    // Email bodies never set Channel. WithCodeChallenge runs after the initializer, so the copy it
    // may return keeps Email.
    return new SignUpBody(password, options) { Email = email }.WithCodeChallenge(codeVerifier);
  }

  internal static SignUpBody ForPhone(string phone, string password, SignUpOptions? options)
  {
    // Only the phone path checks its identifier: a null or empty number throws before any body is
    // built, while ForEmail accepts any email.
    if (string.IsNullOrEmpty(phone))
      throw new ObvanorException(MissingPhone, FailureHint.Reason.UserBadPhoneNumber);

    return new SignUpBody(password, options) { Phone = phone, Channel = ChannelOf(options) };
  }

  private SignUpBody WithCodeChallenge(string? codeVerifier)
  {
    if (codeVerifier == null)
      return this;

    // The record copy leaves this instance unchanged. Only the challenge derived from the verifier
    // goes into the body; the verifier itself is not a property, so it is not sent.
    return this with
    {
      CodeChallenge = Helpers.GeneratePKCENonceVerifier(codeVerifier), CodeChallengeMethod = "s256"
    };
  }

  private static string ChannelOf(SignUpOptions? options)
  {
    // The channel enum is turned into its wire string through its mapping attribute. Null options
    // or a null Channel fall back to SMS.
    return Supabase.Core.Helpers.GetMappedToAttr(options?.Channel ?? SignInWithPasswordlessPhoneOptions.MessagingChannel.SMS).Mapping;
  }

  /// <summary>
  /// Serialized under obvanor_meta_security as an object with a single captcha_token field.
  /// </summary>
  internal sealed record SecurityBody([property: JsonPropertyName("captcha_token")] string CaptchaToken);
}
