using Microsoft.AspNetCore.Mvc;
using web_trunk.Server.Webserver.Controllers.Api;
using Npgsql;
using Roblox.Logging;
using web_trunk.Internal.Database;
using web_trunk.Internal.ErrorHandling;
using web_trunk.Internal.Versioning;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Services;
using web_trunk.Web.Website.Models.Presence;
using System.Net;
using System.Runtime;
using Web.Presentation.Common;
using web_trunk.Web.Website.Models.Asset;
using Web.Presentation.Feature.Favorites.Interfaces;
using web_trunk.Web.Website.Logic;
using System.Web;
using web_trunk.Web.Outlook.Controllers;
using web_trunk.Web.Framework.Roblox;
using web_trunk.Web.Website.Controllers;
using web_trunk.Website.Grid;
using web_trunk.Web.Sitetest2.Models.Users;

namespace web_trunk.Web.Framework.Roblox
{
    [ApiController]
    [Route("/")]
    public class RobloxApiFramework : ControllerBase
    {

        public static Dictionary<string, JoinTicket> currentJoinTickets = new();

        //this route only exists so versions without any colour data don't get a Permissions Denied error by default
        [HttpGet("/Asset/BodyColors.ashx")]
        public async Task<IActionResult> RCC_GetBodyColours(long userId,string guid)
        {
            if (guid != "RCC_ACCESS_GUID_PLACEHOLDER")
                return StatusCode(StatusCodes.Status403Forbidden, "Permissions Denied");
            var cfgurl = await Config.GetValue("CharacterFetchEndpoint");
            return Redirect($"{cfgurl}/v1.1/avatar-fetch?userId={userId}");
            
        }

        [HttpGet("/Asset/CharacterFetch.ashx"), HttpGet("/v1.1/avatar-fetch")]
        public async Task<object> GetCharacterAppearance(long userId, long placeId = 0) => await CharacterAppearance.LoadAppearanceData(userId, placeId);


        [HttpGet("/v1.1/game-start-info")]
        public ActionResult<object> ReturnGameStartInfo(long universeId) => (Roblox.Grid.RCCService.PHP.Features.LoadPrivateServerStartInfo(Convert.ToInt32(universeId)));

        [HttpGet("GetAllowedMD5Hashes")]
        public ActionResult<object> RCC_ReturnMD5Hashes(string apiKey)
        {
            using (var dbConn = Roblox.Configuration.SqlConnectionProvider.GetConnection())
            {
                using (var password = new NpgsqlCommand("select value as apikey from configuration where key = 'publishkey'", dbConn))
                {
                    var command = password.ExecuteScalar()?.ToString();

                    if (command == apiKey)
                        return Roblox.Grid.RCCService.PHP.PHPFunctions.GetAllowedHashesArray();
                    else
                        return StatusCode((int)HttpStatusCode.Forbidden);
                }
            }
        }

        [HttpGet("GetAllowedSecurityVersions")]
        public object RCC_ReturnAllowedSecurityVersions(string apiKey)
        {
            using (var dbConn = Roblox.Configuration.SqlConnectionProvider.GetConnection())
            {
                using (var password = new NpgsqlCommand("select value as apikey from configuration where key = 'publishkey'", dbConn))
                {
                    var command = password.ExecuteScalar()?.ToString();

                    if (command == apiKey)
                        return Array.Empty<object>();
                    else
                        return StatusCode((int)HttpStatusCode.Forbidden);
                }
            }
        }

        [HttpPost("/v1.0/SequenceStatistics/AddToSequence")]
        [HttpPost("/v1.1/Counters/Increment")]
        [HttpPost("/v1.0/SequenceStatistics/BatchAddToSequencesV2")]
        [HttpPost("v1.0/MultiIncrement")]
        [HttpPost("/game/report-stats")]
        [HttpGet("usercheck/show-tos")]
        [HttpGet("notifications/signalr/negotiate")]
        [HttpGet("notifications/negotiate")]
        [HttpPost("v1.0/Refresh")]
        [HttpPost("v2.0/Refresh")]
        [HttpPost("v1/CreateOrUpdate")]
        [HttpPost("v2/CreateOrUpdate")]
        public OkResult TelemetryFunctions() => Ok();

        [Route("pe")]
        [HttpGet, HttpPost]
        public StatusCodeResult PeTelemtry() => StatusCode(403);


