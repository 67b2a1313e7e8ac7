using System.Diagnostics;
using System.Xml.Serialization;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Framework.Roblox;

public partial class RobloxApiFramework
{
    static readonly SemaphoreSlim StartingGameServer = new(1, 1);

    // the key of a new join ticket of the user for the place the request names (placeId); when GameFramework has no
    // game server running for the place, one is started through RCC (SoapFramework): the n-th free slot gives it the
    // game port 53640 + n and its RCCService the SOAP port Settings.RCCServicePort + n; one request at a time looks for
    // and starts a server, so that joins that arrive together share one server and never one slot
    private async Task<string> GenerateJoinScript(long userId = 0)
    {
        var placeId = long.Parse(Request.Query["placeId"]);
        string jobId;
        await StartingGameServer.WaitAsync();
        try
        {
            if (!GameFramework.CurrentPlaceIdsInUse.TryGetValue(placeId, out jobId))
            {
                jobId = Guid.NewGuid().ToString();
                var slot = Enumerable.Range(0, int.MaxValue).First(n => !GameFramework.CurrentGameServerPorts.ContainsValue(53640 + n));
                var processId = await SoapFramework.StartGameServer(Settings.RCCServicePort + slot, 53640 + slot, placeId, 7200, jobId);
                GameFramework.CurrentRCCInstancesInUse[jobId] = Process.GetProcessById(int.Parse(processId));
                GameFramework.CurrentGameServerPorts[jobId] = 53640 + slot;
                GameFramework.CurrentPlaceIdsInUse[placeId] = jobId;
            }
        }
        finally
        {
            StartingGameServer.Release();
        }

        var username = userId == 0 ? null : UserFramework.GetUsernameByUserId(userId);
        var key = CookieRandomizationFramework.GenerateAuthTicket();
        currentJoinTickets[key] = new JoinTicket
        {
            Ticket = key, jobId = jobId, CurrentJobId = jobId, PlaceId = placeId,
            userId = userId, UserId = userId, ClientId = userId, Visitor = userId,
            Username = username, ClientName = username, Character = username
        };
        return key;
    }

    // a Lua script for the client, signed with the site's key: "--rbxsig%<signature>%" and the script
    private ActionResult Lua(string story, string name)
    {
        var script = "\r\n" + story;
        Response.Headers.ContentDisposition = $"inline; filename={name}.lua";
        return Content($"--rbxsig%{SignatureFramework.SignStringResponseForClientFromPrivateKey(script)}%{script}", "text/plain");
    }

    private ActionResult ROBLOXXML(object value)
    {
        using var writer = new StringWriter();
        new XmlSerializer(value.GetType()).Serialize(writer, value);
        return Content(writer.ToString(), "application/xml");
    }
}
