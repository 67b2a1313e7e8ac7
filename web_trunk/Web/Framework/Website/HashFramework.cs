/*
 * Hashes and checks passwords with PBKDF2-SHA256 over 100000 iterations and a 16-byte random salt,
 * storing both as "base64salt:base64hash". Hash produces that string; Verify parses it and derives
 * the hash again from the submitted password.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Security.Cryptography;

namespace web_trunk.Web.Framework.Website
{
    public partial class HashFramework : ControllerBase
    {
        public static byte[] GenerateSalt() {
            byte[] salt = new byte[16];
           
            // The salt comes from the cryptographic random generator, so each Hash call stores a
            // different string for the same password.
            RandomNumberGenerator numberGenerator = RandomNumberGenerator.Create();
            
            numberGenerator.GetBytes(salt);
            return salt;
        }
        public static string Hash(string password) {
            byte[] salt = GenerateSalt();
            byte[] data = Rfc2898DeriveBytes.Pbkdf2(System.Text.Encoding.UTF8.GetBytes(password), salt, 100000, HashAlgorithmName.SHA256, 32);

            return $"{Convert.ToBase64String(salt)}:{Convert.ToBase64String(data)}";
        }
        public static bool Verify(string hash, string password) {
            // Base64 never contains ":", so a well-formed value splits into exactly two parts. A
            // null hash, extra colons or a null password all give false.
            string[] parts = (hash ?? "").Split(':');
            if (parts.Length != 2 || password == null)
                return false;

            byte[] salt;
            byte[] expected;
            try {
                salt = Convert.FromBase64String(parts[0]);
                expected = Convert.FromBase64String(parts[1]);
            } catch (FormatException) {
                return false;
            }
            if (expected.Length == 0)
                return false;

            // Derives as many bytes as were stored, so the check follows the stored length.
            // FixedTimeEquals compares without stopping at the first differing byte.
            byte[] data = Rfc2898DeriveBytes.Pbkdf2(System.Text.Encoding.UTF8.GetBytes(password), salt, 100000, HashAlgorithmName.SHA256, expected.Length);
            return CryptographicOperations.FixedTimeEquals(data, expected);
        }
    }
}
