/*
 * Hashes passwords with Argon2id and checks them against the stored form. Settings are a 16-byte
 * random salt, memory 1024, one iteration, one lane and a 16-byte output. The stored form is
 * "$argon2$m=1024,t=1,p=1$<salt>$<hash>$" in base64. Verify004 recomputes this string with the
 * stored salt and compares the two.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Npgsql;

namespace web_trunk.Web.Framework.Website;

public partial class HashFramework
{
    private static byte[] GenerateSalt004()
    {
        var salt = new byte[16];
        using (var rng = RandomNumberGenerator.Create())
        {
            rng.GetBytes(salt);
        }

        return salt;
    }

    private static string Hash004(string password)
    {
        var saltBytes = GenerateSalt();

        var argon2 = new Konscious.Security.Cryptography.Argon2id(Encoding.UTF8.GetBytes(password));

        argon2.Salt = saltBytes;
        argon2.DegreeOfParallelism = 1; // core count
        argon2.MemorySize = 1024;
        argon2.Iterations = 1;
        var passwordHash = argon2.GetBytes(16);

        var sb = new StringBuilder($"$argon2$m=1024,t=1,p=1${Convert.ToBase64String(saltBytes)}");

        sb.Append($"${Convert.ToBase64String(passwordHash)}$");

        return sb.ToString();
    }

    private static bool Verify004(string hash, string password)
    {
        // The trailing "$" leaves an empty last item, so [^3] is the salt.
        // "$argon2$m=1024,t=1,p=1$S$H$" splits into "", "argon2", "m=1024,t=1,p=1", "S", "H", "".
        var saltStr = hash.Split("$")[^3];
        var salt = Convert.FromBase64String(saltStr);

        var argon2 = new Konscious.Security.Cryptography.Argon2id(Encoding.UTF8.GetBytes(password));
        argon2.Salt = salt;
        argon2.DegreeOfParallelism = 1;
        argon2.MemorySize = 1024;
        argon2.Iterations = 1;
        var passwordHash = argon2.GetBytes(16);

        var newHash = $"$argon2$m=1024,t=1,p=1${Convert.ToBase64String(salt)}${Convert.ToBase64String(passwordHash)}$";

        // The whole strings are compared, so stored parameters other than m=1024,t=1,p=1 never
        // match.
        return hash == newHash;
    }
}
