/*
 * Serves the HTTP routes that game clients and the game/render server call during play: character
 * appearance, data store reads and writes, currency balance, friendship counts, group rank, place
 * launching and join scripts. Many routes return fixed values so a client can carry on without the
 * real feature behind them. Launching and joining share the static currentJoinTickets dictionary.
 * PlaceLauncher picks an entry by place id and returns its key as the join ticket. Join.ashx reads
 * that same entry, without removing it, to build a signed join script, and DoesAuthTicketExist
 * removes it on first use. Database-backed routes take a connection from
 * Website.DatabaseFramework.connection inside a using block.
 */
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Services;
using System.Net;
using System.Runtime;
using System.Text.Json;
using System.Web;
using web_trunk.Web.Framework.Roblox;


namespace web_trunk.Web.Framework.Roblox
{
    public partial class RobloxApiFramework : ControllerBase
    {

        //this route only exists so versions without any colour data don't get a Permissions Denied error by default
        [HttpGet("/Asset/BodyColors.ashx")]
        private async Task<IActionResult> RCC_GetBodyColours004(long userId,string guid)
        {
            // The guid query value has to equal the same literal that StartGameServer004 writes
            // into the game server script as guid. Any other value, including a missing one, gets
            // a 403 with a plain-text body.
            if (guid != "RCC_ACCESS_GUID_PLACEHOLDER")
                return StatusCode(StatusCodes.Status403Forbidden, "Permissions Denied");
            // Only userId is forwarded, so the avatar-fetch route runs with its default placeId of
            // 0.
            return Redirect($"{Settings.CharacterFetchEndpoint}/v1.1/avatar-fetch?userId={userId}");
            
        }

        /// <summary>
        /// Both paths return whatever CharacterAppearance.LoadAppearanceData builds. The join
        /// script's CharacterAppearance URL points at the avatar-fetch path and passes both ids.
        /// </summary>
        [HttpGet("/Asset/CharacterFetch.ashx"), HttpGet("/v1.1/avatar-fetch")]
        private async Task<object> GetCharacterAppearance004(long userId, long placeId = 0) => await CharacterAppearance.LoadAppearanceData(userId, placeId);


        /// <summary>
        /// Convert.ToInt32 throws OverflowException for a universeId outside the int range, so such
        /// a request fails before any start info is loaded.
        /// </summary>
        [HttpGet("/v1.1/game-start-info")]
        private ActionResult<object> ReturnGameStartInfo004(long universeId) => (Roblox.Grid.RCCService.PHP.Features.LoadPrivateServerStartInfo(Convert.ToInt32(universeId)));

        [HttpGet("GetAllowedMD5Hashes")]
        private ActionResult<object> RCC_ReturnMD5Hashes004(string apiKey)
        {
            // The publish key is read from the configuration table on every request, so changing
            // that row takes effect without a restart.
            using (var dbConn = Website.DatabaseFramework.connection)
            {
                using (var publishKeyCmd = new NpgsqlCommand("select value as apikey from configuration where key = 'publishkey'", dbConn))
                {
                    // ExecuteScalar gives null when no 'publishkey' row exists, and the
                    // null-conditional ToString keeps that as null rather than throwing.
                    var publishKey = publishKeyCmd.ExecuteScalar()?.ToString();

                    // The comparison is exact and case-sensitive. Any mismatch returns a bare 403
                    // with no body.
                    if (publishKey == apiKey)
                        return Roblox.Grid.RCCService.PHP.PHPFunctions.GetAllowedHashesArray();
                    else
                        return StatusCode((int)HttpStatusCode.Forbidden);
                }
            }
        }

        /// <summary>
        /// Uses the same publish-key check as GetAllowedMD5Hashes, but a match returns an empty
        /// array, so a caller with the right key gets no security versions back.
        /// </summary>
        [HttpGet("GetAllowedSecurityVersions")]
        private object RCC_ReturnAllowedSecurityVersions004(string apiKey)
        {
            using (var dbConn = Website.DatabaseFramework.connection)
            {
                using (var publishKeyCmd = new NpgsqlCommand("select value as apikey from configuration where key = 'publishkey'", dbConn))
                {
                    var publishKey = publishKeyCmd.ExecuteScalar()?.ToString();

                    if (publishKey == apiKey)
                        return Array.Empty<object>();
                    else
                        return StatusCode((int)HttpStatusCode.Forbidden);
                }
            }
        }


