/*
 * Result record holding a session, a user and an optional PKCE verifier.
 */
namespace Supabase.Obvanor.SignUp;

public sealed record SignUpState
{
  public Session Session { get; init; }

  public User User { get; init; }

  public string? PKCEVerifier { get; init; }
}
