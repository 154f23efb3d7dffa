/*
 * Builds the JSON body for updating a custom provider from a CustomProviderChanges. For rejects
 * null input. The constructor then hands Options to the base CustomProviderOptionsBody and copies
 * the remaining fields. Each field here is skipped when null, so the request carries only the
 * values that were set.
 */
using System;
using System.Text.Json.Serialization;
using Supabase.Obvanor.Common;

namespace Supabase.Obvanor.UpdateCustomProvider;

internal sealed record UpdateCustomProviderBody : CustomProviderOptionsBody
{
  private UpdateCustomProviderBody(CustomProviderChanges changes) : base(changes.Options)
  {
    Name = changes.Name;
    ClientId = changes.ClientId;
    ClientSecret = changes.ClientSecret;
    Issuer = changes.Issuer;
    AuthorizationUrl = changes.AuthorizationUrl;
    TokenUrl = changes.TokenUrl;
    UserInfoUrl = changes.UserInfoUrl;
  }

  /// <summary>
  /// JsonPropertyOrder fixes where each property appears in the written JSON, with lower numbers
  /// written first.
  /// </summary>
  [JsonPropertyName("name")]
  [JsonPropertyOrder(3)]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public string? Name { get; }

  [JsonPropertyName("client_id")]
  [JsonPropertyOrder(4)]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public string? ClientId { get; }

  [JsonPropertyName("client_secret")]
  [JsonPropertyOrder(5)]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public string? ClientSecret { get; }

  [JsonPropertyName("issuer")]
  [JsonPropertyOrder(14)]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public Uri? Issuer { get; }

  [JsonPropertyName("authorization_url")]
  [JsonPropertyOrder(17)]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public Uri? AuthorizationUrl { get; }

  [JsonPropertyName("token_url")]
  [JsonPropertyOrder(18)]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public Uri? TokenUrl { get; }

  [JsonPropertyName("userinfo_url")]
  [JsonPropertyOrder(19)]
  [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
  public Uri? UserInfoUrl { get; }

  internal static UpdateCustomProviderBody For(CustomProviderChanges changes)
  {
    // The null check has to come first: the base constructor call reads changes.Options and would
    // fail on a null argument.
    return new UpdateCustomProviderBody(changes ?? throw new ArgumentNullException(nameof(changes)));
  }
}