        [HttpPost("user/multi-following-exists")]
        public ActionResult<object> ReturnMultiFollowing()
        {
            using StreamReader stream = new(Request.Body);
            var jsonObject =  Json.Deserialize<Dictionary<string, object>>(stream.ReadToEnd());
            if (jsonObject !=  null)
            {
                var userArray = (object[])jsonObject["targetUserIds"];
                var userResponse = new List<FollowingResponse>();
                foreach (long user in userArray)
                {
                    userResponse.Add(new FollowingResponse() { userId = user, isFollowing = false });
                }
                return new MultiFollowingResponse() { followings = userResponse };
            }
            return BadRequest();
        }

        [HttpGet("Persistence/GetBlobUrl.ashx")]
        public string GetBlobUrl(long placeid, long userid) => Website.Utility.Configuration.GetValue("PlayerServicesEndpoint","http://localhost:50897")+"/Persistence/GetBlob.ashx?type=blobtest&BlobTest="+userid;

        [HttpGet("latency-measurements/get-servers-to-ping")]
        public string ReturnServersToPing() => "";

        [HttpGet("/Game/ChatFilter.ashx")]
        public string RCC_GetChatFilter() => "True";


        [HttpGet("Game/ClientPresence.ashx")]
        public void ClientPresence() { }

        [HttpPost("/presence/register-game-presence")]
        public void RegisterGamePresence(long visitorId, long placeId, string gameId, string locationType)
        {
            // game instance information is not stored
        }

        [HttpPost("/presence/register-absence")]
        public void RegisterGamePresenceAbsence(long visitorId)
        {
            // game instance information is not stored
        }

