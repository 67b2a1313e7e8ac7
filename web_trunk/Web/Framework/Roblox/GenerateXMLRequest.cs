using System.Globalization;
using System.Xml.Linq;
using RCCServiceSoap;

namespace web_trunk.Web.Framework.Roblox;

// the SOAP requests (RCCServiceSoap, namespace http://roblox.com/) of the jobs the website sends to an RCC server
public static class GenerateXMLRequest
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace Rbx = "http://roblox.com/";

    // renders the user's character (or the asset) for a thumbnail and answers the PNG as base64
    const string ThumbnailScript = @"local baseUrl, targetId, isAsset, renderType = ...
game:GetService(""ContentProvider""):SetBaseUrl(baseUrl)
game:GetService(""ScriptContext"").ScriptsDisabled = true
if isAsset then
    for _, object in pairs(game:GetObjects(baseUrl .. ""/asset/?id="" .. targetId)) do object.Parent = workspace end
else
    local player = game:GetService(""Players""):CreateLocalPlayer(0)
    player.CharacterAppearance = baseUrl .. ""/v1.1/avatar-fetch/?UserId="" .. targetId
    player:LoadCharacter(false)
end
return game:GetService(""ThumbnailGenerator""):Click(""PNG"", 420, 420, true)";

    // starts a game server of the place on the port
    const string GameServerScript = @"local placeId, port, launcherUrl, maxPlayers = ...
pcall(function() game:SetPlaceID(placeId, false) end)
game:GetService(""Players"").MaxPlayers = maxPlayers
game:GetService(""NetworkServer""):Start(port)
game:GetService(""RunService""):Run()";

    public static string GenerateCreameThumbnailJob(string RenderType, string JobName, long UserId, bool bIsAsset, long AssetId)
        => Envelope("BatchJobEx",
            Job(JobName, 120, 0, 1),
            Script(RenderType, ThumbnailScript, Settings.BaseUrl, bIsAsset ? AssetId : UserId, bIsAsset, RenderType));

    public static string GenerateOpenGame(double cores, int port, long placeId, string launcherUrl, int expirationInSeconds, string jobId, string scriptName, int maxPlayers)
        => Envelope("OpenJobEx",
            Job(jobId, expirationInSeconds, (int)RCCJOBCategory.GAMESERVER, cores),
            Script(scriptName, GameServerScript, placeId, port, launcherUrl, maxPlayers));

    public static string GenerateExecuteScript(string Script, string ScriptName, string JobId)
        => Envelope("ExecuteEx",
            new XElement(Rbx + "jobID", JobId),
            GenerateXMLRequest.Script(ScriptName, Script));

    static XElement Job(string id, int expirationInSeconds, int category, double cores)
        => new(Rbx + "job",
            new XElement(Rbx + "id", id),
            new XElement(Rbx + "expirationInSeconds", expirationInSeconds),
            new XElement(Rbx + "category", category),
            new XElement(Rbx + "cores", cores.ToString(CultureInfo.InvariantCulture)));

    static XElement Script(string name, string script, params object[] arguments)
        => new(Rbx + "script",
            new XElement(Rbx + "name", name),
            new XElement(Rbx + "script", script),
            new XElement(Rbx + "arguments", arguments.Select(LuaValue)));

    static XElement LuaValue(object value)
        => new(Rbx + "LuaValue",
            new XElement(Rbx + "type", value switch
            {
                bool => "LUA_TBOOLEAN",
                int or long or double => "LUA_TNUMBER",
                null => "LUA_TNIL",
                _ => "LUA_TSTRING"
            }),
            new XElement(Rbx + "value", value switch
            {
                bool b => b ? "true" : "false",
                double d => d.ToString(CultureInfo.InvariantCulture),
                _ => value?.ToString()
            }));

    static string Envelope(string action, params XElement[] parameters)
        => "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
           new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
               new XElement(Soap + "Body", new XElement(Rbx + action, parameters))).ToString(SaveOptions.DisableFormatting);
}
