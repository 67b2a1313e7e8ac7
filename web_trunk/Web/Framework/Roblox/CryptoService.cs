using System.Security.Cryptography;
using System.Text;

namespace web_trunk.Web.Framework.Roblox;

// the private key set for this machine, from its PEM text
public static class PrivateKeyProvider
{
    public static RSA LocalPrivateKey { get; private set; }

    public static void SetLocalPrivateKey(string pem)
    {
        var key = RSA.Create();
        key.ImportFromPem(pem);
        LocalPrivateKey = key;
    }
}

// base64 RSA (SHA-1, PKCS#1) signatures made with the local private key
public class CryptoService
{
    public string SignData(byte[] data)
        => Convert.ToBase64String(PrivateKeyProvider.LocalPrivateKey.SignData(data, HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));

    public string Sign(string data) => SignData(Encoding.UTF8.GetBytes(data));
}