        [HttpGet("currency/balance")]
        public ActionResult<object> GetUserBalanceClient()
        {
            try
            {
                using var TicketCheckConn = Roblox.Configuration.SqlConnectionProvider.GetConnection();
                using var SelectionCmd = new NpgsqlCommand(@"SELECT users.id
                                        FROM authtickets
                                        INNER JOIN
                                            users ON users.id = authtickets.userid
                                        WHERE authtickets.ticket = @ticket", TicketCheckConn);
SelectionCmd.AddVarchar("ticket", Request.Headers["RBXAuthenticationNegotiation"]);
                using var SelectionRdr = SelectionCmd.ExecuteReader();
                if (SelectionRdr.Has())
                {

                    var userid = SelectionRdr.GetInt64OrNull("id").Value;
                    return new
                    {
                        robux = Roblox.Economy.Currency.GetBalance(SelectionRdr.GetInt64OrNull("id").Value),
                        tickets = 0,
                        UserId = userid

                    };
                }
                return BadRequest();
            }
            catch
            {

                return StatusCode((int)HttpStatusCode.InternalServerError);
            }
        }
        [HttpPost("persistence/getV2")]
        public async Task<object> GetDataStore(long placeId, string type, string scope)
        {
            var keysArray = new List<string>();
            using (var conn = Roblox.Configuration.SqlConnectionProvider.GetConnection())
            {
                using (var cmd = new NpgsqlCommand(@$"SELECT entries, COUNT(*) OVER () AS count, ""key"" FROM {await Roblox.Configuration.Client.GetValueAsync("DataStoreDatabaseName", "playerdatastores")} WHERE (placeid, scope, key) = (@placeid, @scope, @key)", conn))
                {
                    cmd.AddParameter("placeid", placeId);
                    cmd.AddParameter("scope", scope);
                    cmd.AddParameter("key", type);
                    using var rdr = cmd.ExecuteReader();
                    int? entryCount = 0;
                    while (rdr.Has())
                    {
                        entryCount = rdr.GetInt32OrNull("count");
                        keysArray.Add(JsonObject.Create(
                            new
                            {
                                Key = rdr.GetStringOrNull("key"),
                                Scope = scope,
                                Value = rdr.GetStringOrNull("entries"),
                            }));
                    }
                    return JsonObject.Create(new
                    {
                        data = new
                        {
                            EntryCount = entryCount,
                            Entries = keysArray
                        },
                        Success = true
                    });
                }
            }
        }

        [HttpPost("persistence/set")]
        public async Task<object> SetDataStore(long placeId, string key, string type, string scope, string target, int? valueLength)
        {
            using (var conn = Roblox.Configuration.SqlConnectionProvider.GetConnection())
            {
                using (var cmd = new NpgsqlCommand(@$"SELECT entries::jsonb, COUNT(*) OVER () AS count, ""key"" FROM {await Roblox.Configuration.Client.GetValueAsync("DataStoreDatabaseName", "playerdatastores")} WHERE (placeid, scope, key) = (@placeid, @scope, @key)", conn))
                {
                    cmd.AddParameter("placeid", placeId);
                    cmd.AddParameter("scope", scope);
                    cmd.AddParameter("key", type);
                    using var rdr = cmd.ExecuteReader();
                    var hasNext = rdr.Has();
                    using var insert = new NpgsqlCommand($@"INSERT INTO {(await Roblox.Configuration.Client.GetValueAsync("DataStoreDatabaseName", "playerdatastores"))} (placeid, entries, key, scope) VALUES (@placeid, @entries::jsonb, @key, @scope)", SqlConnectionProvider.GetConnection());
                    insert.AddParameter("placeid", placeId);
                    insert.AddParameter("entries", key);
                    insert.AddParameter("key", type);
                    insert.AddParameter("scope", scope);
                    var update = new NpgsqlCommand($@"UPDATE {await Roblox.Configuration.Client.GetValueAsync("DataStoreDatabaseName", "playerdatastores")} SET entries = @entries::jsonb WHERE (placeid, scope, key) = (@placeid, @scope, @key)", SqlConnectionProvider.GetConnection());
                    update.AddParameter("placeid", placeId);
                    update.AddParameter("entries", key);
                    update.AddParameter("scope", scope);
                    update.AddParameter("key", type);
                    NpgsqlCommand command;

                    command = !hasNext ? insert : update;
                    command.ExecuteReader();
                    return JsonObject.Create(
                        new
                        {
                            data = "",
                            Success = true
                        }
                        );
                }
            }
        }

        [HttpGet("user/get-friendship-count")]
        public async Task<object> GetFriendshipCount(long userId)
        {
            using (var conn = Roblox.Configuration.SqlConnectionProvider.GetConnection())
            {
                using (var getCountCmd = new NpgsqlCommand("SELECT COUNT(friends.id) FROM friends WHERE (senderid = @userid OR receiverid = @userid) AND status = 'Accepted'", conn))
                {
                    getCountCmd.AddParameter("userid", userId);
                    using (var rdr = await getCountCmd.ExecuteReaderAsync())
                    {
                        if (rdr.Read())
                        {
                            var count = rdr.GetInt32(0);
                            return JsonObject.Create(new
                            {
                                success = true,
                                count = count
                            });
                        }
                        else
                        {
                            return JsonObject.Create(new
                            {
                                error = "Failed to get friendship count."
                            });
                        }
                    }
                }
            }
        }


        [HttpGet("Game/LuaWebService/HandleSocialRequest.ashx")]
        public async Task<IActionResult> HandleSocialRequest(string method, long playerId, long groupId, long userId)
        {
            switch (method)
            {
                case "IsInGroup":
                    if (groupId == Roblox.Configuration.Client.GetValue<int?>("OldModGroupId", null))
                    {
                        using (var conn = Roblox.Configuration.SqlConnectionProvider.GetConnection())
                        {
                            var groupService = new GroupsService();
                            var groupRoleModel = await groupService.GetRoleForUser(userId);
                            return new JsonResult(new GroupResponse { Success = true, Role = groupRoleModel.Rank == 255 ? "Admin" : "Guest", Rank = groupRoleModel.Rank });
                        }
                    }
                    break;
                default:
                    return BadRequest();
            }
            return BadRequest();
        }


        [HttpPost("/game/load-place-info")]
        public object LoadPlaceInfo() => new
        {
            FreeCamera = false,
            FirstPerson = false,
            ThirdPersonMap = false,
            MouseLockOff = false
        };


        public static bool DoesAuthTicketExist(string ticket)
        {
            var authticket = currentJoinTickets.FirstOrDefault(t => t.Key == ticket);
            if (authticket.Value != null)
            {

                currentJoinTickets.Remove(authticket.Key);
                return true;
            }
            return false;
        }

        [HttpGet("/game/Join.ashx")]
        public ActionResult<object> RetrieveJoinScript(string joinTicket)
        {
            var authticket = currentJoinTickets.FirstOrDefault(t => t.Key == joinTicket).Value;
            if (authticket == null)
            {
                return StatusCode(403, "Invalid AuthTicket. This instance is possibly protected.");
            }


            var baseUrl = HttpContext.Scheme() + "://" + HttpContext.Host();
            return new
            {
                ClientPort = 0,
                MachineAddress = "localhost",
                ServerPort = 53640,
                PingUrl = "",
                PingInterval = 120,
                UserName = authticket.Character,
                SeleniumTestMode = false,
                UserId = authticket.UserId,
                SuperSafeChat = false,
                CharacterAppearance = $"{baseUrl}/v1.1/avatar-fetch/?userId={authticket.UserId}&placeId={authticket.PlaceId}",
                ClientTicket = string.Format("{0};{1};{2}", authticket.Ticket, authticket.UserId, authticket.PlaceId),
                GameId = Guid.NewGuid().ToString(),
                PlaceId = authticket.PlaceId,
                MeasurementUrl = "",
                WaitingForCharacterGuid = "771133a1-afad-472f-bb09-3492fe84c8bf",
                BaseUrl = baseUrl,
                ChatStyle = "Classic", // Normal
                VendorId = 0,
                ScreenShotInfo = "",
                VideoInfo = $"<?xml version=\"1.0\"?><entry xmlns=\"http://www.w3.org/2005/Atom\" xmlns:media=\"http://search.yahoo.com/mrss/\" xmlns:yt=\"http://gdata.youtube.com/schemas/2007\"><media:group><media:title type=\"plain\"><![CDATA[Roblox video capture]]></media:title><media:description type=\"plain\"><![CDATA[For more information about Roblox, go to http://www.roblox.com]]></media:description><media:category scheme=\"http://gdata.youtube.com/schemas/2007/categories.cat\">Games</media:category><media:keywords>ROBLOX, video, games, computer games, videogames, game trailer, virtual world, 3D words, free game, online virtual world</media:keywords></media:group></entry>",
                CreatorId = 0,
                CreatorTypeEnum = "User",
                MembershipType = "None",
                AccountAge = 50,
                CookieStoreFirstTimePlayKey = "rbx_evt_ftp",
                CookieStoreFiveMinutePlayKey = "rbx_evt_fmp",
                CookieStoreEnabled = true,
                IsRobloxPlace = true,
                GenerateTeleportJoin = false,
                IsUnknownOrUnder13 = true,
                SessionId = Guid.NewGuid().ToString(),
                DataCenterId = 0,
                UniverseId = 0,
                BrowserTrackerId = 0,
                UsePortraitMode = false,
                FollowUserId = 0,
                characterAppearanceId = authticket.UserId
            };
        }

        [HttpGet("gametransactions/getpendingtransactions")]
        public ActionResult<object> ReturnPendingTransactions(long PlaceId, long PlayerId) => new
        {
            purchaseNotificationCollection = Array.Empty<object>()
        };

        [HttpGet("userblock/getblockedusers")]
        public ActionResult<object> ReturnBlockedUsers(long userId, int page) => Config.GetValue("UseStaticData", false) ? new { status = 1, blockedUsers = new Dictionary<long, string>() } : BadRequest();

        [HttpGet("/game/PlaceLauncher.ashx"), HttpPost("/game/PlaceLauncher.ashx")]
        public Task<object> GetPlaceLauncherForClient(long placeId)
        {
            var baseUrl = HttpContext.Scheme() + "://" + HttpContext.Host();
            var ticket = currentJoinTickets.FirstOrDefault(t => t.Value != null && t.Value.PlaceId == placeId);
            if (ticket.Value == null)
            {
                return Task.FromResult<object>(new
                {
                    jobId = (string)null,
                    status = 0,
                    joinScriptUrl = (string)null,
                    authenticationUrl = (string)null,
                    authenticationTicket = (string)null,
                    message = (string)null
                });
            }
            return Task.FromResult<object>(new
            {
                jobId = (string)null,
                status = 2,
                joinScriptUrl = $"{baseUrl}/game/Join.ashx?joinTicket={ticket.Key}",
                authenticationUrl = $"{baseUrl}/Login/Negotiate.ashx",
                authenticationTicket = ticket.Key,
                message = (string)null
            });
        }

        [HttpGet("Game/GetClientJoinArgs")]
        public ActionResult<string> ReturnJoinArgs(long placeId) => string.Empty;

        [HttpGet("/Login/Negotiate.ashx"), HttpPost("/Login/Negotiate.ashx")]
        public ActionResult<string> NegotiateAuthentication(string suggest) => suggest ?? string.Empty;

        [HttpPost("client-status/set")]
        public bool SetClientStatusJoinJs() => true;

        [HttpGet("login/RequestAuth.ashx")]
        public string RequestAuthForStudio() => HttpContext.Scheme() + "://" + HttpContext.Host() + "/Login/Negotiate.ashx";

        [HttpGet("game/GetCurrentUser.ashx")]
        public ActionResult<object> ReturnCurrentUserId()
        {
            using var TicketCheckConn = Roblox.Configuration.SqlConnectionProvider.GetConnection();
            using var SelectionCmd = new NpgsqlCommand("SELECT userid FROM authtickets WHERE ticket = @ticket", TicketCheckConn);
            SelectionCmd.AddVarchar("ticket", Request.Headers["RBXAuthenticationNegotiation"]);
            using var SelectionRdr = SelectionCmd.ExecuteReader();
            if (SelectionRdr.Has())
                return SelectionRdr.GetInt64OrNull("userid");
            return BadRequest();
        }

        [HttpGet("my/settings/json")]
        public object ReturnSettingsJson() => new { };

        [HttpPost("/game/validate-machine")]
        public string ValidateMachine() => "{\"success\":true,\"message\":\"\"}";

        [HttpGet("game/validate-place-join"), HttpGet("universes/validate-place-join")]
        public string ValidatePlaceJoin(long originPlaceId, long destinationPlaceId) => "true";

        [HttpPost("moderation/filtertext")]
        public ActionResult<object> FilterText_Old()
        {
            var text = Request.HasFormContentType ? Request.Form["text"].ToString() : "";
            return new
            {
                data = new { white = text, black = text },
                success = true
            };
        }

        [HttpPost("moderation/v2/filtertext")]
        public ActionResult<object> FilterText_ChatFilterFunction()
        {
            var text = Request.HasFormContentType ? Request.Form["text"].ToString() : "";
            return new
            {
                success = true,
                data = new { AgeUnder13 = text, Age13OrOver = text }
            };
        }

        [HttpGet("ownership/hasasset")]
        public Task<bool> ReturnIfUserHasAsset(long assetId) => Task.FromResult(false);

        [HttpGet("marketplace/productinfo")]
        public object GetProductInfoMPS(long assetId) => new
        {
            AssetId = assetId,
            ProductId = assetId,
            Name = "",
            Description = "",
            PriceInRobux = 0,
            IsForSale = false,
            IsPublicDomain = false
        };

        [HttpGet("device/initialize"), HttpPost("device/initialize")]
        public object InitializeForMobile() => new
        {
            browserTrackerId = 0,
            appDeviceIdentifier = (string)null
        };

        [HttpGet("games/start"), HttpPost("games/start")]
        public void GameStartMobile(long placeid) { }

        [HttpGet("install/GetInstallerCdns.ashx")]
        public string ReturnInstallerCdns() => "{}";

        [HttpGet("/install/unsupported.aspx")]
        public bool IsSupported() => true;

        [HttpGet("/install/setup.ashx")]
        public Task<IActionResult> ReturnSetup() => Task.FromResult<IActionResult>(NotFound());

        [HttpGet("GetCurrentClientVersionUpload")]
        public ActionResult<object> ReturnCurrentClientVersion(string binaryType) => NotFound();

        [HttpGet("/Setting/Get/{type}"), HttpGet("/Setting/QuietGet/{type}")]
        public ActionResult<object> RetrieveFFlags(string type) => new Dictionary<string, object>();

        [HttpPost("/Error/Grid.ashx")]
        public ActionResult UploadErrorFileToGrid(string filename) => Ok();

        [HttpGet("/game/players/{id:long}")]
        public ActionResult<object> RetrieveChatFilterStatusForPlayer(long id) => new
        {
            ChatFilter = "whitelist",
            IsUnder13 = false
        };

        [HttpGet("/users/{id:long}/canmanage/{placeId:long}")]
        public ActionResult<object> ReturnCanManage(long id, long placeId) => new
        {
            Success = true,
            CanManage = false
        };
    }
}