        /// <summary>
        /// Answers 403 to both GET and POST whatever the request contains.
        /// </summary>
        [Route("pe")]
        [HttpGet, HttpPost]
        private StatusCodeResult PeTelemtry004() => StatusCode(403);


        [HttpPost("user/multi-following-exists")]
        public ActionResult<object> ReturnMultiFollowing()
        {
            using StreamReader stream = new(Request.Body);
            // The body is read by blocking on .Result instead of awaiting. Json.Deserialize
            // decides how each JSON value is typed inside the dictionary.
            var jsonObject =  Json.Deserialize<Dictionary<string, object>>(stream.ReadToEndAsync().Result);
            // A body that deserializes to null gets a 400. A body that parses but has no
            // targetUserIds key throws KeyNotFoundException at the indexer below.
            if (jsonObject !=  null)
            {
                // The direct cast only works if the deserializer produced an object[] for the JSON
                // array. Any other shape throws InvalidCastException.
                var userArray = (object[])jsonObject["targetUserIds"];
                var userResponse = new List<FollowingResponse>();
                // The foreach unboxes each element to long. Every element therefore has to be a
                // boxed long, or the loop throws InvalidCastException.
                foreach (long user in userArray)
                {
                    // Every requested user is reported as not followed. For example, targetUserIds
                    // [3, 7] gives two entries, both with isFollowing false.
                    userResponse.Add(new FollowingResponse() { userId = user, isFollowing = false });
                }
                return new MultiFollowingResponse() { followings = userResponse };
            }
            return BadRequest();
        }

        /// <summary>
        /// Returns the blob URL as text, not as a redirect, and only userid goes into it. For
        /// example, userid 42 gives
        /// {PlayerServicesEndpoint}/Persistence/GetBlob.ashx?type=blobtest&amp;BlobTest=42.
        /// </summary>
        [HttpGet("Persistence/GetBlobUrl.ashx")]
        public string GetBlobUrl(long placeid, long userid) => Settings.PlayerServicesEndpoint+"/Persistence/GetBlob.ashx?type=blobtest&BlobTest="+userid;

        /// <summary>
        /// An empty body means the client gets no servers to ping.
        /// </summary>
        [HttpGet("latency-measurements/get-servers-to-ping")]
        public string ReturnServersToPing() => "";

        /// <summary>
        /// Always returns the text "True" with no query parameters.
        /// </summary>
        [HttpGet("/Game/ChatFilter.ashx")]
        private string RCC_GetChatFilter004() => "True";


        /// <summary>
        /// Accepts the presence ping and sends back an empty response.
        /// </summary>
        [HttpGet("Game/ClientPresence.ashx")]
        private void ClientPresence004() { }

        [HttpPost("/presence/register-game-presence")]
        private void RegisterGamePresence004(long visitorId, long placeId, string gameId, string locationType)
        {
            // game instance information is not stored
        }

        [HttpPost("/presence/register-absence")]
        private void RegisterGamePresenceAbsence004(long visitorId)
        {
            // game instance information is not stored
        }

