using Microsoft.AspNetCore.Mvc;
using Roblox;
using Roblox.Logging;
using Roblox.Security;
using web_trunk.Internal.ErrorHandling;
using System.Security.Cryptography;
using System.Text;

namespace web_trunk.Web.Framework.Roblox
{
    public class SignatureFramework : ControllerBase
    {
        public static void Setup()
        {
            PrivateKeyProvider.SetLocalPrivateKey(File.ReadAllText($"{Directory.GetCurrentDirectory()}/Content/Keys/Private.pem"));
            Logger.Log(LogLevel.Info, "Successfully setup Private Key");
        }

        public static string SignJsonResponseForClientFromPrivateKey(object JSONToSign) => SignStringResponseForClientFromPrivateKey(JsonObject.Create(JSONToSign), true);

        public static string SignStringResponseForClientFromPrivateKey(string stringToSign, bool bUseRbxSig = false)
        {
            var service = new CryptoService();
            string result = bUseRbxSig ? service.Sign("%" + stringToSign) : service.SignData(Encoding.UTF8.GetBytes(stringToSign));
            return $"%{result}%{stringToSign}";
        }
    }
}
