/*
 * Sends SOAP XML to RCC processes over HTTP and coordinates render and game jobs through shared
 * state. A render registers the job in the Status dictionaries, posts a thumbnail job, then polls
 * every 100 ms. Polling stops when a result appears, the baton changes, or the expiry passes, and
 * the method cleans up and reads the cached file. Game servers are opened through PostToRccGS and
 * recorded in RobloxApiFramework.CurrentGameServerPorts, which ExecuteScript checks before sending
 * a script. Both posting helpers derive the target port by subtracting 53640 from the port in the
 * URL and send to Settings.ServerIP.
 */
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using web_trunk.Objects;
using web_trunk.Services;
using web_trunk.Services.Internal;

namespace web_trunk.Web.Framework.Roblox
{
    public partial class SoapFramework
    {
        private static async Task<string?> PostToRcc002(string URL, string XML, string SOAPAction)
        {
            try
            {
                int networkPort = int.Parse(URL.Split(":")[2]);

                if (ServerService.IsRoccheetVersion())
                {
                    if (XML.Contains("<ScriptName xsi:nil=\"true\"></ScriptName>"))
                    {
                        // For this server version, a request with a nil script name gets a fixed
                        // reply and nothing is sent.
                        return  "<Security><scriptName xsi:nil=\"true\"></scriptName></Security><Result>ABC</Security>";
                    }
                }

                // #BaseUrl is answered locally with a signed envelope holding the base URL, and no
                // RCC is contacted.
                if (SOAPAction == "#BaseUrl")
                {
                    Console.WriteLine("BASEURL:");

                    return SignatureFramework.SignStringResponseForClientFromPrivateKey(
                        $@"<SOAP-ENV:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:SOAP-ENC=""http://schemas.xmlsoap.org/soap/encoding/"" xmlns:SOAP-ENV=""http://schemas.xmlsoap.org/soap/envelope/"">
<SOAP-ENV:Body><BaseUrl>{Settings.BaseUrl}</BaseUrl></SOAP-ENV:Body></SOAP-ENV:Envelope>
    ");
                }


                // Example: port 64989 minus 53640 gives 11349, so the request goes to
                // ServerIP:11349.
                int port = networkPort - 53640;
                string DesiredServer = Settings.ServerIP + ":" + port;

                Console.WriteLine("SERVER IP: " + DesiredServer);

                // A new HttpClient is created for each call.
                var Http = new HttpClient()
                {
                    BaseAddress = new Uri("http://" + DesiredServer)
                };
                // PostAsync does not throw on error status codes, so a non-success response body
                // is still returned as text.
                return await (await Http.PostAsync("/", new StringContent(XML,
                    Encoding.UTF8, "text/xml"))).Content.ReadAsStringAsync();
                
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error with POST request: " + ex);
                // Every failure, from parsing to network errors, is logged and turned into null.
                return null;
            }
        }

        /// <summary>
        /// Posts in the same way but discards the response. It has no canned branches and rethrows
        /// after logging, so callers see the failure.
        /// </summary>
        private static async Task PostToRccGS002(string URL, string XML, string SOAPAction)
        {
            try
            {
                int networkPort = int.Parse(URL.Split(":")[2]);


                Console.WriteLine($"URL: {URL}, Port: {networkPort}");

                int port = networkPort - 53640;
                string DesiredServer = Settings.ServerIP + ":" + port;

                Console.WriteLine($"DesiredServerIP: {DesiredServer}, Port: {port}");

                var Http = new HttpClient()
                {
                    BaseAddress = new Uri("http://" + DesiredServer)
                };
                await Http.PostAsync("/", new StringContent(XML,
                    Encoding.UTF8, "text/xml"));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error with POST request: " + ex);
                throw;
            }
        }

        public static async Task<string> RequestPlayerRender(
            string RenderType,
            string AvatarType,
            long userId,
            string BaseUrl,
            long JobExpiration,
            string JobName)
        {
            // Earlier state for this name is cleared first because the Add calls below throw on an
            // existing key. Remove on a missing key does nothing.
            Status.JobExpiration.Remove(JobName);
            Status.ExpectReport.Remove(JobName);
            if (Status.JobResults.ContainsKey(JobName))
            {
                Status.JobResults.Remove(JobName);
            }

            if (!Status.Batons.ContainsKey(JobName))
            {
                // An existing baton value is kept, and the polling loop runs only while the value
                // is thumbnailbaton.
                Status.Batons.Add(JobName, "thumbnailbaton"); // must be this!
            }

            if (!Status.GUIDToCharacterApp.ContainsKey(JobName))
            {
                Status.GUIDToCharacterApp.Add(JobName, $"{BaseUrl}/v1.1/avatar-fetch/?UserId={userId}");
            }
            // Example: JobExpiration 30 sets a deadline 30 seconds from now in Unix milliseconds.
            Status.JobExpiration.Add(JobName, DateTimeOffset.Now.AddSeconds(JobExpiration).ToUnixTimeMilliseconds());
            Status.ExpectReport.Add(JobName, DateTimeOffset.Now.AddSeconds(JobExpiration).ToUnixTimeMilliseconds());

            string SOAPRequest = GenerateXMLRequest.GenerateCreameThumbnailJob(
            RenderType: RenderType,
                JobName: JobName,
                UserId: userId,
                bIsAsset: false,
                AssetId: 0);

            // The candidate URL is passed as returned. The reply is ignored, so a null result only
            // means waiting until the deadline.
            await PostToRcc(URL: WebRCCHandler.FetchCandidateRCC(),
                XML: SOAPRequest,
                SOAPAction: "BatchJobEx");

            // Thread.Sleep blocks the thread between checks. With a 30-second expiry, that is up
            // to about 300 checks.
            while (Status.Batons[JobName] == "thumbnailbaton" && DateTimeOffset.Now.ToUnixTimeMilliseconds() < Status.JobExpiration[JobName] && !Status.JobResults.ContainsKey(JobName))
            {
                // Always give the IIS server time to breathe
                Thread.Sleep(100);
            }

            Status.JobExpiration.Remove(JobName);
            Status.ExpectReport.Remove(JobName);
            rbx_asset_cache cache;
            // Without a result, the baton and character entry are removed and null is returned.
            if (!Status.JobResults.TryGetValue(JobName, out cache))
            {
                Status.Batons.Remove(JobName);
                Status.GUIDToCharacterApp.Remove(JobName);
                return null;
            }

            Status.Batons.Remove(JobName);
            Status.GUIDToCharacterApp.Remove(JobName);

            // The cached asset is located through PostProcessName, and a null path also yields
            // null.
            string cacheUrl = AssetService.PostProcessName(cache.path, cache.hash, cache.contenttype);
            if (cacheUrl == null)
            {
                return null;
            }
            return System.IO.File.ReadAllText(cacheUrl);
        }

        /// <summary>
        /// Unlike the player render, this does not clear earlier entries, so a job name already in
        /// JobExpiration makes Add throw inside the returned task. Failures return "" instead of
        /// null.
        /// </summary>
        private static async Task<string> RequestAssetRender002(long assetId, int jobExpiration, string jobName)
        {
            // add to current cam in dictionary
            Status.JobExpiration.Add(jobName, (DateTimeOffset.Now.AddSeconds(jobExpiration).ToUnixTimeMilliseconds()));
            Status.ExpectReport.Add(jobName, (DateTimeOffset.Now.AddSeconds(jobExpiration).ToUnixTimeMilliseconds()));
            if (!Status.Batons.ContainsKey(jobName))
            {
                Status.Batons.Add(jobName, "thumbnailbaton"); // must be this!
            }

            await PostToRcc(URL: $"http://{WebRCCHandler.FetchCandidateRCC()}",
             XML: GenerateXMLRequest.GenerateCreameThumbnailJob(
                 RenderType: "Thumbnail",
                 JobName: jobName,
                 UserId: 1,
                 bIsAsset: true,
                 AssetId: assetId
             ),
             SOAPAction: "BatchJobEx");

            // Same polling exit rules as the player render.
            while (Status.Batons[jobName] == "thumbnailbaton" && DateTimeOffset.Now.ToUnixTimeMilliseconds() < Status.JobExpiration[jobName] && !Status.JobResults.ContainsKey(jobName))
            {
                // Always give the IIS server time to breathe
                Thread.Sleep(100);
            }

            Status.JobExpiration.Remove(jobName);
            Status.ExpectReport.Remove(jobName);
            if (!Status.JobResults.TryGetValue(jobName, out rbx_asset_cache cache))
            {
                Status.Batons.Remove(jobName);
                return "";
            }

            Status.Batons.Remove(jobName);

            string cacheUrl = AssetService.PostProcessName(cache.path, cache.hash, cache.contenttype);

            if (cacheUrl == null)
            {
                return "";
            }

            return System.IO.File.ReadAllText(cacheUrl);
        }

        private static async Task<string?> StartGameServer002(
            int mainRCCPort,
            int networkServerPort,
            long placeId,
            int jobExpiration,
            string jobId,
            int MaxPlayers = 30)
        {
            // A job id that is already registered returns "" without posting.
            if (RobloxApiFramework.CurrentGameServerPorts.ContainsKey(jobId))
            {
                return "";
            }



            // The RCC port passed in the payload is mainRCCPort minus 53640, matching the offset
            // the posting helpers use.
            string payload = GenerateXMLRequest.GenerateOpenGame(
                .0625,
                mainRCCPort - 53640,
                placeId,
                $"{Settings.BaseUrl}/game/placelauncher.ashx?ticket",
                jobExpiration,
                jobId,
                "AlRoblox Database",
                MaxPlayers);

            await PostToRccGS(
                URL: Settings.RCCIP + mainRCCPort,
                XML: payload,
                SOAPAction: "OpenGame");

            // add to current cam in dictionary
            RobloxApiFramework.CurrentGameServerPorts.Add(jobId, networkServerPort);

            // Reads a file relative to the working directory and throws if it is missing.
            return System.IO.File.ReadAllText($"data/temp/{jobId}_body.txt");
        }

        public static async Task<string?> ExecuteScript(
            string Script,
            string ScriptName,
            string JobId)
        {
            // Scripts are sent only to jobs registered by StartGameServer002, and any other id
            // returns "".
            if (!RobloxApiFramework.CurrentGameServerPorts.ContainsKey(JobId))
            {
                return "";
            }

            await PostToRccGS(
                URL: Settings.RCCIP + (Settings.RCCServicePort + RobloxApiFramework.CurrentGameServerPorts[JobId] - 53640), // the job's RCCService, not its game port
                XML: GenerateXMLRequest.GenerateExecuteScript(Script, ScriptName, JobId),
                SOAPAction: "ExecuteJob");

            // Same per-job body file as StartGameServer002.
            return System.IO.File.ReadAllText($"data/temp/{JobId}_body.txt");
        }
    }
}