        /// <summary>
        /// Identifies the caller from the RBXAuthenticationNegotiation header by matching it
        /// against sessions.authticket, then joins to users to confirm the id exists.
        /// </summary>
        [HttpGet("currency/balance")]
        public ActionResult<object> GetUserBalanceClient()
        {
            try
            {
                using var TicketCheckConn = Website.DatabaseFramework.connection;
                using var SelectionCmd = new NpgsqlCommand(@"SELECT users.id
                                        FROM sessions
                                        INNER JOIN
                                            users ON users.id = sessions.id
                                        WHERE sessions.authticket = @ticket", TicketCheckConn);
// The header value is bound as a parameter. When the header is missing, the StringValues passed in
// is empty, which is expected to match no session.
SelectionCmd.AddVarchar("ticket", Request.Headers["RBXAuthenticationNegotiation"]);
                using var SelectionRdr = SelectionCmd.ExecuteReader();
                // Only the first matching row is read. No match returns 400.
                if (SelectionRdr.Read())
                {

                    // GetInt64OrNull(...).Value throws if the column is null. That exception is
                    // caught below and turned into a 500.
                    var userid = SelectionRdr.GetInt64OrNull("id").Value;
                    // tickets is always 0 and robux comes from EconomyFramework for the same id.
                    return new
                    {
                        robux = EconomyFramework.GetRobuxFromUserId(SelectionRdr.GetInt64OrNull("id").Value),
                        tickets = 0,
                        UserId = userid

                    };
                }
                return BadRequest();
            }
            catch
            {

                // Any failure, whether in the database or the economy lookup, becomes a bare 500
                // and the exception itself is dropped.
                return StatusCode((int)HttpStatusCode.InternalServerError);
            }
        }
        /// <summary>
        /// The client's type parameter is matched against the table's key column, so one row is
        /// addressed by (placeId, scope, type).
        /// </summary>
        [HttpPost("persistence/getV2")]
        public async Task<object> GetDataStore(long placeId, string type, string scope)
        {
            var keysArray = new List<string>();
            using (var conn = Website.DatabaseFramework.connection)
            {
                // COUNT(*) OVER () puts the total number of matched rows on every row, so the last
                // row read carries the full count.
                using (var cmd = new NpgsqlCommand(@$"SELECT entries, COUNT(*) OVER () AS count, ""key"" FROM {Settings.DataStoreDatabaseName} WHERE (placeid, scope, key) = (@placeid, @scope, @key)", conn))
                {
                    cmd.AddParameter("placeid", placeId);
                    cmd.AddParameter("scope", scope);
                    cmd.AddParameter("key", type);
                    using var rdr = cmd.ExecuteReader();
                    // Starts at 0 so a lookup that matches no rows reports EntryCount 0 with an
                    // empty Entries list. A null count column would turn it into null.
                    int? entryCount = 0;
                    while (rdr.Read())
                    {
                        entryCount = rdr.GetInt32OrNull("count");
                        // Each entry is serialized to its own JSON string before being added. The
                        // outer serialization then nests those strings, so the client receives
                        // Entries as an array of JSON-encoded strings, not objects.
                        keysArray.Add(JsonSerializer.Serialize(
                            new
                            {
                                Key = rdr.GetStringOrNull("key"),
                                Scope = scope,
                                Value = rdr.GetStringOrNull("entries"),
                            }));
                    }
                    // The payload is returned as a JSON string inside the action result, and
                    // Success is true whether or not any rows were found.
                    return JsonSerializer.Serialize(new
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

        /// <summary>
        /// The key parameter holds the value written to the entries column, and type names the row
        /// key, mirroring GetDataStore's lookup.
        /// </summary>
        [HttpPost("persistence/set")]
        public async Task<object> SetDataStore(long placeId, string key, string type, string scope, string target, int? valueLength)
        {
            using (var conn = Website.DatabaseFramework.connection)
            {
                // This select only decides whether a row for (placeId, scope, type) already
                // exists. Its column values are never read.
                using (var cmd = new NpgsqlCommand(@$"SELECT entries::jsonb, COUNT(*) OVER () AS count, ""key"" FROM {Settings.DataStoreDatabaseName} WHERE (placeid, scope, key) = (@placeid, @scope, @key)", conn))
                {
                    cmd.AddParameter("placeid", placeId);
                    cmd.AddParameter("scope", scope);
                    cmd.AddParameter("key", type);
                    using var rdr = cmd.ExecuteReader();
                    // hasNext is true when at least one matching row exists.
                    var hasNext = rdr.Read();
                    // Both the insert and the update are prepared up front with identical
                    // parameters, and only one of them is run.
                    using var insert = new NpgsqlCommand($@"INSERT INTO {(Settings.DataStoreDatabaseName)} (placeid, entries, key, scope) VALUES (@placeid, @entries::jsonb, @key, @scope)", Website.DatabaseFramework.connection);
                    insert.AddParameter("placeid", placeId);
                    // entries is cast to jsonb in SQL, so a key value that is not valid JSON makes
                    // the chosen statement fail with a PostgreSQL error.
                    insert.AddParameter("entries", key);
                    insert.AddParameter("key", type);
                    insert.AddParameter("scope", scope);
                    var update = new NpgsqlCommand($@"UPDATE {Settings.DataStoreDatabaseName} SET entries = @entries::jsonb WHERE (placeid, scope, key) = (@placeid, @scope, @key)", Website.DatabaseFramework.connection);
                    update.AddParameter("placeid", placeId);
                    update.AddParameter("entries", key);
                    update.AddParameter("scope", scope);
                    update.AddParameter("key", type);
                    NpgsqlCommand command;

                    // Acts as an upsert: insert when no row matched, otherwise overwrite entries
                    // on the existing row.
                    command = !hasNext ? insert : update;
                    command.ExecuteReader();
                    // The reply is the same success object whenever the statement runs without
                    // throwing.
                    return JsonSerializer.Serialize(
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
            using (var conn = Website.DatabaseFramework.connection)
            {
                // cardinality returns the number of elements in the friends array for that user's
                // row.
                using (var getCountCmd = new NpgsqlCommand("SELECT cardinality(friends) FROM user_friend WHERE user_id = @userid", conn))
                {
                    getCountCmd.AddParameter("userid", userId);
                    using (var rdr = await getCountCmd.ExecuteReaderAsync())
                    {
                        // Only the first row is read. A user with no user_friend row gets an error
                        // object with no success field.
                        if (rdr.Read())
                        {
                            var count = rdr.GetInt32(0);
                            return JsonSerializer.Serialize(new
                            {
                                success = true,
                                count = count
                            });
                        }
                        else
                        {
                            return JsonSerializer.Serialize(new
                            {
                                error = "Failed to get friendship count."
                            });
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Only the IsInGroup method is handled. Any other method returns 400 at once.
        /// </summary>
        [HttpGet("Game/LuaWebService/HandleSocialRequest.ashx")]
        private async Task<IActionResult> HandleSocialRequest004(string method, long playerId, long groupId, long userId)
        {
            switch (method)
            {
                case "IsInGroup":
                    // Only the group id in Settings.OldModGroupId is answered. For any other group
                    // the switch breaks and the final 400 is returned.
                    if (groupId == Settings.OldModGroupId)
                    {
                        using (var conn = Website.DatabaseFramework.connection)
                        {
                            var groupService = new GroupsService();
                            var groupRoleModel = await groupService.GetRoleForUser(userId);
                            // The role comes from GroupsService for userId alone. Rank 255 reports
                            // "Admin" and any other rank, for example 1, reports "Guest", with the
                            // numeric rank passed through.
                            return new JsonResult(new GroupResponse { Success = true, Role = groupRoleModel.Rank == 255 ? "Admin" : "Guest", Rank = groupRoleModel.Rank });
                        }
                    }
                    break;
                default:
                    return BadRequest();
            }
            return BadRequest();
        }


        /// <summary>
        /// Returns fixed camera options with every flag false, whatever the request contains.
        /// </summary>
        [HttpPost("/game/load-place-info")]
        public object LoadPlaceInfo() => new
        {
            FreeCamera = false,
            FirstPerson = false,
            ThirdPersonMap = false,
            MouseLockOff = false
        };


        /// <summary>
        /// Consumes a ticket: it returns true only on the first call for a key whose value is
        /// non-null, because a match is removed from currentJoinTickets.
        /// </summary>
        public static bool DoesAuthTicketExist(string ticket)
        {
            // FirstOrDefault on key/value pairs yields a default pair with a null Value when
            // nothing matches, which is why the check below tests Value.
            var authticket = currentJoinTickets.FirstOrDefault(t => t.Key == ticket);
            if (authticket.Value != null)
            {

                currentJoinTickets.Remove(authticket.Key);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Looks the ticket up without removing it, so the join script can be fetched more than
        /// once until DoesAuthTicketExist consumes the ticket.
        /// </summary>
        [HttpGet("/game/Join.ashx")]
        public ActionResult<object> RetrieveJoinScript(string joinTicket)
        {
            var authticket = currentJoinTickets.FirstOrDefault(t => t.Key == joinTicket).Value;
            if (authticket == null)
            {
                return StatusCode(403, "Invalid AuthTicket. This instance is possibly protected.");
            }


            // The base URL is rebuilt from the incoming request's scheme and host, so the URLs
            // inside the script follow whatever host the client used.
            var baseUrl = HttpContext.Request.Scheme + "://" + HttpContext.Request.Host.Value;
            // The object is serialized and signed so the client receives %signature%json. GameId
            // and SessionId are fresh GUIDs on every call, and ServerPort is looked up by the
            // ticket's jobId in Website.GameFramework.CurrentGameServerPorts.
            return Content(SignatureFramework.SignJsonResponseForClientFromPrivateKey(new
            {
                ClientPort = 0,
                MachineAddress = "localhost",
                ServerPort = Website.GameFramework.CurrentGameServerPorts[authticket.jobId],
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
            }));
        }

        /// <summary>
        /// Always reports no pending purchases, whatever PlaceId and PlayerId are.
        /// </summary>
        [HttpGet("gametransactions/getpendingtransactions")]
        public ActionResult<object> ReturnPendingTransactions(long PlaceId, long PlayerId) => new
        {
            purchaseNotificationCollection = Array.Empty<object>()
        };

        /// <summary>
        /// With UseStaticData set, replies status 1 and an empty blocked list. Otherwise it replies
        /// 400.
        /// </summary>
        [HttpGet("userblock/getblockedusers")]
        public ActionResult<object> ReturnBlockedUsers(long userId, int page) => Settings.UseStaticData ? new { status = 1, blockedUsers = new Dictionary<long, string>() } : BadRequest();

        /// <summary>
        /// Finds the first ticket, in dictionary enumeration order, whose PlaceId equals the
        /// requested place. Status 0 with all-null fields means no ticket is ready.
        /// </summary>
        [HttpGet("/game/PlaceLauncher.ashx"), HttpPost("/game/PlaceLauncher.ashx")]
        private Task<object> GetPlaceLauncherForClient004(long placeId)
        {
            var baseUrl = HttpContext.Request.Scheme + "://" + HttpContext.Request.Host.Value;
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
            // Status 2 hands back the ticket key twice: once inside the Join.ashx URL and once as
            // authenticationTicket. Authentication is pointed at the Negotiate route on the same
            // host.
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

        /// <summary>
        /// Returns an empty string for any place.
        /// </summary>
        [HttpGet("Game/GetClientJoinArgs")]
        public ActionResult<string> ReturnJoinArgs(long placeId) => string.Empty;

        /// <summary>
        /// Echoes the suggest value, and a missing value becomes an empty string.
        /// </summary>
        [HttpGet("/Login/Negotiate.ashx"), HttpPost("/Login/Negotiate.ashx")]
        public ActionResult<string> NegotiateAuthentication(string suggest) => suggest ?? string.Empty;

        [HttpPost("client-status/set")]
        private bool SetClientStatusJoinJs004() => true;

        /// <summary>
        /// Returns the absolute Negotiate URL on whatever host the request came in on.
        /// </summary>
        [HttpGet("login/RequestAuth.ashx")]
        public string RequestAuthForStudio() => HttpContext.Request.Scheme + "://" + HttpContext.Request.Host.Value + "/Login/Negotiate.ashx";

        /// <summary>
        /// Resolves the same RBXAuthenticationNegotiation header as currency/balance, but against
        /// the authtickets table instead of sessions.
        /// </summary>
        [HttpGet("game/GetCurrentUser.ashx")]
        private ActionResult<object> ReturnCurrentUserId004()
        {
            using var TicketCheckConn = Website.DatabaseFramework.connection;
            using var SelectionCmd = new NpgsqlCommand("SELECT userid FROM authtickets WHERE ticket = @ticket", TicketCheckConn);
            SelectionCmd.AddVarchar("ticket", Request.Headers["RBXAuthenticationNegotiation"]);
            using var SelectionRdr = SelectionCmd.ExecuteReader();
            // Returns the first matching userid, which may be null. No row returns 400.
            if (SelectionRdr.Read())
                return SelectionRdr.GetInt64OrNull("userid");
            return BadRequest();
        }

        /// <summary>
        /// Returns an empty JSON object as the settings.
        /// </summary>
        [HttpGet("my/settings/json")]
        private object ReturnSettingsJson004() => new { };

        /// <summary>
        /// Returns a fixed JSON text reporting success with an empty message.
        /// </summary>
        [HttpPost("/game/validate-machine")]
        public string ValidateMachine() => "{\"success\":true,\"message\":\"\"}";

        /// <summary>
        /// Every origin and destination pair is reported as valid.
        /// </summary>
        [HttpGet("game/validate-place-join"), HttpGet("universes/validate-place-join")]
        private string ValidatePlaceJoin004(long originPlaceId, long destinationPlaceId) => "true";

        [HttpPost("moderation/filtertext")]
        private ActionResult<object> FilterText_Old004()
        {
            // A request that is not form-encoded is treated as empty text. The text is returned
            // unchanged as both white and black, so nothing is filtered.
            var text = Request.HasFormContentType ? Request.Form["text"].ToString() : "";
            return new
            {
                data = new { white = text, black = text },
                success = true
            };
        }

        [HttpPost("moderation/v2/filtertext")]
        private ActionResult<object> FilterText_ChatFilterFunction004()
        {
            // Same pass-through as the older route: both age variants carry the submitted text as
            // it came in.
            var text = Request.HasFormContentType ? Request.Form["text"].ToString() : "";
            return new
            {
                success = true,
                data = new { AgeUnder13 = text, Age13OrOver = text }
            };
        }

        /// <summary>
        /// Always reports that the asset is not owned.
        /// </summary>
        [HttpGet("ownership/hasasset")]
        private Task<bool> ReturnIfUserHasAsset004(long assetId) => Task.FromResult(false);

        /// <summary>
        /// Returns placeholder product info where both ids equal assetId, with empty name and
        /// description, zero price and not for sale.
        /// </summary>
        [HttpGet("marketplace/productinfo")]
        private object GetProductInfoMPS004(long assetId) => new
        {
            AssetId = assetId,
            ProductId = assetId,
            Name = "",
            Description = "",
            PriceInRobux = 0,
            IsForSale = false,
            IsPublicDomain = false
        };

        /// <summary>
        /// Returns a fixed device record: tracker id 0 and a null device identifier.
        /// </summary>
        [HttpGet("device/initialize"), HttpPost("device/initialize")]
        public object InitializeForMobile() => new
        {
            browserTrackerId = 0,
            appDeviceIdentifier = (string)null
        };

        /// <summary>
        /// Accepts the call for any place id and returns nothing.
        /// </summary>
        [HttpGet("games/start"), HttpPost("games/start")]
        private void GameStartMobile004(long placeid) { }

        /// <summary>
        /// Returns an empty JSON object, so no installer CDNs are listed.
        /// </summary>
        [HttpGet("install/GetInstallerCdns.ashx")]
        private string ReturnInstallerCdns004() => "{}";

        [HttpGet("/install/unsupported.aspx")]
        private bool IsSupported004() => true;

        /// <summary>
        /// The setup download always gets a 404.
        /// </summary>
        [HttpGet("/install/setup.ashx")]
        private Task<IActionResult> ReturnSetup004() => Task.FromResult<IActionResult>(NotFound());

        /// <summary>
        /// Any binary type gets a 404.
        /// </summary>
        [HttpGet("GetCurrentClientVersionUpload")]
        private ActionResult<object> ReturnCurrentClientVersion004(string binaryType) => NotFound();

        /// <summary>
        /// Every flag type gets an empty dictionary, so the client falls back on its own flag
        /// defaults.
        /// </summary>
        [HttpGet("/Setting/Get/{type}"), HttpGet("/Setting/QuietGet/{type}")]
        private ActionResult<object> RetrieveFFlags004(string type) => new Dictionary<string, object>();

        /// <summary>
        /// The upload is acknowledged with 200 and neither the file name nor any content is kept.
        /// </summary>
        [HttpPost("/Error/Grid.ashx")]
        private ActionResult UploadErrorFileToGrid004(string filename) => Ok();

        /// <summary>
        /// Reports whitelist chat filtering and not under 13 for any player id.
        /// </summary>
        [HttpGet("/game/players/{id:long}")]
        public ActionResult<object> RetrieveChatFilterStatusForPlayer(long id) => new
        {
            ChatFilter = "whitelist",
            IsUnder13 = false
        };

        /// <summary>
        /// Reports success but never grants manage rights.
        /// </summary>
        [HttpGet("/users/{id:long}/canmanage/{placeId:long}")]
        private ActionResult<object> ReturnCanManage004(long id, long placeId) => new

        {
            Success = true,
            CanManage = false
        };
    }
}
