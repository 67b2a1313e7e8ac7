using System.Security.Cryptography;

namespace web_trunk.Web.Framework.Roblox;

public partial class SignatureFramework
{
    // the DER bytes of a PEM key: the base64 between its BEGIN and END lines
    private static byte[] DecodePEMKey(string pem)
        => Convert.FromBase64String(string.Concat(pem.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0 && !line.StartsWith("-----"))));

    // an RSA private key from its DER bytes, PKCS#1 (openssl genrsa -traditional) or PKCS#8
    private static RSACryptoServiceProvider DecodeX509PrivateKey(byte[] der)
    {
        var provider = new RSACryptoServiceProvider();
        try
        {
            provider.ImportRSAPrivateKey(der, out _);
        }
        catch (CryptographicException)
        {
            provider.ImportPkcs8PrivateKey(der, out _);
        }
        return provider;
    }
}
