/*
 * Generates random keys of a requested length from a 72-character alphabet of letters, digits and
 * ten symbols. Up to 32 characters come from a SHA-256 hash of a new GUID plus the current tick
 * count, with each hash byte mapped into the alphabet; any further characters come from the
 * cryptographic random generator. Keys of length 3 or more are regenerated until they contain a
 * digit, a letter and a symbol.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MELDADEX.Framework.Helpers
{
    public static class UniqueKeyHelper
    {
        private static readonly char[] characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789!@#$%^&*()".ToCharArray();

        private static readonly RandomNumberGenerator randomGenerator = RandomNumberGenerator.Create();

        public static string GenerateUniqueKey(int length)
        {
            if (length <= 0)
            {
                throw new ArgumentException("Length must be a positive integer", nameof(length));
            }

            // Combine multiple sources of randomness
            var randomInput = $"{Guid.NewGuid().ToString()}{DateTime.Now.Ticks}";
            using (var sha256 = SHA256.Create())
            {
                var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(randomInput));
                var result = new StringBuilder();

                foreach (var b in hashBytes)
                {
                    // Each byte indexes the alphabet by remainder, e.g. byte 200 gives 200 % 72 =
                    // 56, which is '4'.
                    result.Append(characters[b % characters.Length]);
                }

                // SHA-256 yields 32 bytes, so at most 32 hash characters are kept; a length of 10
                // keeps the first 10.
                var finalString = result.ToString().Substring(0, Math.Min(length, result.Length));

                // If the length required is more than what's in hash, we pad with random characters
                while (finalString.Length < length)
                {
                    var randomBytes = new byte[1];
                    randomGenerator.GetBytes(randomBytes);
                    var random = randomBytes[0] % characters.Length;
                    finalString += characters[random];
                }

                bool containsDigit = finalString.Any(char.IsDigit);
                bool containsLetter = finalString.Any(char.IsLetter);
                bool containsSpecialChar = finalString.Any(c => "!@#$%^&*()".Contains(c));

                // Each retry uses a fresh GUID and fresh random bytes until all three classes
                // appear; keys of length 1 or 2 cannot hold all three and are returned as they
                // are.
                if (length >= 3 && (!containsDigit || !containsLetter || !containsSpecialChar))
                    return GenerateUniqueKey(length);

                return finalString;
            }
        }
    }

}
