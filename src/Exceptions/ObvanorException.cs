using System;
using System.Net.Http;

namespace Supabase.Obvanor.Exceptions
{
    /// <summary>
    /// Exception type for exceptions thrown by Obvanor.
    /// </summary>
    public class ObvanorException : Exception
    {
        /// <summary>
        /// Constructs a new <see cref="ObvanorException"/>.
        /// </summary>
        public ObvanorException(string message)
            : base(message) { }

        /// <summary>
        /// Constructs a new <see cref="ObvanorException"/>.
        /// </summary>
        public ObvanorException(string message, Exception innerException)
            : base(message, innerException) { }

        /// <summary>
        /// Constructs a new <see cref="ObvanorException"/> with a typed failure reason.
        /// </summary>
        public ObvanorException(string message, FailureHint.Reason reason)
            : base(message) => Reason = reason;

        /// <summary>
        /// Constructs a new <see cref="ObvanorException"/> with a typed failure reason and an inner exception.
        /// </summary>
        public ObvanorException(string message, FailureHint.Reason reason, Exception innerException)
            : base(message, innerException) => Reason = reason;

        /// <summary>
        /// The underlying HttpResponse (if available).
        /// </summary>
        public HttpResponseMessage? Response { get; internal set; }

        /// <summary>
        /// The raw response content of the underlying HttpResponse.
        /// </summary>
        public string? Content { get; internal set; }

        /// <summary>
        /// The Http status code (if available).
        /// </summary>
        public int StatusCode { get; internal set; }

        /// <summary>
        /// The server-emitted <c>error_code</c> parsed from the response body, when the
        /// platform includes one. e.g. <c>"mfa_factor_name_conflict"</c> or
        /// <c>"over_email_send_rate_limit"</c>. Null if the response had no parseable JSON
        /// body or no <c>error_code</c> field.
        ///
        /// SDKs MUST treat this as an opaque, platform-internal identifier. Do not parse or
        /// branch on this value. Use the typed <see cref="Reason"/> property for branching.
        /// </summary>
        public string? ErrorCode { get; internal set; }

        /// <summary>
        /// Parses <see cref="ErrorCode"/> from <see cref="Content"/> and sets
        /// <see cref="Reason"/>. Called by the request path after the exception is
        /// constructed.
        /// </summary>
        public void AddReason()
        {
            // Content must already be set, since ErrorCode is parsed from it. Calling again
            // re-parses and overwrites both values.
            ErrorCode = FailureHint.ParseErrorCode(Content);
            // Must come after the ErrorCode assignment, because DetectReason derives Reason from
            // this instance's ErrorCode. Without AddReason, Reason stays the constructor's value
            // or the enum default.
            Reason = FailureHint.DetectReason(this);
        }

        /// <summary>
        /// Branch on this typed field for error handling.
        /// Sourced from <see cref="ErrorCode"/> via
        /// <see cref="FailureHint.DetectReason(ObvanorException)"/>.
        /// </summary>
        public FailureHint.Reason Reason { get; private set; }
    }
}
