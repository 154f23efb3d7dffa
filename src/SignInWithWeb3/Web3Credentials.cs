/*
 * Validates and normalizes a wallet-signed sign-in message for one of two chains. The private
 * constructor leaves ForSolana and ForEthereum as the only ways to build an instance. Each factory
 * rejects a blank message and turns the signature into the string form its chain uses: base64url
 * for Solana bytes, 0x-prefixed hex for Ethereum.
 */
using System;
using System.Linq;
using Microsoft.IdentityModel.Tokens;

#nullable enable
namespace Supabase.Obvanor.SignInWithWeb3
{
    /// <summary>
    /// The result of signing a sign-in message with a Web3 wallet.
    /// </summary>
    public sealed record Web3Credentials
    {
        private const string Solana = "solana";
        private const string Ethereum = "ethereum";
        /// <summary>
        /// Raw signature bytes; 64 bytes encode to 86 base64url characters with the padding left
        /// off.
        /// </summary>
        private const int SolanaSignatureLength = 64;
        /// <summary>
        /// Hex digits counted after any prefix is removed: 65 bytes times two.
        /// </summary>
        private const int EthereumSignatureHexLength = 130;
        private const string HexPrefix = "0x";

        private Web3Credentials(string chain, string message, string signature)
        {
            Chain = chain;
            Message = message;
            Signature = signature;
        }

        internal string Chain { get; }
        internal string Message { get; }
        internal string Signature { get; }

        /// <summary>
        /// Creates credentials from a message and the raw bytes a wallet signed it with.
        /// </summary>
        public static Web3Credentials ForSolana(string message, byte[] signature) =>
            new(Solana, RequireMessage(message), EncodeSolanaSignature(signature));

        /// <summary>
        /// Creates credentials from a message and a 65-byte hex signature, with or without a <c>0x</c> prefix.
        /// </summary>
        public static Web3Credentials ForEthereum(string message, string signature) =>
            new(Ethereum, RequireMessage(message), PrefixEthereumSignature(signature));

        private static string RequireMessage(string message)
        {
            if (string.IsNullOrWhiteSpace(message)) throw new ArgumentException("The sign-in message must not be blank.", nameof(message));
            return message;
        }

        private static string EncodeSolanaSignature(byte[] signature)
        {
            if (signature is null || signature.Length != SolanaSignatureLength) throw new ArgumentException("A Solana signature is 64 bytes long.", nameof(signature));
            return Base64UrlEncoder.Encode(signature);
        }

        private static string PrefixEthereumSignature(string signature)
        {
            var hex = WithoutHexPrefix(signature);
            // Checks run on the prefix-free string, so 0xab… and ab… with the same 130 digits both
            // pass, while a null signature fails because hex is null.
            var isValid = hex != null && hex.Length == EthereumSignatureHexLength && hex.All(Uri.IsHexDigit);
            if (!isValid) throw new ArgumentException("An Ethereum signature is 65 bytes of hex, with or without the 0x prefix.", nameof(signature));

            // The prefix is always put back, so both accepted input forms give the same stored
            // value.
            return HexPrefix + hex;
        }

        /// <summary>
        /// The ordinal match strips only a lowercase 0x; an uppercase 0X stays in place and then
        /// fails validation.
        /// </summary>
        private static string? WithoutHexPrefix(string signature) =>
            signature?.StartsWith(HexPrefix, StringComparison.Ordinal) == true
                ? signature[HexPrefix.Length..]
                : signature;
    }
}
