/*
 * Serves the endpoints that game clients and game servers call: body colours, character
 * appearance, place launch and join replies, social lookups, settings lists and telemetry posts.
 * Most actions that need data take DatabaseFramework.connection, run a BasicSelect with a
 * named-parameter dictionary, and shape the first rows into an XML string, a hand-built JSON
 * string or an anonymous object that ASP.NET Core serializes. Many routes return a fixed reply and
 * never touch the database. No action keeps state for another, and each disposes the connection it
 * took when it returns.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;

namespace rbx2017.Web.Framework;

[ApiController]
[Route("/")]
public class GameController : ControllerBase
{
    public string ContentPath = Environment.CurrentDirectory;

    /// <summary>
    /// Looks up the first AvatarColour row for userId and returns its six body-part colours as XML
    /// elements; with no row it returns a single Error element.
    /// </summary>
    [HttpGet("/Asset/BodyColors.ashx")]
    public IActionResult RCC_GetBodyColours(long userId)
    {
        using var database = DatabaseFramework.connection;

        var result = database.BasicSelect<Models.AvatarColour>("*", $@"""userId"" = @userId", new Dictionary<string, object?>()
        {
            { "@userId", userId },
        });

        if (result.Count == 0)
            return Content("<Error>No avatar colours specified.</Error>");

        // Only the first row is read when several match.
        var data = result.First();
        var builder = new StringBuilder();
        // The tag name is looked up in AvatarColour.BodyPartMap by part number, so keys 1 to 6
        // must exist there or the indexer throws. For example, part 1 with colour 24 appends
        // <tag>24</tag>, where tag is BodyPartMap[1].
        void AddColor(int bodyPart, int color)
        {
            builder.Append($"<{Models.AvatarColour.BodyPartMap![bodyPart]}>{color}</{Models.AvatarColour.BodyPartMap[bodyPart]}>");
        }
        // The call order sets the element order: head, torso, right arm, left arm, right leg, left
        // leg. The elements are joined with no enclosing root element.
        AddColor(1, data.Head);
        AddColor(2, data.Torso);
        AddColor(3, data.RightArm);
        AddColor(4, data.LeftArm);
        AddColor(5, data.RightLeg);
        AddColor(6, data.LeftLeg);

        return Content(builder.ToString());
    }

    /// <summary>
    /// Returns one asset URL as plain text. The id is the assetId found in the JSON stored in
    /// customHead, or 0 when the user has no Character row or the JSON has no assetId.
    /// </summary>
    [HttpGet("/Asset/CharacterFetch.ashx")]
    public string RCC_GetCharacterAppearance(long userId, long placeId = 1)
    {
        using var database = DatabaseFramework.connection;

        var userAppearance = database.BasicSelect<Models.Character>("*", $@"""userId"" = @userId", new Dictionary<string, object?>()
        {
            { "@userId", userId },
        });

        if (userAppearance.Count == 0)
            return "http://www.gameserver.example/Asset/?id=0";

        // Deserializing to object gives a boxed JsonElement, which the as-cast turns into a
        // nullable one. A JSON literal null deserializes to null, so avatar has no value.
        // Malformed JSON throws JsonException.
        var avatar = JsonSerializer.Deserialize<object>(userAppearance.First().customHead) as JsonElement?;

        // TryGetProperty works only on a JSON object; an array or scalar here throws instead of
        // returning false.
        if (avatar.HasValue && avatar.Value.TryGetProperty("assetId", out JsonElement assetIdElement))
        {
            // GetInt64 throws if assetId is not an integer. For example, {"assetId": 5} yields
            // .../Asset/?id=5.
            long assetId = assetIdElement.GetInt64();
            return $"http://www.gameserver.example/Asset/?id={assetId}";
        }

        return "http://www.gameserver.example/Asset/?id=0";
    }

    /// <summary>
    /// Describes the user's avatar as JSON. It returns R6 when there is no row or when the stored
    /// JSON lacks assetId or textureId. Otherwise it returns a PS1 description with one accessory
    /// and one asset.
    /// </summary>
    [HttpGet("/v1.1/avatar-fetch")]
    public ActionResult<object> RCC_GetCharacterAppearanceLatest(long userId, long placeId)
    {
        using var database = DatabaseFramework.connection;

        var userAppearance = database.BasicSelect<Models.Character>("*", $@"""userId"" = @userId", new Dictionary<string, object?>()
        {
            { "@userId", userId },
        });

        if (userAppearance.Count == 0)
        {
            return new
            {
                resolvedAvatarType = "R6",
            };
        }

        var avatar = JsonSerializer.Deserialize<object>(userAppearance.First().customHead) as JsonElement?;

        // Both properties must be present. Because of the short-circuit, textureId is only looked
        // for after assetId is found.
        if (avatar.HasValue && 
            avatar.Value.TryGetProperty("assetId", out JsonElement assetIdElement) &&
            avatar.Value.TryGetProperty("textureId", out JsonElement textureIdElement))
        {
            // Both values must be JSON integers that fit in a long, or GetInt64 throws.
            var assetId = assetIdElement.GetInt64();
            var textureId = textureIdElement.GetInt64();
            return new
            {
                resolvedAvatarType = "PS1",
                accessories = new List<object>()
                {
                    new
                    {
                        assetType = new
                        {
                            id = 0,
                            name = "ps1",
                        },
                        meta = new Dictionary<string, string>()
                        {
                            { "position", "[1,1.5,2]" },
                            { "orientation", "[1,2,3]" },
                        }
                    }
                },
                assets = new List<object>()
                {
                    new
                    {
                        // The asset id and type id are fixed at 0. Only currentVersionId varies,
                        // and it carries the stored textureId.
                        id = 0,
                        name = "GreenBunner",
                        assetType = new
                        {
                            id = 0,
                            name = "ps1",
                        },
                        currentVersionId = textureId,
                        meta = new {
                            order = "1",
                            puffiness = "1",
                            version = "2",
                        }
                    }
                }
            };
        }

        return new
        {
            resolvedAvatarType = "R6",
        };
    }

    [HttpGet("/v1.1/game-start-info")]
    public ActionResult<object> ReturnGameStartInfo(long universeId)
    {
        using var database = DatabaseFramework.connection;

        // The Game lookup is keyed on place id 44. When no such row exists, the reply is just
        // creatingUniverseId = false.
        var queryResult = database.BasicSelect<Models.Game>("*", $@"""place_id"" = @place_id", new Dictionary<string, object?>()
        { 
            { "@place_id", 44 },
        });

        if (queryResult.Count == 0)
        {
            return new
            {
                creatingUniverseId = false
            };
        }

        // creatorId is resolved from the whole Cookie header of the request. Every other field,
        // including the scale bounds and the single asset override, is constant.
        return new
        {
            creatorId = UserFramework.GetUserIdFromCookie(Request.Headers.Cookie.ToString()),
            creatorType = "User",
            gameAvatarType = "PlayerChoice",
            allowCustomAnimations = "True",
            universeAvatarCollisionType = "OuterBox",
            universeAvatarBodyType = "Standard",
            jointPositioningType = "ArtistIntent",
            message = "",
            universeAvatarMinScales = new
            {
                height = 0.9,
                width = 0.7,
                head = 0.95,
                depth = 0.0,
                proportion = 0.0,
                bodyType = 0.0
            },
            universeAvatarMaxScales = new
            {
                height = 1.05,
                width = 1.0,
                head = 1.0,
                depth = 0.0,
                proportion = 0.0,
                bodyType = 0.0
            },
            universeAvatarAssetOverrides = new[] { new {
                id = 0,
                assetTypeId = 2,
                isPlayerChoice = true
            } }
        };
    }

    /// <summary>
    /// Accepts only an apiKey that matches an ApiKeys row. A blank key gives 400, an unknown key
    /// gives 404, and a match gives an empty data list.
    /// </summary>
    [HttpGet("GetAllowedMD5Hashes")]
    [HttpGet("api.GetAllowedMD5Hashes")]
    public ActionResult<object> RCC_ReturnMD5Hashes(string apiKey)
    {
        using var database = DatabaseFramework.connection;

        if (string.IsNullOrWhiteSpace(apiKey))
            return BadRequest("APIKEY is not present in the request.");

        var result = database.BasicSelect<Models.ApiKeys>("*", $@"""key"" = @key", new Dictionary<string, object?>()
        {
            { "@key", apiKey }
        });

        if (result.Count == 0)
            return NotFound("No such API key was found.");

        return new
        {
            data = new List<object>()
        };
    }

    /// <summary>
    /// Applies the same key check as RCC_ReturnMD5Hashes and returns the same empty data list.
    /// </summary>
    [HttpGet("GetAllowedSecurityVersions")]
    [HttpGet("api.GetAllowedSecurityVersions")]
    public ActionResult<object> RCC_ReturnAllowedSecurityVersions(string apiKey)
    {
        using var database = DatabaseFramework.connection;

        if (string.IsNullOrWhiteSpace(apiKey))
            return BadRequest("APIKEY is not present in the request.");

        var result = database.BasicSelect<Models.ApiKeys>("*", $@"""key"" = @key", new Dictionary<string, object?>()
        {
            { "@key", apiKey }
        });

        if (result.Count == 0)
            return NotFound("No such API key was found.");

        return new
        {
            data = new List<object>()
        };
    }

    /// <summary>
    /// Acknowledges all four counter and sequence-statistics routes with {Ok: true}, without
    /// reading the body.
    /// </summary>
    [HttpPost("/v1.0/SequenceStatistics/AddToSequence")]
    [HttpPost("/v1.1/Counters/Increment")]
    [HttpPost("/v1.0/SequenceStatistics/BatchAddToSequencesV2")]
    [HttpPost("v1.0/MultiIncrement")]
    public ActionResult<object> TelemetryRccFunctions() =>
        new { Ok = true };

    /// <summary>
    /// Answers Forbidden with Ok false for any post.
    /// </summary>
    [HttpPost("user/multi-following-exists")]
    public ActionResult<object> ReturnMultiFollowing() =>
        new { Message= "Forbidden", Ok = false };

    /// <summary>
    /// Returns a fallback URL when placeid has no Game row. Otherwise the data-chunks id is placeid
    /// plus 1000000000000, so place 5 gives .../data-chunks/1000000000005. In the default unchecked
    /// context, a placeid near long.MaxValue wraps to a negative id.
    /// </summary>
    [HttpGet("Persistence/GetBlobUrl.ashx")]
    public string GetBlobUrl(long placeid, long userid)
    {
        using var database = DatabaseFramework.connection;

        var queryResult = database.BasicSelect<Models.Game>("*", $@"""place_id"" = @place_id", new Dictionary<string, object?>()
        {
            { "@place_id", placeid },
        });

        if (queryResult.Count == 0)
            return "http://www.gameserver.example/potatoes";
        else
            return $"http://www.gameserver.example/data-chunks/{placeid + 1000000000000}";
    }

    /// <summary>
    /// Builds a JSON object by hand. The keys are 1-based row positions and the values are
    /// "ip:port" strings, so two rows give {"1": "a:p","2": "b:q"}. With no rows the result is {}.
    /// </summary>
    [HttpGet("latency-measurements/get-servers-to-ping")]
    public string ReturnServersToPing()
    {
        var sbJson = new StringBuilder();
        sbJson.Append('{');

        using var database = DatabaseFramework.connection;

        var serverEndpoints = database.BasicSelect<Models.ServerEndpointConfig>("*", null, null);

        for (int i = 0; i < serverEndpoints.Count; i++)
        {
            var config = serverEndpoints[i];
            sbJson.Append($@"""{i + 1}"": ""{config.ip_addr}:{config.ep_port}""");
            // The comma is added only between entries, so the last entry is followed directly by
            // the closing brace.
            if (i < serverEndpoints.Count - 1)
                sbJson.Append(',');
        }

        sbJson.Append('}');
        return sbJson.ToString();
    }

    /// <summary>
    /// Both routes return the same one-element key list as a literal JSON string.
    /// </summary>
    [HttpGet("GetAllowedSecurityKeys")]
    [HttpGet("api.GetAllowedSecurityKeys")]
    public string ReturnAllowedSecurityKeys() =>
        @"{ ""data"": [""SECURITY_KEY_PLACEHOLDER""] }";

    /// <summary>
    /// Returns the text True when UserFramework finds a session for the request's Cookie header,
    /// and False otherwise.
    /// </summary>
    [HttpGet("/Game/ChatFilter.ashx")]
    public string RCC_GetChatFilter() =>
        UserFramework.DoesSessionExist(Request.Headers.Cookie.ToString()) ? "True" : "False";

    /// <summary>
    /// Appends assetId to the fixed universes URL prefix.
    /// </summary>
    [HttpGet("/Game/LoadPlaceInfo.ashx")]
    public string GetPlaceInfo(int assetId) =>
        "http://www.gameserver.example/universes/" + assetId;

    /// <summary>
    /// Answers each social query with a fixed XML Value. It returns false for membership,
    /// friendship and the allowed-list questions, 0 for rank, role and friend count, and a one-key
    /// KeyInfo for GetAllowedSecurityKeys.
    /// </summary>
    [HttpGet("Game/LuaWebService/HandleSocialRequest.ashx")]
    public IActionResult HandleSocialRequest(string method, long playerId, long groupId)
    {
        // A missing method parameter binds to null, which matches no case label, so it falls to
        // default along with any unknown method.
        switch (method)
        {
            case "IsInGroup":
            case "IsFriendsWith":
            {
                return new ContentResult()
                {
                    Content = "<Value Type=\"boolean\">false</Value>",
                    ContentType = "text/xml",
                    StatusCode = 200
                };
            }
            case "GetGroupRank":
            case "GetGroupRole":
            {
                return new ContentResult()
                {
                    Content = "<Value Type=\"integer\">0</Value>",
                    ContentType = "text/xml",
                    StatusCode = 200
                };
            }
            case "GetFriendCount":
            {
                return new ContentResult()
                {
                    Content = "<Value Type=\"integer\">0</Value>",
                    ContentType = "text/xml",
                    StatusCode = 200
                };
            }
            case "GetAllowedMD5Hashes":
            case "GetAllowedSecurityVersions":
            {
                return new ContentResult()
                {
                    Content = @"<Value Type=""boolean"">false</Value>",
                    ContentType = "text/xml",
                    StatusCode = 200
                };
            }
            case "GetAllowedSecurityKeys":
            {
                return new ContentResult()
                {
                    Content = @"<KeyInfo><Key>SECURITY_KEY_PLACEHOLDER</Key></KeyInfo>",
                    ContentType = "text/xml",
                    StatusCode = 200
                };
            }
            default:
            {
                return new ContentResult()
                {
                    Content = @"<Value Type=""boolean"">false</Value>",
                    ContentType = "text/xml",
                    StatusCode = 200
                };
            }
        }
    }

    /// <summary>
    /// Echoes assetId as both PlaceId and FallbackPlaceId. The {0}, {1} and {2} holes are literal
    /// text in a non-interpolated string, left for the client to fill with x, y and format, or with
    /// the place id in the status URL.
    /// </summary>
    [HttpPost("/game/load-place-info")]
    public object LoadPlaceInfo(long assetId) =>
        new {
        PlaceId = assetId,
        FallbackPlaceId = assetId,
        MaxPlayerCount = "35",
        ThumbnailUrlFormat = "http://www.gameserver.example/Thumbs/Asset.ashx?assetId=0&x={0}&y={1}&format={2}",
        StatusUrlFormat = "http://www.gameserver.example/Game/PlaceStatus.ashx?PlaceID={0}",
        AllowCHHats = false,
        AllowCustomAnimations = true };

    /// <summary>
    /// Returns an XML script element whose CDATA holds a Lua script. The script disables scripts,
    /// sets the content base URL, inlines the string result of
    /// Signatures.HttpRbxApiService.GetAsync for a RequestGameJob launcher URL, and then re-enables
    /// scripts.
    /// </summary>
    [HttpGet("/Game/Join.ashx")]
    public ActionResult<object> RetrieveJoinScript(string Cookie)
    {
        using var database = DatabaseFramework.connection;

        var userId = UserFramework.GetUserIdFromCookie(Cookie);

        var userAppearance = database.BasicSelect<Models.Character>("*", $@"""userId"" = @userId", new Dictionary<string, object?>()
        {
            { "@userId", userId },
        });

        return Content($@"<?xml version=""1.0"" encoding=""utf-8""?><script><![CDATA[local load=game:GetService(""LoadContent"")game:GetService(""ScriptContext"").ScriptsDisabled = true;game:GetService(""ContentProvider""):SetBaseUrl(""http://www.gameserver.example/"")
{Signatures.HttpRbxApiService.GetAsync(Url: "http://www.gameserver.example/game/PlaceLauncher.ashx?request=RequestGameJob&browserTrackerId=47487714116&isPartyLeader=false&placeId=0&isPlayTogetherGame=false")}game:GetService(""ScriptContext"").ScriptsDisabled = false]]></script>");
    }

    /// <summary>
    /// Always returns an empty JSON array.
    /// </summary>
    [HttpGet("gametransactions/getpendingtransactions")]
    public ActionResult<object> ReturnPendingTransactions(long PlaceId, long PlayerId) =>
        Ok(Enumerable.Empty<object>());

    /// <summary>
    /// Message holds an empty list serialized to the string "[]", while the two InvalidUserIds
    /// lists are real empty arrays.
    /// </summary>
    [HttpGet("userblock/getblockedusers")]
    public ActionResult<object> ReturnBlockedUsers(long userId, int page) =>
        new {
            Success = true,
            Message = JsonSerializer.Serialize(Enumerable.Empty<object>()), 
            InvalidUserIds = Enumerable.Empty<object>(),
            InvalidPlatformsAndUserIds = Enumerable.Empty<object>()
            };

    /// <summary>
    /// Branches on the request query value. RequestGame and RequestCloudEditGameJob return status 2
    /// with a join URL and a login URL. RequestGameJob echoes a non-blank gameId with status 0. Any
    /// other value, including RequestGameJob without gameId, reaches the Game lookup by placeId
    /// below.
    /// </summary>
    [HttpGet("/Game/PlaceLauncher.ashx")]
    public ActionResult<object> GetPlaceLauncherForClient(string Cookie)
    {
        using var database = DatabaseFramework.connection;

        switch (Request.Query["request"].ToString())
        {
            case "RequestGame":
            {
                var userId = UserFramework.GetUserIdFromCookie(Cookie);
                // Random.Next has an exclusive upper bound, so lucky lies in 1 to 736167320.
                var lucky = new Random().Next(1, 736167321);

                return new {
                    status = 2,
                    jobId = "Test",
                    joinScriptUrl = "http://www.gameserver.example/game/client/v2/join?placeid=" + Request.Query["placeId"] + "&lucky=" + lucky + "&auth=" + Cookie,
                    authenticationUrl = "http://www.gameserver.example/Login/Negotiate.ashx?SuggestedUsername=" + UserFramework.GetUsernameByUserId((long)userId!),
                    authenticationTicket = "rbx2017test",
                    joinScriptType = 1
                };   
            }
            case "RequestGameJob":
            {
                // gameId must both exist and be non-blank. If either check fails, the code takes
                // the break below and continues to the Game lookup.
                if (Request.Query.TryGetValue("gameId", out var gameId) && !string.IsNullOrWhiteSpace(gameId))
                {
                    return new
                    {
                        jobId = gameId.ToString(),
                        status = 0,
                    };
                }
                break;
            }
            case "RequestCloudEditGameJob":
            {
                    var userId = UserFramework.GetUserIdFromCookie(Cookie);
                    var univId = Request.Query["cloudEditUniverseId"].ToString();
                
                
                // This branch builds the same join and login URLs as RequestGame, but with placeid
                // fixed at 0 and cloudEditUniverseId appended. The same cast throws for an unknown
                // cookie.
                return new
                {
                    jobId = "Test",
                    status = 2,
                    joinScriptUrl = "http://www.gameserver.example/game/client/v2/join?placeid=0" + "&lucky=" + new Random().Next(1, 736167321) + "&auth=" + Cookie + "&cloudEditUniverseId=" + univId,
                    authenticationUrl = "http://www.gameserver.example/Login/Negotiate.ashx?SuggestedUsername=" + UserFramework.GetUsernameByUserId((long)userId!),
                    authenticationTicket  = "R0JYIFdBIEhFUkUh",
                    message="test",
                    joinScriptType = 1
                };
            }
        }

        // The placeId query value is bound as its raw string.
        var query = database.BasicSelect<Models.Game>("*", $@"""place_id"" = @place_id", new Dictionary<string, object?>()
        {
            { "@place_id", Request.Query["placeId"].ToString() },
        });

        // With no Game row the reply is status 2 with the join-error URL; a matching row gives
        // status 5 with join script type 0.
        if (query.Count == 0)
        {
            return new
            {
                status = 2,
                joinScriptUrl = "http://www.gameserver.example/game/client/v2/join-error?reason=OutdatedVersion",
                joinScriptType = 1
            };
        }

        return new
        {
            status = 5,
            joinScriptType = 0
        };
    }

    [HttpGet("Game/GetClientJoinArgs")]
    public ActionResult<string> ReturnJoinArgs()
    {
        using var database = DatabaseFramework.connection;

        var game = database.BasicSelect<Models.Game>("*", $@"""place_id"" = @place_id", new Dictionary<string, object?>()
        {
            { "@place_id", Request.Query["placeId"].ToString() },
        });

        // Always returns the text "--".
        return "--";
    }

    /// <summary>
    /// Always returns an empty body.
    /// </summary>
    [HttpGet("/Login/Negotiate.ashx")]
    public string NegotiateAuthentication() =>
        "";

    /// <summary>
    /// Always returns the same success JSON, whatever was posted.
    /// </summary>
    [HttpPost("/game/validate-machine")]
    public string ValidateMachine() =>
        "{\"success\":true,\"message\":\"\"}";

    /// <summary>
    /// Returns 200 only when both place ids have a Game row, and 403 otherwise. Both lookups run
    /// before the check.
    /// </summary>
    [HttpGet("universes/validate-place-join")]
    public ActionResult<object> ValidatePlaceJoin(long originPlaceId, long destinationPlaceId)
    {
        using var database = DatabaseFramework.connection;

        var originGameExists = database.BasicSelect<Models.Game>("*", $@"""place_id"" = @place_id", new Dictionary<string, object?>()
        {
            { "@place_id", originPlaceId },
        }).Count > 0;

        var destinationGameExists = database.BasicSelect<Models.Game>("*", $@"""place_id"" = @place_id", new Dictionary<string, object?>()
        {
            { "@place_id", destinationPlaceId },
        }).Count > 0;
        
        if (!originGameExists || !destinationGameExists)
        {
            return StatusCode(403);
        }
        
        return Ok();
    }

    /// <summary>
    /// Replaces every UTF-16 char of text with #, so "hi" becomes "##" and a surrogate-pair emoji
    /// becomes "##".
    /// </summary>
    [HttpGet("/moderation/v2/filtertext")]
    public object FilterText_ChatFilterFunction(string text) =>
        new {
            data = new {
                Tag = "User",
                Filtered = string.Join("", text.Select(c => "#")) 
            }
        };

    /// <summary>
    /// Returns {Ok: true} for any assetId.
    /// </summary>
    [HttpGet("marketplace/productinfo")]
    public object GetProductInfoMPS(long assetId) =>
        new { Ok = true };

    /// <summary>
    /// Builds a JSON object from SignatureFramework.clientFFlags with every value quoted as a
    /// string. It trims the trailing comma and closes the brace. Regex.Unescape then turns
    /// backslash escape sequences in keys and values into the characters they denote.
    /// </summary>
    [HttpGet("/Setting/QuietGet/ClientAppSettings/")]
    public ActionResult<object> RetrieveClientFFlags()
    {
        var sbJson = new StringBuilder();

        sbJson.Append('{');

        foreach (var kvp in SignatureFramework.clientFFlags)
        {
            sbJson.Append($@"""{kvp.Key}"": ""{kvp.Value}"",");
        }

        // With no flags the builder holds only {, so the result is {}.
        return Regex.Unescape(sbJson.ToString().Trim().TrimEnd(',') + '}');
    }

    /// <summary>
    /// Produces the same kind of output as RetrieveClientFFlags, but from rccServiceFFlags and only
    /// for an apiKey found in ApiKeys. An unknown key gives 404 with no body.
    /// </summary>
    [HttpGet("/Setting/QuietGet/RCCService/")]
    public ActionResult<object> RetrieveRCCServiceFFlags(string apiKey)
    {
        using var database = DatabaseFramework.connection;

        // The key condition is built with CSharpSQL.WhereBuilder instead of a raw condition string
        // and parameter dictionary.
        var queryResult = database.BasicSelect<Models.ApiKeys>("*", CSharpSQL.WhereBuilder.Build(eval =>
        eval.condition("key", CSharpSQL.Enums.CompareMode.Equal, apiKey)
        ));

        if (queryResult.Count == 0)
        {
            return NotFound(null);
        }

        var sbJson = new StringBuilder();

        sbJson.Append('{');

        foreach (var kvp in SignatureFramework.rccServiceFFlags)
        {
            sbJson.Append($@"""{kvp.Key}"": ""{kvp.Value}"",");
        }

        return Regex.Unescape(sbJson.ToString().Trim().TrimEnd(',') + '}');
    }

    /// <summary>
    /// Writes the posted body to log/&lt;filename&gt;.dmp under the working directory.
    /// </summary>
    [HttpPost("/Error/Grid.ashx")]
    public ActionResult UploadErrorFileToGrid(string filename)
    {
        // Path.GetFileName keeps only the last segment, so any directory parts in filename are
        // dropped. File.Create overwrites an existing dump with the same name.
        using var file = System.IO.File.Create("log/" + Path.GetFileName(filename) + ".dmp");
        // Wait blocks until the whole body is copied, so the file is complete before Ok is
        // returned and before using disposes it.
        Request.Body.CopyToAsync(file).Wait();
        return Ok();
    }

    /// <summary>
    /// The route matches only when ID parses as a long, and every match gets the same ChatFilter
    /// value.
    /// </summary>
    [HttpGet("/game/players/{ID:long}")]
    public object RetrieveChatFilterStatusForPlayer(long ID) =>
        new {
            ChatFilter = "username"
        };
}
