using System;
using System.Text;
using Supabase.Obvanor.Common;

namespace Supabase.Obvanor.UpdateCustomProvider;

/// <summary>
///   values to change for a custom provider
/// </summary>
public sealed record CustomProviderChanges
{
  /// <summary>name of the provider</summary>
  public string Name { get; init; }

  /// <summary>
  /// client id of the provider
  /// </summary>
  public string ClientId { get; init; }

  /// <summary>
  /// client secret of the provider; kept out of text output by PrintMembers
  /// </summary>
  public string ClientSecret { get; init; }

  /// <summary>issuer of the provider</summary>
  public Uri Issuer { get; init; }

  /// <summary>url for authorization for the provider</summary>
  public Uri AuthorizationUrl { get; init; }

  /// <summary>url to obtain tokens for the provider</summary>
  public Uri TokenUrl { get; init; }

  /// <summary>url for endpoint responsible of retrieving info about the user for the provider</summary>
  public Uri UserInfoUrl { get; init; }

  /// <summary>options for the custom provider</summary>
  public CustomProviderOptions Options { get; init; }

  /// <summary>
  /// Replaces the compiler-generated member list so ToString and record printing leave out
  /// ClientSecret; a new property must be added here by hand or it will not show up.
  /// </summary>
  private bool PrintMembers(StringBuilder builder)
  {
    builder.Append($"Name = {Name}, ClientId = {ClientId}, Issuer = {Issuer}, AuthorizationUrl = {AuthorizationUrl}, TokenUrl = {TokenUrl}, UserInfoUrl = {UserInfoUrl}, Options = {Options}");
    return true;
  }
}
