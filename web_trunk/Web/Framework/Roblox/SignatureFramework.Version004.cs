/*
 * Loads the PEM private key from Content/Keys/Private.pem under the working directory into
 * PrivateKeyProvider, then signs response text with CryptoService. Output takes the form
 * %signature%body.
 */
using Microsoft.AspNetCore.Mvc;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace web_trunk.Web.Framework.Roblox
{
    public partial class SignatureFramework : ControllerBase
    {
        private static void Setup004()
        {
            PrivateKeyProvider.SetLocalPrivateKey(System.IO.File.ReadAllText(
$"{Directory.GetCurrentDirectory()}/Content/Keys/Private.pem"));
            Logger.Log(LogLevel.Information, "Successfully setup Private Key");
        }

        private static string SignJsonResponseForClientFromPrivateKey004(object JSONToSign) => SignStringResponseForClientFromPrivateKey(JsonSerializer.Serialize(JSONToSign), true);

        private static string SignStringResponseForClientFromPrivateKey004(string stringToSign, bool bUseRbxSig = false)

        {
            var service = new CryptoService();
            // JSON responses always take the bUseRbxSig path, which signs "%" plus the text. For
            // example, body {"a":1} is signed as %{"a":1} and returned as %sig%{"a":1}.
            string result = bUseRbxSig ? service.Sign("%" + stringToSign) : service.SignData(Encoding.UTF8.GetBytes(stringToSign));
            return $"%{result}%{stringToSign}";
        }
    }
}
