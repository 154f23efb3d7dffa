/*
 * Holds the user fields read from auth-server JSON under their snake_case names. UserMetadata
 * starts empty, so a reply without user_metadata still gives a usable dictionary.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Supabase.Obvanor
{
    /// <summary>
    /// A user of the auth server.
    /// </summary>
    public class User
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        [JsonPropertyName("email")]
        public string? Email { get; set; }

        [JsonPropertyName("phone")]
        public string? Phone { get; set; }

        [JsonPropertyName("user_metadata")]
        public Dictionary<string, object> UserMetadata { get; set; } = new();
    }
}
