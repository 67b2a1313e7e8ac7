using System.Security.Cryptography;
using System.Text;

namespace web_trunk.Web.Framework.Roblox;

// the key pair that signs answers for the client: read from PEM files, or made anew when they can't be read
public static class RSA4096
{
    private static RSA key;

    // the PEM text of the public and the private key
    public static string[] FetchKeyFromPairs(string PublicKeyPath, string PrivateKeyPath)
        => new[] { File.ReadAllText(PublicKeyPath), File.ReadAllText(PrivateKeyPath) };

    public static void InitializeKeySet(string[] KeySet)
    {
        key = RSA.Create();
        key.ImportFromPem(KeySet[1]);
    }

    // no keys on disk: a fresh 4096-bit pair for this run
    public static void TriggerAbnormalSetup() => key = RSA.Create(4096);

    public static string SignBytes(byte[] data)
        => Convert.ToBase64String(key.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

    public static string Sign(string data) => SignBytes(Encoding.UTF8.GetBytes(data));
}
