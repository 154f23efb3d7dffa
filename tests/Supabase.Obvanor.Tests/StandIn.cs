using System;
using System.Linq;
using System.Threading.Tasks;
using AuthServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Supabase.Obvanor.Tests;

/// <summary>
/// The stand-in auth server, started in-process on a free port of 127.0.0.1.
/// </summary>
public sealed class StandIn : IAsyncLifetime
{
    public const string ServiceKey = "test-service-key";

    private readonly WebApplication app = Program.Build([$"--ServiceKey={ServiceKey}"], 0);

    public string Url { get; private set; } = "";

    public Store Store => app.Services.GetRequiredService<Store>();

    public async Task InitializeAsync()
    {
        await app.StartAsync();
        Url = app.Urls.Single() + "/auth/v1";
    }

    public Task DisposeAsync() => app.DisposeAsync().AsTask();

    public Client NewClient(string key = "anon-key") => new(Url, key);

    /// <summary>
    /// The body of the last request the server got on a route starting with this text.
    /// </summary>
    public string LastBody(string route) => Store.Received.Last(received => received.Route.StartsWith(route)).Body;

    public static string NewEmail() => $"user-{Guid.NewGuid():N}@example.com";
}
