using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;

namespace rbx2017.Web.Framework;

public partial class SignatureFramework : ControllerBase
{
    public static void Setup()
    {
        StartCookieRandomization();
    }

    #region Cookie Randomization
    private static void StartCookieRandomization()
    {
        Task.Run(async () =>
        {
            while (true)
            {   
                foreach (var client in CookieRandomizationFramework.randomized)
                {
                    client.Value.cookies.Add(new Models.CookieResponse()
                    { Cookie = CookieRandomizationFramework.GenerateCookie() });
                }

                await Task.Delay(1000 * 60);
            }
        });
    }
    #endregion

    #region Singing RSA Stuff
    public static string SignJsonResponseForClientFromPrivateKey(object JSONToSign)
    {
        string XmlKey = System.IO.File.ReadAllText(Environment.CurrentDirectory + "\\privateKey.xml");

        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
        rsa.FromXmlString(XmlKey);

        var serializedData = System.Text.Encoding.UTF8.GetBytes(JsonSerializer.Serialize(JSONToSign) + "\r\n");

        var signature = rsa.SignData(serializedData, CryptoConfig.MapNameToOID("SHA1"));

        return "--rbxsig%" + Convert.ToBase64String(signature) + "%" + System.Text.Encoding.UTF8.GetString(serializedData);
    }

    public static string SignStringResponseForClientFromPrivateKey(string stringToSign,bool bUseRbxSig = false)
    {
        string XmlKey = System.IO.File.ReadAllText(Environment.CurrentDirectory + "\\privateKey.xml");

        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
        rsa.FromXmlString(XmlKey);

        var serializedData = System.Text.Encoding.UTF8.GetBytes(stringToSign + "\r\n");

        var signature = rsa.SignData(serializedData, CryptoConfig.MapNameToOID("SHA1"));
        return bUseRbxSig ? "--rbxsig2%" + Convert.ToBase64String(signature) + "%" + System.Text.Encoding.UTF8.GetString(serializedData) :
        "--rbxsig%" + Convert.ToBase64String(signature) + "%" + System.Text.Encoding.UTF8.GetString(serializedData);

    }
    #endregion
}
