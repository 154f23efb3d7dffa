/*
 * Extends the User model with the fields of a generated link, each mapped to a snake_case JSON
 * name, so one response body fills both user and link data.
 */
using System.Text.Json.Serialization;

namespace Supabase.Obvanor.Responses
{
    public class GenerateLinkResponse : User
    {
        [JsonPropertyName("action_link")]
        public string ActionLink { get; set; }

        [JsonPropertyName("email_otp")]
        public string EmailOtp { get; set; }

        [JsonPropertyName("hashed_token")]
        public string HashedToken { get; set; }

        [JsonPropertyName("redirect_to")]
        public string RedirectTo { get; set; }

        [JsonPropertyName("verification_type")]
        public string VerificationType { get; set; }
    }
}
