using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Supabase.Obvanor.Common;
using Supabase.Obvanor.CreateCustomProvider;
using Supabase.Obvanor.CreateSsoProvider;
using Supabase.Obvanor.Exceptions;
using Supabase.Obvanor.UpdateCustomProvider;
using Xunit;

namespace Supabase.Obvanor.Tests;

public class AdminTests(StandIn server) : IClassFixture<StandIn>
{
    /// <summary>
    /// The stub takes the entity id from the root's entityID attribute, which the EntityId
    /// assertion below relies on.
    /// </summary>
    private const string MetadataXml =
        """<EntityDescriptor xmlns="urn:oasis:names:tc:SAML:2.0:metadata" entityID="https://idp.example.com/saml"/>""";

    /// <summary>
    /// A new client on every use, so no session carries over from one call to the next.
    /// </summary>
    private Client Admin => server.NewClient(StandIn.ServiceKey);

    private static NewCustomProvider OAuth2(string identifier) => NewCustomProvider.OAuth2(identifier, "GitHub", "client-1",
        "secret-1", new Uri("https://github.example.com/authorize"), new Uri("https://github.example.com/token"),
        new Uri("https://github.example.com/user"));

    [Fact]
    public async Task AnOAuth2ProviderIsCreatedWithItsOptionsAndFalseFlagsSent()
    {
        // Enabled and PkceEnabled are set to false on purpose, to show that false values are
        // written into the body rather than dropped as unset.
        var provider = await Admin.CreateCustomProvider(OAuth2($"gh-{Guid.NewGuid():N}"), new CustomProviderOptions
        {
            Scopes = ["read:user"], Enabled = false, PkceEnabled = false,
            AttributeMapping = new Dictionary<string, object> { ["email"] = "mail", ["verified"] = true, ["rank"] = 2 }
        });

        var sent = server.LastBody("/auth/v1/admin/custom-providers");
        Assert.Contains("\"enabled\":false", sent);
        Assert.Contains("\"pkce_enabled\":false", sent);
        Assert.Contains("\"client_secret\":\"secret-1\"", sent);
        Assert.Equal(CustomProviderType.OAuth2, provider.Type);
        Assert.StartsWith("custom:gh-", provider.Identifier);
        Assert.False(provider.Enabled);
        Assert.Equal(["read:user"], provider.Scopes);
        Assert.Equal("mail", provider.AttributeMapping["email"]);
        Assert.Equal(true, provider.AttributeMapping["verified"]);
        // 2L, not 2: the number sent as an int comes back as a long.
        Assert.Equal(2L, provider.AttributeMapping["rank"]);
        Assert.Equal(new Uri("https://github.example.com/token"), provider.TokenUrl);
        // The stub builds a discovery document only for oidc providers.
        Assert.Null(provider.DiscoveryDocument);
    }

    [Fact]
    public async Task AnOidcProviderGetsTheDiscoveryDocumentOfItsIssuer()
    {
        var provider = await Admin.CreateCustomProvider(
            NewCustomProvider.Oidc("okta", "Okta", "client-2", "secret-2", new Uri("https://okta.example.com")));

        Assert.Equal(CustomProviderType.Oidc, provider.Type);
        Assert.Equal(new Uri("https://okta.example.com/.well-known/openid-configuration"), provider.DiscoveryUrl);
        Assert.Equal(new Uri("https://okta.example.com"), provider.DiscoveryDocument!.Issuer);
        Assert.Equal(new Uri("https://okta.example.com/authorize"), provider.DiscoveryDocument.AuthorizationEndpoint);
        // The stub's document has no scopes_supported, so this shows that a missing list is read
        // as empty rather than null.
        Assert.Empty(provider.DiscoveryDocument.ScopesSupported);
        Assert.True(provider.Enabled);

        // A discovery document may leave out the user info endpoint.
        var reply = server.Store.CustomProviders[provider.Id].DeepClone().AsObject();
        // Editing a deep copy of the stored JSON and reading it directly tests the reader without
        // a request, and it leaves the stored provider unchanged.
        reply["discovery_document"]!.AsObject().Remove("userinfo_endpoint");
        var read = CustomProviderResponse.Read(JsonSerializer.Deserialize<CustomProviderResponse>(reply.ToJsonString()));
        Assert.Null(read.DiscoveryDocument!.UserInfoEndpoint);
        Assert.Equal(new Uri("https://okta.example.com/token"), read.DiscoveryDocument.TokenEndpoint);
    }

    [Fact]
    public async Task AnUpdateSendsOnlyTheSetChangesAndKeepsTheOthers()
    {
        var created = await Admin.CreateCustomProvider(OAuth2($"gh-{Guid.NewGuid():N}"),
            new CustomProviderOptions { Scopes = ["repo"] });

        var updated = await Admin.UpdateCustomProvider(created.Id, new CustomProviderChanges
        {
            Name = "GitHub Enterprise", Options = new CustomProviderOptions { EmailOptional = true }
        });

        // An exact match: only the changes that were set appear, so client_id and scopes are not
        // resent.
        Assert.Equal("""{"name":"GitHub Enterprise","email_optional":true}""", server.LastBody("/auth/v1/admin/custom-providers/"));
        Assert.Equal("GitHub Enterprise", updated.Name);
        Assert.True(updated.EmailOptional);
        // These survive because the stub merges only the settings present in the update body.
        Assert.Equal("client-1", updated.ClientId);
        Assert.Equal(["repo"], updated.Scopes);
        Assert.Equal(created.CreatedAt, updated.CreatedAt);
    }

