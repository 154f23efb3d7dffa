/*
 * Checks the argument rules and text forms of public value factories without contacting any
 * server. These are the custom OAuth2 and OIDC provider builders, the Web3 credential builders for
 * two chains, SAML metadata sources and SSO provider references. Each test calls a static factory
 * and asserts either the values it carries or the exception type and ParamName it throws.
 */
using System;
using Supabase.Obvanor.Common;
using Supabase.Obvanor.CreateCustomProvider;
using Supabase.Obvanor.SignInWithWeb3;
using Xunit;

namespace Supabase.Obvanor.Tests;

public class PublicValuesTests
{
    /// <summary>
    /// Shared issuer, so the provider's Issuer can be compared against this same instance.
    /// </summary>
    private static readonly Uri Issuer = new("https://idp.example.com");

    [Fact]
    public void NewCustomProviderFactoriesCarryTheAddressesOfTheirType()
    {
        // The OAuth2 factory takes authorize, token and userinfo addresses and leaves Issuer null,
        // while the OIDC one takes only an issuer and leaves the endpoint addresses null. Both add
        // the custom: prefix to a bare identifier and keep an already prefixed one as given.
        var oauth2 = NewCustomProvider.OAuth2("github", "GitHub", "id", "secret",
            new Uri("https://idp.example.com/authorize"), new Uri("https://idp.example.com/token"),
            new Uri("https://idp.example.com/userinfo"));
        var oidc = NewCustomProvider.Oidc("custom:okta", "Okta", "id", "secret", Issuer);

        Assert.Equal(CustomProviderType.OAuth2, oauth2.Type);
        Assert.Equal("custom:github", oauth2.Identifier);
        Assert.Null(oauth2.Issuer);
        Assert.Equal(new Uri("https://idp.example.com/token"), oauth2.TokenUrl);
        Assert.Equal(CustomProviderType.Oidc, oidc.Type);
        Assert.Equal("custom:okta", oidc.Identifier);
        Assert.Equal(Issuer, oidc.Issuer);
        Assert.Null(oidc.AuthorizationUrl);
    }

    [Fact]
    public void NewCustomProviderReportsABadIdentifierFirstAndKeepsTheSecretOutOfItsText()
    {
        // Every other argument is null here, yet the exception names identifier, so the slash
        // check runs before any null check of the rest.
        var routeChanging = Assert.Throws<ArgumentException>(() => NewCustomProvider.Oidc("a/b", null!, null!, null!, Issuer));
        Assert.Equal("identifier", routeChanging.ParamName);
        // An empty identifier throws ArgumentException while a null one throws
        // ArgumentNullException, and a null secret is reported as clientSecret.
        Assert.Throws<ArgumentException>(() => NewCustomProvider.Oidc("", "Okta", "id", "secret", Issuer));
        Assert.Throws<ArgumentNullException>(() => NewCustomProvider.Oidc(null!, "Okta", "id", "secret", Issuer));
        Assert.Equal("clientSecret",
            Assert.Throws<ArgumentNullException>(() => NewCustomProvider.Oidc("okta", "Okta", "id", null!, Issuer)).ParamName);

        // ToString shows the prefixed identifier and the client id but leaves out the secret.
        var text = NewCustomProvider.Oidc("okta", "Okta", "client-id", "top-secret", Issuer).ToString();
        Assert.Contains("Identifier = custom:okta", text);
        Assert.Contains("ClientId = client-id", text);
        Assert.DoesNotContain("top-secret", text);
    }

    [Fact]
    public void Web3CredentialsCheckTheSignatureOfEachChainAndTheMessage()
    {
        // Uses 130 hex digits. ForEthereum accepts them with or without a lowercase 0x prefix, and
        // the two results compare equal. An uppercase 0X prefix or a non-hex digit such as g is
        // refused.
        var hex = new string('a', 130);

        Assert.Equal(Web3Credentials.ForEthereum("Sign in", hex), Web3Credentials.ForEthereum("Sign in", "0x" + hex));
        Assert.Throws<ArgumentException>(() => Web3Credentials.ForEthereum("Sign in", "0X" + hex));
        Assert.Throws<ArgumentException>(() => Web3Credentials.ForEthereum("Sign in", new string('g', 130)));
        // A 64-byte signature is accepted while 63 bytes are refused, and a whitespace-only
        // message is refused naming message.
        Assert.NotNull(Web3Credentials.ForSolana("Sign in", new byte[64]));
        Assert.Throws<ArgumentException>(() => Web3Credentials.ForSolana("Sign in", new byte[63]));
        Assert.Equal("message", Assert.Throws<ArgumentException>(() => Web3Credentials.ForSolana(" ", new byte[64])).ParamName);
    }

    [Fact]
    public void SamlMetadataRefusesARelativeUrlAndBlankXml()
    {
        // FromUrl needs an absolute Uri and FromXml refuses whitespace-only text, each naming its
        // own parameter.
        Assert.Equal("url", Assert.Throws<ArgumentException>(() => SamlMetadata.FromUrl(new Uri("/metadata", UriKind.Relative))).ParamName);
        Assert.Equal("xml", Assert.Throws<ArgumentException>(() => SamlMetadata.FromXml(" \n")).ParamName);
    }

    [Fact]
    public void SsoProviderReferenceRefusesASlashAndShowsWhatItAddresses()
    {
        var id = Guid.NewGuid();

        // A slash or an empty string is refused as a resource id, but a space is kept as given.
        // ToString shows whichever of ResourceId or Id the reference was built from.
        Assert.Throws<ArgumentException>(() => SsoProviderReference.ByResourceId("urn:a/b"));
        Assert.Throws<ArgumentException>(() => SsoProviderReference.ByResourceId(""));
        Assert.Equal("SsoProviderReference { ResourceId = urn:a b }", SsoProviderReference.ByResourceId("urn:a b").ToString());
        Assert.Equal($"SsoProviderReference {{ Id = {id} }}", SsoProviderReference.ById(id).ToString());
    }
}
