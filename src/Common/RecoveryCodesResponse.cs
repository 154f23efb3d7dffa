using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Supabase.Obvanor.Common {

    /// <summary>
    /// Response shape carrying the recovery codes of an MFA factor.
    /// </summary>
    internal sealed record RecoveryCodesResponse
    {
        /// <summary>The MFA factor UUID these codes are bound to.</summary>
        [JsonPropertyName("id")]
        public string? Id { get; init; }

        /// <summary>Factor friendly name.</summary>
        [JsonPropertyName("friendly_name")]
        public string? FriendlyName { get; init; }

        /// <summary>Plain-text recovery codes.</summary>
        [JsonPropertyName("codes")]
        public IReadOnlyList<string>? Codes { get; init; }

        /// <summary>
        /// Convert into the public <see cref="RecoveryCodes"/> shape. Throws
        /// <see cref="Exceptions.ObvanorException"/> when no response was given.
        /// </summary>
        internal static RecoveryCodes Read(RecoveryCodesResponse? response)
        {
            // A null response short-circuits to a null model, so one check below covers the
            // missing-response case.
            var model = response?.ToRecoveryCodes();
            if (model is null)
            {
                // Callers always get a model back or this exception, never a null.
                throw new Exceptions.ObvanorException("The auth server returned no recovery codes.");
            }
            return model;
        }

        /// <summary>
        /// A present response with no codes becomes an empty list rather than failing, so only a
        /// missing response throws.
        /// </summary>
        private RecoveryCodes ToRecoveryCodes() => new()
        {
            FactorId     = Id,
            FriendlyName = FriendlyName,
            Codes        = Codes ?? System.Array.Empty<string>(),
        };
    }
}
