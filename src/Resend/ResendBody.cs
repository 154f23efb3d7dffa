using System.Text.Json.Serialization;
using Supabase.Obvanor.SignUp;

namespace Supabase.Obvanor.Resend;

/// <summary>
/// Body of a request to send a sign-up confirmation again; only ForSignUp builds it.
/// </summary>
internal sealed record ResendBody
{
  private const string SignUpType = "signup";

  private ResendBody(string email, ResendOptions? options)
  {
    Email = email;
    // A null or empty captcha token leaves Security null, so obvanor_meta_security is left out of
    // the JSON.
    Security = string.IsNullOrEmpty(options?.CaptchaToken) ? null : new SignUpBody.SecurityBody(options!.CaptchaToken!);
  }

  [JsonPropertyName("type")]
  public string Type => SignUpType;

  [JsonPropertyName("email")]
  public string Email { get; }

  [JsonPropertyName("obvanor_meta_security")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public SignUpBody.SecurityBody? Security { get; }

  [JsonPropertyName("code_challenge")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public string? CodeChallenge { get; private init; }

  [JsonPropertyName("code_challenge_method")]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public string? CodeChallengeMethod { get; private init; }

  /// <summary>
  /// With no verifier both challenge fields stay null and are dropped from the JSON.
  /// </summary>
  internal static ResendBody ForSignUp(string email, ResendOptions? options, string? codeVerifier)
  {
    var body = new ResendBody(email, options);
    return codeVerifier == null
      ? body
      : body with { CodeChallenge = Helpers.GeneratePKCENonceVerifier(codeVerifier), CodeChallengeMethod = "s256" };
  }
}
