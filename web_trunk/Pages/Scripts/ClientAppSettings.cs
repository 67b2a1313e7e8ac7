using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Scripts;

// the Lua join script: it points the client at this site and connects it to the job's game server with the ticket
public static class ClientAppSettings
{
    public static string GetGameBillboardDisplayCorrected(string baseUrl, string ticket, string jobId, string chatStyle, long placeId)
    {
        var serverPort = GameFramework.CurrentGameServerPorts.TryGetValue(jobId, out var port) ? port : 53640;
        return $"local baseUrl = \"{baseUrl}\"\r\n" +
               $"local placeId = {placeId}\r\n" +
               $"local jobId = \"{jobId}\"\r\n" +
               $"local ticket = \"{ticket}\"\r\n" +
               $"local chatStyle = \"{chatStyle}\"\r\n" +
               "game:GetService(\"ContentProvider\"):SetBaseUrl(baseUrl)\r\n" +
               "pcall(function() game:SetPlaceID(placeId, false) end)\r\n" +
               "local client = game:GetService(\"NetworkClient\")\r\n" +
               "client:SetGameSessionID(jobId)\r\n" +
               $"client:PlayerConnect(0, \"{new Uri(baseUrl).Host}\", {serverPort}, 0, 30)\r\n";
    }
}
