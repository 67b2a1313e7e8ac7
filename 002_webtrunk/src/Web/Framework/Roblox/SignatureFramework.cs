#nullable enable
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using web_trunk.Objects;
using web_trunk.Services;

namespace web_trunk.Web.Framework.Roblox
{
    public class SignatureFramework : ControllerBase
    {
        public static string SignJsonResponseForClientFromPrivateKey(
            object JSONToSign)
        {
            return SignStringResponseForClientFromPrivateKey(
                stringToSign: JObject
                    .FromObject(JSONToSign)
                    .ToString());
        }

        public static string SignStringResponseForClientFromPrivateKey(
            string stringToSign,
            bool bUseRbxSig = false)
        {

            if (Configuration.ShouldUseRBXSigFunction || bUseRbxSig)
            {
                return RSA4096.SignBytes(
                    Encoding.UTF8.GetBytes(stringToSign));
            } else
            {
                return RSA4096.Sign(stringToSign);
            }
        }

        public static void Setup()
        {
            try
            {
                // Get some digital signature keys
                string[] KeySet = RSA4096.FetchKeyFromPairs(
                    PublicKeyPath: "/keys/public_key.pem",
                    PrivateKeyPath: "/keys/private_key.pem"
                );

                RSA4096.InitializeKeySet(KeySet);
            } catch (Exception)
            {
                if(!Configuration.OnlineStatus)
                {
                    Configuration.OnlineStatus = true;
                    RSA4096.TriggerAbnormalSetup();
                } else
                {
                    Logger.LogOutput("Critical Error", 
                        "The digital signature keys could not be fetched! (keys/public_key.pem, keys/private_key.pem does not exist)");
                }
                
            }
        }
    }
}
