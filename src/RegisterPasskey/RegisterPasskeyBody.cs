using System;
using System.Text.Json;
using System.Text.Json.Serialization;

#nullable enable
namespace Supabase.Obvanor.RegisterPasskey
{
    internal sealed record RegisterPasskeyBody
    {
        [JsonPropertyName("challenge_id")]
        public Guid ChallengeId { get; }

        /// <summary>
        /// The passkey client's new credential, made from the registration options it was given.
        /// </summary>
        [JsonPropertyName("credential")]
        public JsonElement Credential { get; }

        private RegisterPasskeyBody(Guid challengeId, JsonElement credential) =>
            (ChallengeId, Credential) = (challengeId, credential);

        /// <summary>
        /// Only a JSON object is accepted; anything else throws before any request body exists.
        /// </summary>
        internal static RegisterPasskeyBody For(Guid challengeId, JsonElement credential) =>
            credential.ValueKind == JsonValueKind.Object
                ? new RegisterPasskeyBody(challengeId, credential)
                : throw new ArgumentException("The passkey credential must be a JSON object.", nameof(credential));
    }
}
