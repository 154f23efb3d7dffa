/*
 * Builds the body that completes a passkey sign-in by pairing a challenge id with the client's
 * credential. The private constructor leaves For as the only way to create one.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

#nullable enable
namespace Supabase.Obvanor.SignInWithPasskey
{
    internal sealed record SignInWithPasskeyBody
    {
        [JsonPropertyName("challenge_id")]
        public Guid ChallengeId { get; }

        /// <summary>
        /// The passkey client's response to the options it was given.
        /// </summary>
        [JsonPropertyName("credential")]
        public JsonElement Credential { get; }

        private SignInWithPasskeyBody(Guid challengeId, JsonElement credential) =>
            (ChallengeId, Credential) = (challengeId, credential);

        /// <summary>
        /// Only a JSON object is accepted: a credential parsed from an array, string or null token
        /// throws ArgumentException naming credential.
        /// </summary>
        internal static SignInWithPasskeyBody For(Guid challengeId, JsonElement credential) =>
            credential.ValueKind == JsonValueKind.Object
                ? new SignInWithPasskeyBody(challengeId, credential)
                : throw new ArgumentException("The passkey assertion must be a JSON object.", nameof(credential));
    }
}
