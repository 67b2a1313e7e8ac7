/*
 * Starts jobs on the RCC service in two ways. The raw POST helpers send hand-built SOAP XML over
 * HttpClient: PostToRcc returns the reply body and PostToRccGS discards it. Every render method
 * and StartGameServer004 instead use the generated RCCServiceSoapClient pointed at
 * Settings.RCCRenderServiceAddress. Each render method fills a Lua template through
 * RenderScripts.GenerateThumbnailScript, adding a callback URL on the render endpoint that carries
 * the asset or user id and the job name. It then serializes the script with expiry, job id,
 * category and usually four cores, and returns the service's OpenJobResult. RequestPlayerRender
 * picks one of these by avatar type, and StartGameServer004 builds its game server script inline.
 */
using Microsoft.AspNetCore.Mvc;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Text.Json;
using Npgsql;
using RCCServiceSoap;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Framework.Roblox
{
    public partial class SoapFramework : ControllerBase
    {

        /// <summary>
        /// A new HttpClient is created and disposed on every call. The reply body is returned
        /// whatever the HTTP status, so an error reply comes back as text too.
        /// </summary>
        public static async Task<string> PostToRcc(string URL, string XML, string SOAPAction)
        {
            using (HttpClient httpclient = new())
            {
                using (HttpRequestMessage httpRequest = new()
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri($"http://{URL.Replace("http://", "")}"),
                    Headers =
                    {
                        {HttpRequestHeader.ContentType.ToString(),"text/xml; charset=utf-8"},
                        {"SOAPAction",SOAPAction}
                    },
                    Content = new StringContent(XML, Encoding.UTF8, "text/xml")
                })
                {
                    using (HttpResponseMessage httpResponse = await httpclient.SendAsync(httpRequest))
                        return await httpResponse.Content.ReadAsStringAsync();
                }
            }
        }
        /// <summary>
        /// Sends the same kind of request as PostToRcc but only waits for the reply to arrive.
        /// Network failures from SendAsync still surface to the caller.
        /// </summary>
        public static async Task PostToRccGS(string URL, string XML, string SOAPAction)
        {
            using (HttpClient httpclient = new())
            {
                using (HttpRequestMessage httpRequest = new()
                {
                    Method = HttpMethod.Post,
                    RequestUri = new Uri($"http://{URL.Replace("http://", "")}"),
                    Headers =
                    {
                        {HttpRequestHeader.ContentType.ToString(),"text/xml; charset=utf-8"},
                        {"SOAPAction",SOAPAction}
                    },
                    Content = new StringContent(XML, Encoding.UTF8, "text/xml")
                })
                {
                    using (HttpResponseMessage httpResponse = await httpclient.SendAsync(httpRequest)) { }
                }
            }
        }

        /// <summary>
        /// The (int) casts are unchecked, so a JobExpiration above int.MaxValue wraps around
        /// instead of throwing.
        /// </summary>
        public static async Task<string> RequestPlayerRender(string AvatarType, long userId, string BaseUrl, long JobExpiration, string JobName)
        {
            switch (AvatarType)
            {
                // default sits with "PlayerAvatar", so any unrecognised type, null included, gets
                // a full 3D avatar render.
                default:
                case "PlayerAvatar":
                    // Only this path returns a serialized status object. The other paths return
                    // the service's raw OpenJobResult string.
                    return JsonSerializer.Serialize(await RequestPlayer3DRender(userId, (int)JobExpiration, JobName));
                case "Headshot":
                    // The user id is passed as RequestHeadRender's assetId, so the callback URL
                    // carries assetId equal to the user id.
                    return await RequestHeadRender(userId, (int)JobExpiration, JobName);
                case "T-Shirt":
                    // "T-Shirt" is mapped to the "TShirt" template name used by
                    // RequestClothingRender.
                    return await RequestClothingRender(userId, (int)JobExpiration, JobName, "TShirt");
                case "Shirt":
                    return await RequestClothingRender(userId, (int)JobExpiration, JobName, "Shirt");
                case "Pants":
                    return await RequestClothingRender(userId, (int)JobExpiration, JobName, "Pants");

            }
        }

        /// <summary>
        /// Outcomes are reported as Status codes: 0 with Expiration when the service answers "OK",
        /// 1 for any other answer, and 3 when the call throws.
        /// </summary>
        public static async Task<object> RequestPlayer3DRender(long userId, int jobExpiration, string jobName)
        {
            var baseUrl = Settings.BaseUrl;
            using (var soapClient = new RCCServiceSoapClient(RCCServiceSoapClient.EndpointConfiguration.RCCServiceSoap, new EndpointAddress($"http://{Settings.RCCRenderServiceAddress}")))
            {
                // The membership check turns on LOCALRENDERREGISTRY for users whose membership is
                // at least TurboBuildersClub. characterAppearance points back at this site's
                // CharacterFetch route for the same user.
                var job = JsonSerializer.Serialize(new
                {
                    script = RenderScripts.GenerateThumbnailScript("PlayerThumbnail.lua",
                    new Dictionary<string, dynamic>() {
                        { "{{FPSCAP}}" , Settings.RenderFPS},
                        { "{{RANDOMIZE}}" , Settings.SourceRandomization},
                        { "{{RENDERENDPOINT}}" , $"http://{Settings.RenderEndpointUrl}/PlayerCallback?userId={userId}&jobId={jobName}&imgsize=420x420"},
                        { "{{POSX}}" , "2.3"},
                        { "{{BASEURL}}" ,baseUrl},
                        { "{{USERID}}" , userId },
                        { "{{ASSETMANAGERURL}}" , false },
                        { "{{LOCALRENDERREGISTRY}}" , UserFramework.GetUserMembershipInt(userId) >= (int)MembershipType.TurboBuildersClub},
                    }),
                    expirationInSeconds = jobExpiration,
                    characterAppearance = $"{baseUrl}/Asset/CharacterFetch.ashx?userId={userId}",
                    jobId = jobName,
                    category = (int)RCCJOBCategory._3D_RENDER,
                    cores = 4
                });
                try
                {
                    // Uses the 3D render call and category, not OpenJobAsync like the other render
                    // methods.
                    var jobResponse = (await soapClient.OpenJob3DRenderAsync(jobName, job, RCCJOBCategory._3D_RENDER)).OpenJob3DRenderResult;
                    if (jobResponse == "OK")
                    {
                        return new
                        {
                            Expiration = jobExpiration,
                            Status = 0
                        };
                    }
                    else
                    {
                        return new
                        {
                            Status = 1
                        };
                    }
                }
                catch (Exception ex)
                {
                    // Only the stack trace is logged, not the exception message.
                    Logger.LogWarning($"Render returned the following error \n {ex.StackTrace}");
                    return new
                    {
                        Status = 3,

                    };
                }
            }
        }

        /// <summary>
        /// Always uses the Hats.lua template whatever kind of asset assetId refers to.
        /// </summary>
        public static async Task<string> RequestAssetRender(long assetId, int jobExpiration,
            string jobName)
        {
            var keyValuePairs = new Dictionary<string, dynamic>() {
                { "{{FPSCAP}}" , Settings.RenderFPS},
                { "{{RANDOMIZE}}" , Settings.SourceRandomization},
                { "{{RENDERENDPOINT}}" , $"http://{Settings.RenderEndpointUrl}/AssetCallback?assetId={assetId}&jobId={jobName}&imgsize=420x420"},
                { "{{aid}}" , assetId },
            };
            using (var soapClient = new RCCServiceSoapClient(RCCServiceSoapClient.EndpointConfiguration.RCCServiceSoap, new EndpointAddress($"http://{Settings.RCCRenderServiceAddress}")))
            {
                return (await soapClient.OpenJobAsync(jobName, JsonSerializer.Serialize(new
                {
                    expirationInSeconds = jobExpiration,
                    jobId = jobName,
                    category = (int)RCCJOBCategory.AVATAR,
                    cores = 4,
                    script = RenderScripts.GenerateThumbnailScript("Hats.lua",
                        keyValuePairs),
                }), RCCJOBCategory.AVATAR)).OpenJobResult;
            }

        }

        public static async Task<string> RequestImageRender(long assetId, int jobExpiration,
            string jobName, AssetType assetType)
        {
            // This switch expression has no fallback arm. Any AssetType other than Face, TeeShirt,
            // Shirt or Pants throws SwitchExpressionException before a job is opened. Face, for
            // example, selects Faces.lua.
            var renderType = assetType switch
            {
                AssetType.Face => "Faces",
                AssetType.TeeShirt => "TShirt",
                AssetType.Shirt => "Shirt",
                AssetType.Pants => "Pants",
            };

            using var soapClient = new RCCServiceSoapClient(RCCServiceSoapClient.EndpointConfiguration.RCCServiceSoap, new EndpointAddress($"http://{Settings.RCCRenderServiceAddress}"));
            return (await soapClient.OpenJobAsync(jobName, JsonSerializer.Serialize(new
            {
                expirationInSeconds = jobExpiration,
                jobId = jobName,
                category = (int)RCCJOBCategory.AVATAR,
                cores = 4,
                script = RenderScripts.GenerateThumbnailScript($"{renderType}.lua",
                new Dictionary<string, dynamic>() {
                    { "{{FPSCAP}}" , Settings.RenderFPS},
                    { "{{RANDOMIZE}}" , Settings.SourceRandomization},
                    { "{{RENDERENDPOINT}}" , $"http://{Settings.RenderEndpointUrl}/AssetCallback?assetId={assetId}&jobId={jobName}&imgsize=420x420"},
                    { "{{aid}}" , assetId },
                }),
            }), RCCJOBCategory.AVATAR)).OpenJobResult;
        }

        public static async Task<string> RequestMeshRender(long assetId, int jobExpiration,
            string jobName, AssetType assetType)
        {
            // Only Hat gets Hats.lua. Every other type, including non-gear types, falls through to
            // Gear.lua.
            var renderType = assetType switch
            {
                AssetType.Hat => "Hats",
                _ => "Gear"
            };

            using var soapClient = new RCCServiceSoapClient(RCCServiceSoapClient.EndpointConfiguration.RCCServiceSoap, new EndpointAddress($"http://{Settings.RCCRenderServiceAddress}"));
            return (await soapClient.OpenJobAsync(jobName, JsonSerializer.Serialize(new
            {
                expirationInSeconds = jobExpiration,
                jobId = jobName,
                category = (int)RCCJOBCategory.AVATAR,
                cores = 4,
                script = RenderScripts.GenerateThumbnailScript($"{renderType}.lua",
                new Dictionary<string, dynamic>() {
                    { "{{FPSCAP}}" , Settings.RenderFPS},
                    { "{{RANDOMIZE}}" , Settings.SourceRandomization},
                    { "{{RENDERENDPOINT}}" , $"http://{Settings.RenderEndpointUrl}/AssetCallback?assetId={assetId}&jobId={jobName}&imgsize=420x420"},
                    { "{{aid}}" , assetId },
                }),
            }), RCCJOBCategory.AVATAR)).OpenJobResult;
        }

        public static async Task<string> RequestBodyPartRender(long assetId, int jobExpiration,
            string jobName, AssetType BodyPartType)
        {
            // Left and right limbs share a template, so both RightArm and LeftArm load
            // AvatarArm.lua. Any other type throws before the SOAP client is created.
            var renderType = BodyPartType switch
            {
                AssetType.Torso => "Torso",
                AssetType.LeftArm => "Arm",
                AssetType.LeftLeg => "Leg",
                AssetType.RightArm => "Arm",
                AssetType.RightLeg => "Leg",
                _ => throw new Exception("wtf")
            };

            using var soapClient = new RCCServiceSoapClient(RCCServiceSoapClient.EndpointConfiguration.RCCServiceSoap, new EndpointAddress($"http://{Settings.RCCRenderServiceAddress}"));
            return (await soapClient.OpenJobAsync(jobName, JsonSerializer.Serialize(new
            {
                expirationInSeconds = jobExpiration,
                jobId = jobName,
                category = (int)RCCJOBCategory.AVATAR,
                cores = 4,
                script = RenderScripts.GenerateThumbnailScript($"Avatar{renderType}.lua",
                new Dictionary<string, dynamic>() {
                    { "{{FPSCAP}}" , Settings.RenderFPS},
                    { "{{RANDOMIZE}}" , Settings.SourceRandomization},
                    { "{{RENDERENDPOINT}}" , $"http://{Settings.RenderEndpointUrl}/AssetCallback?assetId={assetId}&jobId={jobName}&imgsize=420x420"},
                    { "{{aid}}" , assetId },
                }),
            }), RCCJOBCategory.AVATAR)).OpenJobResult;
        }

        /// <summary>
        /// Always renders through Gear.lua with the standard asset callback.
        /// </summary>
        public static async Task<string> RequestGearRender(long assetId, int jobExpiration,
            string jobName)
        {
            using var soapClient = new RCCServiceSoapClient(RCCServiceSoapClient.EndpointConfiguration.RCCServiceSoap, new EndpointAddress($"http://{Settings.RCCRenderServiceAddress}"));
            return (await soapClient.OpenJobAsync(jobName, JsonSerializer.Serialize(new
            {
                expirationInSeconds = jobExpiration,
                jobId = jobName,
                category = (int)RCCJOBCategory.AVATAR,
                cores = 4,
                script = RenderScripts.GenerateThumbnailScript($"Gear.lua",
                new Dictionary<string, dynamic>() {
                    { "{{FPSCAP}}" , Settings.RenderFPS},
                    { "{{RANDOMIZE}}" , Settings.SourceRandomization},
                    { "{{RENDERENDPOINT}}" , $"http://{Settings.RenderEndpointUrl}/AssetCallback?assetId={assetId}&jobId={jobName}&imgsize=420x420"},
                    { "{{aid}}" , assetId },
                }),
            }), RCCJOBCategory.AVATAR)).OpenJobResult;
        }

        /// <summary>
        /// Uses Head.lua. When called from RequestPlayerRender, assetId holds a user id.
        /// </summary>
        public static async Task<string> RequestHeadRender(long assetId, int jobExpiration,
            string jobName)
        {
            using var soapClient = new RCCServiceSoapClient(RCCServiceSoapClient.EndpointConfiguration.RCCServiceSoap, new EndpointAddress($"http://{Settings.RCCRenderServiceAddress}"));
            return (await soapClient.OpenJobAsync(jobName, JsonSerializer.Serialize(new
            {
                expirationInSeconds = jobExpiration,
                jobId = jobName,
                category = (int)RCCJOBCategory.AVATAR,
                cores = 4,
                script = RenderScripts.GenerateThumbnailScript("Head.lua",
                new Dictionary<string, dynamic>() {
                    { "{{FPSCAP}}" , Settings.RenderFPS},
                    { "{{RANDOMIZE}}" , Settings.SourceRandomization},
                    { "{{RENDERENDPOINT}}" , $"http://{Settings.RenderEndpointUrl}/AssetCallback?assetId={assetId}&jobId={jobName}&imgsize=420x420"},
                    { "{{aid}}" , assetId },
                }),
            }), RCCJOBCategory.AVATAR)).OpenJobResult;

        }

        /// <summary>
        /// renderType is used as the template file name as given. For example, "Pants" loads
        /// Pants.lua.
        /// </summary>
        public static async Task<string> RequestClothingRender(long assetId, int jobExpiration,
            string jobName, string renderType)
        {
            using var soapClient = new RCCServiceSoapClient(RCCServiceSoapClient.EndpointConfiguration.RCCServiceSoap, new EndpointAddress($"http://{Settings.RCCRenderServiceAddress}"));
            return (await soapClient.OpenJobAsync(jobName, JsonSerializer.Serialize(new
            {
                expirationInSeconds = jobExpiration,
                jobId = jobName,
                category = (int)RCCJOBCategory.AVATAR,
                cores = 4,
                script = RenderScripts.GenerateThumbnailScript($"{renderType}.lua",
                new Dictionary<string, dynamic>() {
                    { "{{FPSCAP}}" , Settings.RenderFPS},
                    { "{{RANDOMIZE}}" , Settings.SourceRandomization},
                    { "{{RENDERENDPOINT}}" , $"http://{Settings.RenderEndpointUrl}/AssetCallback?assetId={assetId}&jobId={jobName}&imgsize=420x420"},
                    { "{{aid}}" , assetId },
                }),
            }), RCCJOBCategory.AVATAR)).OpenJobResult;

        }

        /// <summary>
        /// Place renders use the RENDER_PLACE category, send no cores value and fill only the
        /// callback and {{anid}} placeholders.
        /// </summary>
        public static async Task<string> RequestPlaceRender(long assetId, int jobExpiration,
            string jobName)
        {
            using var soapClient = new RCCServiceSoapClient(RCCServiceSoapClient.EndpointConfiguration.RCCServiceSoap, new EndpointAddress($"http://{Settings.RCCRenderServiceAddress}"));
            return (await soapClient.OpenJobAsync(jobName, JsonSerializer.Serialize(new
            {
                expirationInSeconds = jobExpiration,
                jobId = jobName,
                category = (int)RCCJOBCategory.RENDER_PLACE,
                script = RenderScripts.GenerateThumbnailScript("PlaceRender.lua",
                new Dictionary<string, dynamic>() {
                    { "{{RENDERENDPOINT}}" , $"http://{Settings.RenderEndpointUrl}/AssetCallback?assetId={assetId}&jobId={jobName}&imgsize=420x420"},
                    { "{{anid}}" , assetId },
                })
            }), RCCJOBCategory.RENDER_PLACE)).OpenJobResult;
        }

        /// <summary>
        /// Builds a game server script and opens it as a GAMESERVER job on the same RCC address the
        /// render methods use. The interpolated string doubles its braces, so {{ ... }} in the text
        /// produces a Lua table literal.
        /// </summary>
        private static async Task<string> StartGameServer004(int mainRCCPort, int networkServerPort, long placeId, int jobExpiration, string jobId, int MaxPlayers = 30)
        {
            // The stored script for this place and network port is fetched only on the alternative
            // branch, where its text is appended after the generated script. A missing row appends
            // nothing.
            using var scriptCall = new NpgsqlCommand("SELECT script FROM gameservers WHERE placeid = @placeid AND port = @port LIMIT 1", DatabaseFramework.connection);
            scriptCall.AddParameter("port", networkServerPort);
            scriptCall.AddParameter("placeid", placeId);
            string Script;
            // bool.Parse accepts only "True" or "False", in any letter case. Any other setting
            // value throws FormatException before a job is opened.
            if (bool.Parse(Settings.UseAlternativeServerPicker))
                Script = $"\r\nsettings:GetService(\"NetworkServer\"):SetIsPlayerAuthenticationRequired(true)\r\nsettings.Diagnostics.LuaRamLimit = 0\r\nsettings().Network.PhysicsSend = 1 -- 1==RoundRobin\r\nsettings().Network.ExperimentalPhysicsEnabled = true\r\nsettings().Network.WaitingForCharacterLogRate = 100\r\nsettings().Diagnostics:SetFastLogEnabled(\"Network\", true)\r\npcall(function() game:GetService(\"NetworkServer\"):SetIsPlayerAuthenticationRequired(true) end)\r\npcall(function() settings().Physics.AllowSleep = true end)\r\npcall(function() game:SetPlaceID({placeId}, false) end)\r\n\r\nfunction waitForChild(parent, childName)\r\ndebugPrint(\"Waiting for child \" .. childName)\r\n\tif not parent:findFirstChild(childName) then\r\n\tdebug(\"Existing children under \" .. parent.Name .. \":\")\r\n\t\tlocal children = parent:GetChildren()\r\n\t\tfor i, v in pairs(children) do\r\n\t\tdebug(v.Name)\r\n\tend\r\n    local msg = \"Infinite yield possible while waiting for child named '\" .. childName .. \"' under '\" .. parent.Name .. \"'\"\r\n    warn(msg)\r\n\tend\r\n\tlocal res = parent:waitForChild(childName)\r\n\tif not res then error(\"Infinite yield failed\") end\t\r\n\tdebugPrint(\"Child \" .. childName .. \" found!\")\r\n\treturn res\r\nend\r\nfunction waitForProperty(instance, propertyName)\r\ndebugPrint(\"Waiting for property \" .. propertyName)\r\n\tif not instance[propertyName] then\r\n\t\tinstance.Changed:wait()\r\n\tend\r\nend\r\nnetwork = settings().Network\r\nlocal networkArgs = {{ \"udmux\", 53640, 0, {MaxPlayers}, 0, \"127.0.0.1\", 64989 }}\r\nlocal PlaceId = {placeId};\r\nlocal ClientPort = {mainRCCPort};\r\nlocal MachineAddress = \"{Settings.GameBaseUrl}\";\r\nlocal UserId = game.Players.LocalPlayer.userId;\r\nlocal SuperSafeChat = false;\r\nlocal UserName = game.Players.LocalPlayer.Name;\r\nlocal CharacterAppearance = \"\";\r\nlocal ClientTicket = \"{web_trunk.Web.Framework.Roblox.RobloxApiFramework.currentJoinTickets[""].Ticket}|0|{placeId}\";\r\nlocal MeasurementUrl = \"\";\r\nlocal DataCenterId = \"\";\r\nlocal UniverseId = \"\";\r\nlocal BrowserTrackerId = \"\";\r\nlocal UsePortraitMode = \"\";\r\nlocal FollowUserId = \"\";\r\nlocal characterAppearanceId = UserId;\r\nlocal guid = \"RCC_ACCESS_GUID_PLACEHOLDER\";\r\nlocal gameId = guid;\r\nlocal jobId = guid\r\nlocal baseUrl = \"{Settings.BaseUrl.Replace("http://", "")}\";\r\nlocal ServerPort = {networkServerPort}\r\nlocal VisitorId = {web_trunk.Web.Framework.Roblox.RobloxApiFramework.currentJoinTickets[""].Visitor};-- Missing: GetVisitorId\r\n\r\nGameAnalytics = false;\r\nFlagEditor = false;\r\nFastLogsEnabled = false;\r\nGameChat = false;\r\nreturn {placeId}, \"game\", 53640, 10, 60\r\n" + (await scriptCall.ExecuteScalarAsync());
            else
                Script = $"settings:GetService(\"NetworkServer\"):SetIsPlayerAuthenticationRequired(true)\r\nsettings.Diagnostics.LuaRamLimit = 0\r\nsettings().Network.PhysicsSend = 1 -- 1==RoundRobin\r\nsettings().Network.ExperimentalPhysicsEnabled = true\r\nsettings().Network.WaitingForCharacterLogRate = 100\r\nsettings().Diagnostics:SetFastLogEnabled(\"Network\", true)\r\npcall(function() game:GetService(\"NetworkServer\"):SetIsPlayerAuthenticationRequired(true) end)\r\npcall(function() settings().Physics.AllowSleep = true end)\r\npcall(function() game:SetPlaceID({placeId}, false) end)\r\n\r\nfunction waitForChild(parent, childName)\r\ndebugPrint(\"Waiting for child \" .. childName)\r\n\tif not parent:findFirstChild(childName) then\r\n\tdebug(\"Existing children under \" .. parent.Name .. \":\")\r\n\t\tlocal children = parent:GetChildren()\r\n\t\tfor i, v in pairs(children) do\r\n\t\tdebug(v.Name)\r\n\tend\r\n    local msg = \"Infinite yield possible while waiting for child named '\" .. childName .. \"' under '\" .. parent.Name .. \"'\"\r\n    warn(msg)\r\n\tend\r\n\tlocal res = parent:waitForChild(childName)\r\n\tif not res then error(\"Infinite yield failed\") end\t\r\n\tdebugPrint(\"Child \" .. childName .. \" found!\")\r\n\treturn res\r\nend\r\nfunction waitForProperty(instance, propertyName)\r\ndebugPrint(\"Waiting for property \" .. propertyName)\r\n\tif not instance[propertyName] then\r\n\t\tinstance.Changed:wait()\r\n\tend\r\nend\r\nnetwork = settings().Network\r\nlocal networkArgs = {{ \"udmux\", 53640, 0, \"{MaxPlayers}\", 0, \"127.0.0.1\", 64989 }}\r\nlocal PlaceId = {placeId};\r\nlocal ClientPort = {mainRCCPort};\r\nlocal MachineAddress = \"{Settings.GameBaseUrl}\";\r\nlocal UserId = game.Players.LocalPlayer.userId;\r\nlocal SuperSafeChat = false;\r\nlocal UserName = game.Players.LocalPlayer.Name;\r\nlocal CharacterAppearance = \"\";\r\nlocal ClientTicket = \"{web_trunk.Web.Framework.Roblox.RobloxApiFramework.currentJoinTickets[""].Ticket}|0|{placeId}\";\r\nlocal MeasurementUrl = \"\";\r\nlocal DataCenterId = \"\";\r\nlocal UniverseId = \"\";\r\nlocal BrowserTrackerId = \"\";\r\nlocal UsePortraitMode = \"\";\r\nlocal FollowUserId = \"\";\r\nlocal characterAppearanceId = UserId;\r\nlocal guid = \"RCC_ACCESS_GUID_PLACEHOLDER\";\r\nlocal gameId = guid;\r\nlocal jobId = guid\r\nlocal baseUrl = \"{Settings.BaseUrl.Replace("http://", "")}\";\r\nlocal ServerPort = {networkServerPort}\r\nlocal VisitorId = {web_trunk.Web.Framework.Roblox.RobloxApiFramework.currentJoinTickets[""].Visitor}; -- Missing: GetVisitorId\r\n\r\nGameAnalytics = false;\r\nFlagEditor = false;\r\nFastLogsEnabled = false;\r\nGameChat = false;\r\nreturn {placeId}, \"game\", 53640, 10, 60\r\n";
            using var soapClient = new RCCServiceSoapClient(RCCServiceSoapClient.EndpointConfiguration.RCCServiceSoap, new EndpointAddress($"http://{Settings.RCCRenderServiceAddress}"));
            // The job uses the GAMESERVER category and sends no cores value. The service's
            // OpenJobResult string is returned unchanged.
            return (await soapClient.OpenJobAsync(jobId, JsonSerializer.Serialize(new

            {
                expirationInSeconds = jobExpiration,
                jobId = jobId,
                category = (int)RCCJOBCategory.GAMESERVER,
                script = Script
            }), RCCJOBCategory.GAMESERVER)).OpenJobResult;
        }
    }
}
