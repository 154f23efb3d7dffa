/*
 * Carries the raw HTTP response and its body text, both kept out of JSON serialization.
 */
using System.Net.Http;
using System.Text.Json.Serialization;

namespace Supabase.Obvanor.Responses
{
    public class BaseResponse
    {
        [JsonIgnore]
        public HttpResponseMessage ResponseMessage { get; set; }

        [JsonIgnore]
        public string Content { get; set; }
    }
}
