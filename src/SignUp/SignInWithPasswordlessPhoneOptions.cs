using Supabase.Core.Attributes;

namespace Supabase.Obvanor.SignUp;

public class SignInWithPasswordlessPhoneOptions
{
  /// <summary>
  /// The channel a one-time code is sent over, written as its mapped name.
  /// </summary>
  public enum MessagingChannel
  {
    [MapTo("sms")]
    SMS,

    [MapTo("whatsapp")]
    WhatsApp
  }
}
