/*
 * API controller routed at the site root that answers calls made by game clients, the studio tool
 * and RCC processes. It covers character appearance, body colours, join scripts, auth tickets,
 * ownership checks and settings templates. Many endpoints return fixed values or empty success
 * responses. The two static dictionaries are process-wide state that SoapFramework uses to map
 * game job ids to server ports. GetGameAuthTicket is a static helper that issues or stores auth
 * tickets from a request and a cookie.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using System.Data;
using web_trunk.Enums;
using web_trunk.Objects;
using web_trunk.Services;
using web_trunk.Web.Services;
using web_trunk.Web.Framework.Models;
using web_trunk.Pages.Models;
using System.Threading.Tasks;

namespace web_trunk.Web.Framework.Roblox
{
    [ApiController]
    [Route("/")]
    public partial class RobloxApiFramework : ControllerBase
    {
        /// <summary>
        /// Static, so every request in the process shares one map from job id to the port that
        /// StartGameServer002 registers and ExecuteScript reads back.
        /// </summary>
        public static Dictionary<string, int> CurrentGameServerPorts = new Dictionary<string, int>();

        /// <summary>
        /// Static map from place id to a string, shared across the process.
        /// </summary>
        public static Dictionary<long, string> CurrentPlaceIdsInUse = new Dictionary<long, string>();

        [HttpGet("/Asset/CharacterFetch.ashx")]
        [HttpGet("/v1.1/avatar-fetch")]
        public async Task<object> RCC_GetCharacterAppearanceLatest(long userId, long placeId)
        {
            // Built up front, but only the final XML branch uses it. Requests whose path contains
            // avatar-fetch instead get a bare JSON object with avatar type, accessories, body
            // colours, animations and scales. That object is not wrapped in Ok, unlike the XML
            // branches.
            string CharacterAppearanceData =
                $"{Settings.BaseUrl}/asset/?userId={userId}&t={web_trunk.Services.Internal.UserService.GetPlayerThumbnailHash(userId)}";

            // for old website to compatibility we just return the object at root
            if (Request.Path.ToUriComponent().Contains("avatar-fetch"))
                return new
                {
                    resolvedAvatarType = AvatarService.GetAvatarType(userId),

                    accessories = AvatarService.GetUserAccessories(userId).Select(x => new
                    {
                        assetId = x,
                        assetType = AvatarService.GetAssetTypeFromAsset(x)
                    }).ToArray(),

                    bodyColors = AvatarService.GetBodyColorsForUser(userId),
                    animations = AvatarService.GetAnimations(userId),
                    scales = AvatarService.GetScales(userId)
                };

            // Legacy emulation returns only the user id element, e.g. userId 5 gives <Val
            // type="int">5</Val>.
            if(Settings.EmulateLegacyCharacter)
            {
                // we just don't add the asset URL
                return Ok($@"
<Val type=""int"">{userId}</Val>
");
            } else
            {
                // With no thumbnail hash there is no asset URL to offer, so the output is the same
                // as the legacy branch.
                if (web_trunk.Services.Internal.UserService.GetPlayerThumbnailHash(userId) == null)
                    return Ok($@"
<Val type=""int"">{userId}</Val>
");
                

                // assets
                return Ok($@"
<Val type=""int"">{userId}</Val>
<Item >
<Properties>
<string name=""Url"">{CharacterAppearanceData}</string>
</Properties>
</Item>
");
            }
           
        }

        [HttpGet("/Asset/BodyColors.ashx")]
        private async Task<IActionResult> RCC_GetBodyColours002(long userId, string guid)
        {
            // The header is added only when it is not already set, and guid is copied as received,
            // even if null.
            if (!Response.Headers.ContainsKey("Roblox-GUID"))
            {
                Response.Headers.Add("Roblox-GUID", guid);
            }

            // The body colours URL is built for a fixed place id, whatever place the caller is in.
            return Ok(AvatarService.GetBodyColorsUrlForUser(placeId: 1818, userId: userId));
        }

        // ***** LUA API ******

        [HttpGet("/v1.1/game-start-info")]
        private ActionResult<object> ReturnGameStartInfo002(long universeId)
        {
            // The JSON start info is produced only when RobloxServices.DisableRobloxAPIs is true,
            // and otherwise the response is 501. universeId does not affect the output.
            if (RobloxServices.DisableRobloxAPIs)
            {
                return new JsonResult(new
                {
                    PlaceId = 0,
                    UniverseId = 0,
                    CreatingUniverseId = 1,

                    JoinScript = new
                    {
                        ChatStyleV2 =
                          "ClassicAndBubble", //: "ClassicAndBubble" || "default" || "ClassicOnly" || "BubbleOnly",
                        UseGeoscaler =
                          false, //: true || false
                        BrowserTrackerId = HttpContext.Connection.Id,
                        VendorId = 0,
                        wasPressedFromEmbed =
                          false,
                        isRobloxPlace = true,
                        canJoinWithoutPlaceId =
                          false,
                        isUnknownOrUnder13 =
                          false, //: true || false
                        chatStyle =
                          "ClassicAndBubble", //: "ClassicAndBubble" || "default" || "ClassicOnly" || "BubbleOnly",
                    },

                    VendorId = 0,
                    IsUnknownOrUnder13 = false,
                    GenerateTeleportJoin = false,
                });
            } else
            {
                return StatusCode(501);
            }
        }

        [HttpGet("GetAllowedMD5Hashes")]
        private ActionResult<object> RCC_ReturnMD5Hashes002(string apiKey)
        {
            // A missing key passes. Any supplied key is refused unless DebugMode is on, e.g.
            // apiKey=abc with DebugMode off gives the problem response, which is 500 by default.
            if (apiKey != null && !Settings.DebugMode)
            {
                return Problem("Invalid API Key specified");
            }

            return Ok();
        }

        [HttpGet("GetAllowedSecurityVersions")]
        private ActionResult<object> RCC_ReturnAllowedSecurityVersions002(string apiKey)
        {
            // Same key rule as the MD5 hash endpoint.
            if (apiKey != null && !Settings.DebugMode)
            {
                return Problem("Invalid API Key specified");
            }

            return Ok();
        }

        [HttpPost("/v1.0/SequenceStatistics/AddToSequence")]
        [HttpPost("/v1.1/Counters/Increment")]
        [HttpPost("/v1.0/SequenceStatistics/BatchAddToSequencesV2")]
        [HttpPost("v1.0/MultiIncrement")]
        [HttpPost("/game/report-stats")]
        private ActionResult<object> TelemetryRccFunctions002()
        {
            // All five telemetry routes discard the body and answer 204.
            return NoContent();
        }

        [HttpPost("user/multi-following-exists")]
        private ActionResult<object> ReturnMultiFollowing002()
        {
            return Ok();
        }

        //****** Persistence Web API ************

        [HttpGet("Persistence/GetBlobUrl.ashx")]
        private string GetBlobUrl002(long placeid, long userid)
        {
            // Uses placeid alone, e.g. placeid 9 gives {BaseUrl}/asset/?id=9.
            return $"{Settings.BaseUrl}/asset/?id=" + placeid;
        }

        [HttpGet("latency-measurements/get-servers-to-ping")]
        private string ReturnServersToPing002()
        {
            return $"{Settings.BaseUrl}/game/latency-measurements/get-servers-to-ping";
        }

        [HttpGet("GetAllowedSecurityKeys")]
        [HttpGet("api.GetAllowedSecurityKeys")]
        public string ReturnAllowedSecurityKeys()
        {
            // Fixed JSON text holding a jsonFormat array of three strings.
            return "{\n  \"jsonFormat\": [\n    \"<security-key-1>\",\n    \"<security-key-2>\",\n    \"<security-key-3>\"\n  ]\n}";
        }

        [HttpGet("/Game/ChatFilter.ashx")]
        public string RCC_GetChatFilter()
        {
            // Always the plain text True, whatever the request.
            return "True";
        }
        /// <summary>
        /// A void action, so the POST is answered with an empty success and nothing is stored.
        /// </summary>
        [HttpPost("persistence/set")]
        private void SetDataStore002()
        {

        }

        [HttpGet("Game/LuaWebService/HandleSocialRequest.ashx")]
        private IActionResult HandleSocialRequest002(string method, long playerId, long groupId)
        {
            // Only the IsInGroup method is handled, and any other method gets an empty 200.
            if (method == "IsInGroup")
            {
                // The cast is unchecked, so a negative id wraps, e.g. -1 becomes 4294967295.
                if (PlayerController.IsInGroup(groupId, (uint)playerId))
                {
                    return this.ROBLOXXML(new InGroupModel { IsInGroup = "true" });
                }
                else
                {
                    return this.ROBLOXXML(new InGroupModel { IsInGroup = "false" });
                }
            }
            return Ok();

        }

        [HttpPost("/game/load-place-info")]
        private object LoadPlaceInfo002()
        {
            return Ok();
        }

        /// <summary>
        /// Filters on the ticket value alone, so any stored row with that value counts. The reader
        /// is closed before either return.
        /// </summary>
        private static bool DoesAuthTicketExist002(string ticket)
        {
            NpgsqlDataReader sqlReader = null;
            using (var Con = Website.DatabaseFramework.connection)
            {
                Con.Open();
                using (var Command = new NpgsqlCommand("SELECT * FROM authentication_tickets WHERE ticket = @ticket LIMIT 1;", Con))
                {
                    Command.Parameters.AddWithValue("ticket", ticket);
                    sqlReader = Command.ExecuteReader();
                    if (sqlReader.HasRows)
                    {
                        sqlReader.Close();
                        return true;
                    } else
                    {
                        sqlReader.Close();
                        return false;
                    }
                }
            }
        }

        [HttpGet("/Game/Join.ashx")]
        private ActionResult<object> RetrieveJoinScript002(string ticket, string jobId, long placeId)
        {
            // The job id is checked before the ticket. The kick text is made of Lua comment lines,
            // so a client running it does nothing.
            if (jobId == null)
                return Content("--THIS CLIENT WAS KICKED\r\n--ERROR: THE GAME SESSION ID WAS INVALID OR UNSPECIFIED");

            if (!DoesAuthTicketExist(ticket))
                return Content("--THIS CLIENT WAS KICKED\r\n--ERROR: THE AUTH TICKET WAS INVALID");

            // Both checks passed. The ticket, job id and place id are embedded into the generated
            // script along with the base URL.
            return this.Lua(story: web_trunk.Pages.Scripts.ClientAppSettings.GetGameBillboardDisplayCorrected(Settings.BaseUrl, ticket, jobId, "none", placeId), "NewClientAppSettings");
        }

        [HttpGet("gametransactions/getpendingtransactions")]
        private ActionResult<object> ReturnPendingTransactions002(long PlaceId, long PlayerId)
        {
            return Ok();
        }

        [HttpGet("userblock/getblockedusers")]
        private ActionResult<object> ReturnBlockedUsers002(long userId, int page)
        {
            return Ok();
        }

        [HttpGet("game-auth/getauthticket")]
        private string GetGuestAuthTicket002()
        {
            // Returns a new random 27-character string on each call without storing it here.
            return Generators.GenerateString(27);
        }

        /// <summary>
        /// Has three outcomes. A usable cookie with a known user gets a ticket from Authenticator
        /// for that user. A usable cookie with no matching user gets a random ticket stored
        /// directly with userid -1. A null, empty or whitespace cookie gets an Authenticator ticket
        /// for -1.
        /// </summary>
        public static string GetGameAuthTicket(HttpRequest NewRequest, string cookie)
        {
            string authTicket = "";

            // IsNullOrWhiteSpace already covers the null and empty cases.
            if (!string.IsNullOrEmpty(cookie) && !string.IsNullOrWhiteSpace(cookie))
            {
                // Blocks on the lookup so that the static method can stay synchronous.
                rbx_user user = UserController.GetUserByCookie(cookie).Result;

                if (user != null)
                {
                    authTicket = Authenticator.GenerateAuthticket(user.id, NewRequest.HttpContext.Connection.RemoteIpAddress.ToString());
                    return authTicket;
                }
                else
                {
                    authTicket = Generators.GenerateString(27);

                    using (var Con = Website.DatabaseFramework.connection)
                    {
                        Con.Open();
                        // Only this branch writes the ticket row itself, and it records the
                        // caller's IP and an expiry time.
                        using (var Command = new NpgsqlCommand("INSERT INTO authentication_tickets (ticket, userid, ipaddress, expiration) VALUES (@ticket, @userid, @ipaddress, @expiration);", Con))
                        {
                            Command.Parameters.AddWithValue("ticket", authTicket);
                            Command.Parameters.AddWithValue("userid", -1);
                            Command.Parameters.AddWithValue("ipaddress", NewRequest.HttpContext.Connection.RemoteIpAddress.ToString());
                            // Expiry is ten hours after issue in UTC, e.g. issued at 12:00 UTC it
                            // expires at 22:00 UTC.
                            Command.Parameters.AddWithValue("expiration", DateTime.UtcNow.AddHours(10));
                            Command.ExecuteNonQuery();
                        }
                    }
                    return authTicket;
                }
            }
            else
            {
                return Authenticator.GenerateAuthticket(-1, NewRequest.HttpContext.Connection.RemoteIpAddress.ToString());

            }
        }

        [HttpPost("/Game/PlaceLauncher.ashx")]
        [HttpGet("/Game/PlaceLauncher.ashx")]
        private async Task<object> GetPlaceLauncherForClient002(string ticket, long placeId)
        {
            // Reports status 2 with a fixed job id. The ticket and placeId are echoed into the
            // join URL, e.g. ticket=abc and placeId=7 give
            // .../game/join.ashx?ticket=abc&jobId=some_job_id&placeId=7.
            return new
            {
                jobId = "some_fake_job_id",
                status = 2,
                joinScriptUrl = $"{Settings.BaseUrl}/game/join.ashx?ticket={ticket}&jobId=some_job_id&placeId={placeId}"
            };
        }

        [HttpGet("/Login/Negotiate.ashx")]
        [HttpPost("/Login/Negotiate.ashx")]
        private ActionResult<string> NegotiateAuthentication002(string suggest)
        {
            try
            {
                // for studio authentication.
                Response.Headers.Add("Set-Cookie", ".ROBLOSECURITY=<studio-session-cookie>");
                return "";
            } catch(Exception)
            {
                return Problem(
                    detail: "Invalid SuggestedUsername Attached",
                    statusCode: 400
                );
            }
        }

        [HttpGet("Login/RequestAuth.ashx")]
        private string RequestAuthForStudio002()
        {
            // Returns the URL of the current-user endpoint as plain text.
            return $"{Settings.BaseUrl}/game/GetCurrentUser.ashx";
        }

        [HttpGet("game/GetCurrentUser.ashx")]
        private ActionResult<object> ReturnCurrentUserId002()
        {
            // this endpoint used for Roblox Studio (if logged in and also team create)
            return Ok(net.addr.subspace.rbx4j.models.authentication.StudioAuthenticationCheckModel.NotAuthenticated());
        }

        [HttpGet("my/settings/json")]
        private ActionResult<object> ReturnSettingsJson002()
        {
            // this endpoint used for performance metrics in roblox studio 
            return Ok();
        }

        [HttpPost("/game/validate-machine")]
        private string ValidateMachine002()
        {
            // Every machine is reported as valid.
            return "true";
        }

        [HttpGet("universes/validate-place-join")]
        private ActionResult<object> ValidatePlaceJoin002(long originPlaceId, long destinationPlaceId)
        {
            // the clone places are not implemented, so joining them is refused

            bool bIsPrivate =
                destinationPlaceId == 384 ||
                destinationPlaceId == 192 ||
                destinationPlaceId == 858 ||
                destinationPlaceId == 156 ||
                destinationPlaceId == 379 ||
                destinationPlaceId == 125 ||
                destinationPlaceId == 290 ||
                destinationPlaceId == 102 ||
                destinationPlaceId == 52 ||
                destinationPlaceId == 342;


            return Ok(new
            {
                isPlayable = !bIsPrivate
            });
        }

        [HttpPost("moderation/v2/filtertext")]
        private ActionResult<object> FilterText_ChatFilterFunction002()
        {
            return Ok();
        }

        [HttpGet("ownership/hasasset")]
        public bool ReturnIfUserHasAsset(long userId, long assetId)
        {
            NpgsqlDataReader sqlReader = null;
            using (var Con = Website.DatabaseFramework.connection)
            {
                // Matches an asset whose id equals assetId or whose name equals its text form,
                // e.g. 42 matches id 42 or name '42'. The bound @bIsSaleable is always true, so
                // that condition never filters anything.
                using (var Command = new NpgsqlCommand("SELECT 1 FROM assets WHERE (id = @assetid OR name = @assetid::text) AND owneruserid = @userid AND @bIsSaleable LIMIT 1;", Con))

                {
                    Command.Parameters.AddWithValue("assetid", assetId);
                    Command.Parameters.AddWithValue("userid", userId);
                    Command.Parameters.AddWithValue("bIsSaleable", true);
                    // HasRows decides the answer and the reader is closed before either return.
                    sqlReader = Command.ExecuteReader();
                    if (sqlReader.HasRows)
                    {
                        sqlReader.Close();
                        return true;
                    }
                    else
                    {
                        sqlReader.Close();
                        return false;
                    }
                }
            }
        }

        [HttpGet("marketplace/productinfo")]
        public object GetProductInfoMPS(long assetId)
        {
            // Passes straight through to AssetsController.GetAssetInfo.
            return AssetsController.GetAssetInfo(assetId);
        }

        [HttpGet("device/initialize")]
        [HttpPost("device/initialize")]
        private object InitializeForMobile002()
        {
            // Sets a fixed session cookie before building the reply. analyticsSessionId is a new
            // GUID on every call.
            Response.Headers.Add("Set-Cookie", ".ROBLOSECURITY=<device-session-cookie>");
            return new
            {
                libraryStatus = 0,
                countryCode = web_trunk.Services.Internal.ConfigurationService.COUNTRY_ALPHA_2_CODE,
                analyticsSessionId = Guid.NewGuid(),
                applicationSettings = new { },
            };
        }

        [HttpGet("install/GetInstallerCdns.ashx")]
        public string ReturnInstallerCdns()
        {
            // The base URL doubles as the installer CDN list.
            return Settings.BaseUrl;
        }

        [HttpGet("/install/unsupported.aspx")]
        private bool IsSupported002()
        {
            // Always answers false.
            return false;
        }

        [HttpGet("/install/setup.ashx")]
        public IActionResult ReturnSetup()
        {
            // A string path makes this a virtual file result, resolved against the web root.
            return File("sample_setup.txt", "text/plain");
        }

        [HttpGet("GetCurrentClientVersionUpload")]
        public ActionResult<object> ReturnCurrentClientVersion(string binaryType)
        {
            // The same version string is returned for every binaryType.
            return Content("version-a664b5716a754274");
        }

        /// <summary>
        /// This and the next three settings endpoints serve a named template file as JSON and do no
        /// checks. The RCCService one below adds the key rule.
        /// </summary>
        [HttpGet("/Setting/Get/ClientAppSettings")]
        [HttpGet("/Setting/QuietGet/ClientAppSettings/")]
        public ActionResult<object> RetrieveClientFFlags()
        {
            return Content(Template.ReturnTemplate("ClientAppSettingsDefault.json"), "application/json");
        }

        [HttpGet("/Setting/Get/StudioAppSettings")]
        [HttpGet("/Setting/QuietGet/StudioAppSettings/")]
        public ActionResult<object> RetrieveStudioAppSettings()
        {
            return Content(Template.ReturnTemplate("StudioAppSettingsDefault.json"), "application/json");
        }

        [HttpGet("/Setting/Get/WindowsBootstrapperSettings/")]
        [HttpGet("/Setting/QuietGet/WindowsBootstrapperSettings/")]
        public ActionResult<object> RetrieveBootstrapperFFlags()
        {
            return Content(Template.ReturnTemplate("BootstrapperSettingsDefault.json"), "application/json");
        }

        [HttpGet("/Setting/Get/WindowsStudioBootstrapperSettings/")]
        [HttpGet("/Setting/QuietGet/WindowsStudioBootstrapperSettings/")]
        public ActionResult<object> RetrieveStudioBootstrapperFFlags()
        {
            return Content(Template.ReturnTemplate("StudioBootstrapperSettingsDefault.json"), "application/json");
        }

        [HttpGet("/Setting/Get/AndroidAppSettings/")]
        [HttpGet("/Setting/QuietGet/AndroidAppSettings/")]
        public ActionResult<object> RetrieveAndroidFFlags()
        {
            return Content(Template.ReturnTemplate("AndroidAppSettingsDefault.json"), "application/json");
        }

        [HttpGet("/Setting/Get/RCCService/")]
        [HttpGet("/Setting/QuietGet/RCCService/")]
        public ActionResult<object> RetrieveRCCServiceFFlags(string apiKey)
        {
            // Same key rule as the MD5 hash endpoint before the template is served.
            if (apiKey != null && !Settings.DebugMode)
            {
                return Problem("Invalid API Key specified");
            }

            return Content(Template.ReturnTemplate("RCCServiceSettingsDefault.json"), "application/json");
        }

        [HttpPost("/Error/Grid.ashx")]
        public ActionResult UploadErrorFileToGrid(string filename)
        {
            // crash dumps from the grid are uploaded here
            Directory.CreateDirectory(Settings.GridDumpsPath);
            // GetFileName strips directory parts, so ../x.dmp is written as x.dmp inside
            // GridDumpsPath. A file with the same name is overwritten. A null filename makes
            // Path.Combine throw.
            using (var dump = System.IO.File.Create(Path.Combine(Settings.GridDumpsPath, Path.GetFileName(filename))))
                Request.Body.CopyToAsync(dump).Wait();
            return Ok();
        }

        [HttpGet("/game/players/{id:long}")]
        private ActionResult<object> RetrieveChatFilterStatusForPlayer002(string apiKey = "")
        {
            // apiKey defaults to an empty string, which is not null. With DebugMode off, even a
            // request without the key gets the problem response. The id route value is not bound
            // to any parameter.
            if (apiKey != null && !Settings.DebugMode)

            {
                return Problem("Invalid API Key specified");
            }

            return Ok(new
            {
                enabled = true,
            });
        }

        [HttpGet("/users/{id:long}/canmanage/{placeId:long}")]
        public ActionResult<object> ReturnCanManage(long id, long placeId)
        {
            // Always reports success with CanManage false, whatever the ids.
            return Ok(new
            {
                Success = true,
                CanManage = false
            });
        }
    }
}
