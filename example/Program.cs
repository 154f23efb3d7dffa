// Signs up by email against the auth server, then prints the session's user and its claims.
// Usage: dotnet run --project example -- <auth URL> <API key> [email]
using System;
using System.Collections.Generic;
using Supabase.Obvanor;
using Supabase.Obvanor.SignUp;

var client = new Client(args[0], args[1]);
var email = args.Length > 2 ? args[2] : $"someone-{Guid.NewGuid():N}@example.com";

var state = await client.SignUp(email, "a long password",
    new SignUpOptions { Data = new Dictionary<string, object> { ["plan"] = "example" } });
Console.WriteLine($"user {state.User.Id} <{state.User.Email}> plan={state.User.UserMetadata["plan"]}");

var claims = client.GetClaims();
Console.WriteLine($"claims sub={claims.Subject} aud={string.Join(",", claims.Audience ?? [])} role={claims.Role} " +
                  $"expires {DateTimeOffset.FromUnixTimeSeconds(claims.ExpiresAt):u}");
