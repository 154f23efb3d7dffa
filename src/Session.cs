using System.Text.Json.Serialization;

namespace Supabase.Obvanor
{
    /// <summary>
    /// A signed-in user's tokens, as the auth server issues them.
    /// </summary>
    public class Session
    {
        [JsonPropertyName("access_token")]
        public string? AccessToken { get; set; }

        [JsonPropertyName("token_type")]
        public string? TokenType { get; set; }

        [JsonPropertyName("expires_in")]
        public long ExpiresIn { get; set; }

        [JsonPropertyName("refresh_token")]
        public string? RefreshToken { get; set; }

        [JsonPropertyName("user")]
        public User? User { get; set; }
    }
}
