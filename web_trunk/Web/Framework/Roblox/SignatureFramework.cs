/*
 * Signs responses with an RSA private key that Setup loads once into the static parameters. Setup
 * must run before any signing, because each signing call imports those parameters into a new
 * provider. The text is signed as UTF-8 bytes with SHA-256.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;

using web_trunk.Web.Framework.Roblox;

namespace web_trunk.Web.Framework.Roblox;

public partial class SignatureFramework : ControllerBase {
    #region Variables
    private static RSAParameters parameters;

    public static void Setup() {
        using var sr = new StreamReader(System.IO.File.OpenRead($"{Settings.FilesDirectory}/Keys/PrivateKey.pem"));

        string privateKeyText = sr.ReadToEnd();
        byte[] PrivateKey = DecodePEMKey(privateKeyText);

        RSACryptoServiceProvider prov = DecodeX509PrivateKey(PrivateKey);
        parameters = prov.ExportParameters(true);
    }
    #endregion

        
    public static string SignJsonResponseForClientFromPrivateKey(object JSONToSign)
    {
        string stringToSign = Newtonsoft.Json.JsonConvert.SerializeObject(JSONToSign);
        // The result has the form "--rbxsig%<base64 signature>%<json>", and the signature covers
        // exactly the appended JSON text.
        return "--rbxsig%" + SignStringResponseForClientFromPrivateKey(stringToSign) + "%" + stringToSign;
    }

    public static string SignStringResponseForClientFromPrivateKey(string stringToSign, bool bUseRbxSig = false)
    {

            var rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(parameters);
            var data = System.Text.Encoding.UTF8.GetBytes(stringToSign);
            // bUseRbxSig does not affect the output. This method returns only the base64
            // signature.
            return Convert.ToBase64String(rsa.SignData(data,
                new SHA256CryptoServiceProvider()));

    }
}
