/*
 * Salted PBKDF2 (HMAC-SHA-1) password hashes in the form "iterations:salt:hash", salt and hash
 * in Base64. A stored value that is not in that form validates no password.
 */
using System;
using System.Security.Cryptography;

namespace MobileNfcReader.Gui.Models
{
    /// <summary>
    /// CreateHash writes and ValidatePassword reads the same three-part string, and both derive
    /// through Pbkdf2, so any change to Pbkdf2 changes what every stored hash must match.
    /// </summary>
    internal static class PasswordHash
    {
        /// <summary>
        /// 24 salt bytes give a 32-character Base64 field; at validation the stored hash's own
        /// length, not HashByteSize, sets how many bytes are derived.
        /// </summary>
        private const int SaltByteSize = 24;
        private const int HashByteSize = 24;
        private const int Pbkdf2Iterations = 1000;

        /// <summary>
        /// A fresh random salt is drawn on each call, so hashing the same password twice gives two
        /// different strings that both validate.
        /// </summary>
        public static string CreateHash(string password)
        {
            byte[] salt = new byte[SaltByteSize];
            using (var random = new RNGCryptoServiceProvider())
            {
                random.GetBytes(salt);
            }

            byte[] hash = Pbkdf2(password, salt, Pbkdf2Iterations, HashByteSize);
            // The iteration count is written into the string so ValidatePassword uses the stored
            // count; changing Pbkdf2Iterations leaves older hashes valid.
            return Pbkdf2Iterations + ":" + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
        }

        public static bool ValidatePassword(string password, string correctHash)
        {
            if (password == null || correctHash == null)
            {
                return false;
            }

            // Base64 never contains ':', so a well-formed value always splits into exactly three
            // parts.
            string[] parts = correctHash.Split(':');
            int iterations;
            // A count below 1 is rejected here rather than passed to Rfc2898DeriveBytes, which
            // throws for it.
            if (parts.Length != 3 || !int.TryParse(parts[0], out iterations) || iterations < 1)
            {
                return false;
            }

            byte[] salt;
            byte[] hash;
            try
            {
                salt = Convert.FromBase64String(parts[1]);
                hash = Convert.FromBase64String(parts[2]);
            }
            catch (FormatException)
            {
                return false;
            }

            // Rfc2898DeriveBytes throws for a salt under 8 bytes, and an empty hash would leave
            // nothing to differ, so every password would match.
            if (salt.Length < 8 || hash.Length == 0)
            {
                return false;
            }

            // The test hash is derived at the stored hash's length, so both arrays have equal
            // lengths.
            byte[] testHash = Pbkdf2(password, salt, iterations, hash.Length);

            // Compares every byte, so the time taken does not tell how many bytes matched.
            uint difference = (uint)hash.Length ^ (uint)testHash.Length;
            for (int i = 0; i < hash.Length && i < testHash.Length; i++)
            {
                difference |= (uint)(hash[i] ^ testHash[i]);
            }
            return difference == 0;
        }

        /// <summary>
        /// Rfc2898DeriveBytes with only password, salt and count uses HMAC-SHA-1; it is disposed
        /// after the one read.
        /// </summary>
        private static byte[] Pbkdf2(string password, byte[] salt, int iterations, int outputBytes)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, iterations))
            {
                return pbkdf2.GetBytes(outputBytes);
            }
        }
    }
}