    [Fact]
    public async Task CustomProviderCallsTheServerRefusesAreThrown()
    {
        // Both refusals reach the test as exceptions thrown by Request, carrying the stub's status
        // and error code.
        var unknown = await Assert.ThrowsAsync<ObvanorException>(() =>
            Admin.UpdateCustomProvider(Guid.NewGuid(), new CustomProviderChanges { Name = "x" }));
        var bareIdentifier = await Assert.ThrowsAsync<ObvanorException>(() => Admin.CreateCustomProvider(OAuth2("custom:")));

        Assert.Equal(404, unknown.StatusCode);
        Assert.Equal(400, bareIdentifier.StatusCode);
        Assert.Equal("validation_failed", bareIdentifier.ErrorCode);
    }

    [Fact]
    public async Task AnSsoProviderIsCreatedFromXmlWithOptionsAndFoundByIdAndResourceId()
    {
        // The space, colons and question mark check that the resource id comes back unchanged from
        // the round trip through the URL path.
        var resourceId = $"urn:acme:sso {Guid.NewGuid():N}?tenant=1";
        var created = await Admin.CreateSsoProvider(SamlMetadata.FromXml(MetadataXml), new SsoProviderOptions
        {
            Domains = ["acme.example.com"], NameIdFormat = SamlNameIdFormat.EmailAddress, ResourceId = resourceId,
            Enabled = false,
            AttributeMapping = new Dictionary<string, SamlAttribute>
            {
                ["email"] = new() { Names = ["mail", "email"], Default = "none", KeepsAllValues = true }
            }
        });
        var byId = await Admin.GetSsoProvider(SsoProviderReference.ById(created.Id));
        var byResourceId = await Admin.GetSsoProvider(SsoProviderReference.ByResourceId(resourceId));

        Assert.Equal("https://idp.example.com/saml", created.Saml.EntityId);
        Assert.False(created.Enabled);
        Assert.Equal(["acme.example.com"], created.Domains);
        Assert.Equal(SamlNameIdFormat.EmailAddress, created.Saml.NameIdFormat);
        var email = created.Saml.AttributeMapping["email"];
        Assert.Equal(["mail", "email"], email.Names);
        Assert.Equal("none", email.Default);
        Assert.True(email.KeepsAllValues);
        Assert.Equal(created.Id, byId.Id);
        Assert.Equal(created.Id, byResourceId.Id);
        Assert.Equal(resourceId, byResourceId.ResourceId);
    }

    [Fact]
    public async Task AnSsoProviderIsCreatedFromAUrlAloneAndAnUnknownReferenceIsNotFound()
    {
        var created = await Admin.CreateSsoProvider(SamlMetadata.FromUrl(new Uri("https://idp.example.com/metadata")));
        var error = await Assert.ThrowsAsync<ObvanorException>(() =>
            Admin.GetSsoProvider(SsoProviderReference.ByResourceId("urn:acme:nobody")));

        // Exact body: without options, no domains, metadata_xml or option keys are sent.
        Assert.Equal("""{"type":"saml","metadata_url":"https://idp.example.com/metadata"}""", server.LastBody("/auth/v1/admin/sso/providers"));
        Assert.Equal(new Uri("https://idp.example.com/metadata"), created.Saml.MetadataUrl);
        // The stub stores disabled as false when the body has none, so Enabled reads true.
        Assert.True(created.Enabled);
        Assert.Empty(created.Domains);
        Assert.Equal(404, error.StatusCode);
        Assert.Equal("sso_provider_not_found", error.ErrorCode);
    }

    [Fact]
    public async Task ALinkIsGeneratedForAKnownEmailOnly()
    {
        var email = StandIn.NewEmail();
        // A plain client signs the user up first, since the stub generates links only for emails
        // it already holds.
        var user = (await server.NewClient().SignUp(email, "password")).User;

        var link = await Admin.GenerateLink("magiclink", email);
        var error = await Assert.ThrowsAsync<ObvanorException>(() => Admin.GenerateLink("magiclink", StandIn.NewEmail()));

        Assert.Equal(user.Id, link.Id);
        Assert.Equal(email, link.Email);
        Assert.Equal("magiclink", link.VerificationType);
        // The stub pads the number to six digits with D6, so 42 becomes "000042" and still
        // matches.
        Assert.Matches("^[0-9]{6}$", link.EmailOtp);
        Assert.Contains($"token={link.HashedToken}&type=magiclink", link.ActionLink);
        Assert.Equal(404, error.StatusCode);
    }

    [Fact]
    public async Task AnAdminCallWithoutTheServiceKeyIsForbidden()
    {
        var error = await Assert.ThrowsAsync<ObvanorException>(() =>
            server.NewClient().GetSsoProvider(SsoProviderReference.ById(Guid.NewGuid())));

        Assert.Equal(403, error.StatusCode);
        Assert.Equal(FailureHint.Reason.NotAdmin, error.Reason);
    }
}
