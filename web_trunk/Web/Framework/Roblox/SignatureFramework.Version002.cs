/*
 * Signs response text with the RSA4096 helper and loads its key pair. JSON is first serialised to
 * text, then signed either as UTF-8 bytes through SignBytes or as a string through Sign. Setup002
 * must run before signing so the key set is initialised. On a load failure it either sets
 * OnlineStatus and triggers an abnormal setup, or logs a critical error.
 */
#nullable enable
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using web_trunk.Objects;
using web_trunk.Services;

namespace web_trunk.Web.Framework.Roblox
{
    public partial class SignatureFramework : ControllerBase
    {
        private static string SignJsonResponseForClientFromPrivateKey002(
            object JSONToSign)
        {
            // JObject.ToString with no arguments produces indented JSON, so the signature covers
            // that exact indented text.
            return SignStringResponseForClientFromPrivateKey(
                stringToSign: JObject
                    .FromObject(JSONToSign)
                    .ToString());
        }

        private static string SignStringResponseForClientFromPrivateKey002(
            string stringToSign,
            bool bUseRbxSig = false)
        {

            // Either the global setting or the per-call flag selects the byte-signing path.
            if (Settings.ShouldUseRBXSigFunction || bUseRbxSig)
            {
                return RSA4096.SignBytes(
                    Encoding.UTF8.GetBytes(stringToSign));
            } else
            {
                return RSA4096.Sign(stringToSign);
            }
        }

        private static void Setup002()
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
                // Once any failure has set OnlineStatus to true, later failures only log.
                if(!Settings.OnlineStatus)
                {
                    Settings.OnlineStatus = true;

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
