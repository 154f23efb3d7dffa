using System.Text.Json;

namespace Supabase.Obvanor.Exceptions
{
    /// <summary>
    /// Turns the auth server's <c>error_code</c> into a typed <see cref="Reason"/> to branch on.
    /// </summary>
    public static class FailureHint
    {
        public enum Reason
        {
            Unknown,
            UserBadPhoneNumber,
            UserAlreadyRegistered,
            TooManyRequests,
            NoSession,
            NotAdmin
        }

        /// <summary>
        /// The <c>error_code</c> string of a JSON error body; null for a body that is not a JSON
        /// object or has no such string.
        /// </summary>
        public static string? ParseErrorCode(string? content)
        {
            if (string.IsNullOrEmpty(content))
                return null;

            try
            {
                using var document = JsonDocument.Parse(content);
                return document.RootElement.ValueKind == JsonValueKind.Object
                       && document.RootElement.TryGetProperty("error_code", out var code)
                       && code.ValueKind == JsonValueKind.String
                    ? code.GetString()
                    : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static Reason DetectReason(ObvanorException exception) =>
            exception.ErrorCode switch
            {
                "user_already_exists" => Reason.UserAlreadyRegistered,
                "over_request_rate_limit" or "over_email_send_rate_limit" or "over_sms_send_rate_limit" =>
                    Reason.TooManyRequests,
                "no_authorization" => Reason.NoSession,
                "not_admin" => Reason.NotAdmin,
                _ => Reason.Unknown
            };
    }
}
