/*
 * Drives an external server process, the executable at Settings.RccPath, over SOAP to produce
 * avatar, asset, image, mesh, body part, gear, head, clothing and place renders, and to start game
 * servers. Each render method launches its own process on a random local port and waits for two
 * lines of its standard output. It then posts one or two OpenJob envelopes carrying a generated
 * Lua script and kills the process once the reply returns. It finally returns an expected file
 * path, the asset id as text, or a set of paths. The posting helpers build a new HttpClient per
 * call. StartGameServer is the only public entry and leaves its process running.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using System.Text;
using System.Diagnostics;
using Npgsql;
using System.IO.Compression;
using System.IO;
using web_trunk.Web.Framework.Models;
using Newtonsoft.Json;
using System;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.IdentityModel.Tokens;
using Dapper;
using web_trunk.Web.Framework;

namespace web_trunk.Web.Framework.Roblox
{
    public partial class SoapFramework
    {
        /// <summary>
        /// Posts the XML as UTF-8 text/xml with the SoapAction header added without header
        /// validation. It returns the response body as text whatever the status code, since
        /// SendAsync does not throw on error statuses. An HttpClient is created and disposed for
        /// every call.
        /// </summary>
        private static async Task<string> PostToRcc003(string URL, string XML, string SOAPAction)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("POST"), URL))
                {
                    request.Headers.TryAddWithoutValidation("SoapAction", SOAPAction);
                    request.Content = new StringContent(XML, Encoding.UTF8, "text/xml");

                    using (HttpResponseMessage response = await httpClient.SendAsync(request))
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                }
            }
        }


        /// <summary>
        /// Sends the same request as PostToRcc003, but reads and discards the body, so the caller
        /// only waits until the whole response has arrived.
        /// </summary>
        private static async Task PostToRccGS003(string URL, string XML, string SOAPAction)
        {
            using (HttpClient httpClient = new HttpClient())
            {
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod("POST"), URL))
                {
                    request.Headers.TryAddWithoutValidation("SoapAction", SOAPAction);
                    request.Content = new StringContent(XML, Encoding.UTF8, "text/xml" );

                    using (HttpResponseMessage response = await httpClient.SendAsync(request))
                    {
                        await response.Content.ReadAsStringAsync();
                    }
                }
            }

        }
        /// <summary>
        /// Renders a player thumbnail. AvatarType "Full" gives renderType 0 and the
        /// avatar-thumbnails folder; any other value gives renderType 1 and avatar-headshots.
        /// Inside the script, BootRender also turns on AllowInsertFreeModels, and sets
        /// InsertService.OnRequestServerScript to a loader before clearing it to nil at its end.
        /// </summary>
        private static async Task<string> RequestPlayerRender003(string AvatarType, long userId, string BaseUrl, long JobExpiration, string JobName)
        {
            // The executable path is resolved against the current working directory, so the host
            // has to run from the directory that holds the server files.
            string path = Path.Combine(Directory.GetCurrentDirectory(), Settings.RccPath);
            // Random.Next excludes its upper bound, so the port lies between 49800 and 59799
            // inclusive.
            int randomPort = new Random().Next(49800, 59800);

            using (Process p = new Process())
            {
                // DEVMODE goes ahead of the port as the first argument. Standard output is
                // redirected so that the ReadLine calls below can wait on it.
                p.StartInfo = new ProcessStartInfo(path)
                {
                    Arguments = $"DEVMODE -Port {randomPort}",
                    RedirectStandardOutput = true
                };
                p.Start();

                // These blocking reads act as a start-up wait: the post goes out only after the
                // process has printed two lines. If the process exits first, ReadLine returns null
                // and execution carries on to the post.
                p.StandardOutput.ReadLine();
                p.StandardOutput.ReadLine();

                // The job id is "RenderThumb-" plus type and user, e.g. "RenderThumb-Full-42". The
                // script sets a scriptable camera, then BootRender sends script errors to warn and
                // sets respawn time to 0. On PlayerAdded it loads the character from
                // BodyColors.ashx under BaseUrl, adding "&avataronly=1" for renderType 1 or
                // "&players_stand=true" for 0. If a Torso, UpperTorso or LowerTorso exists, the
                // camera moves 3.5 studs along the head's look vector. AvatarType, BaseUrl and
                // JobName are pasted in unescaped, so they must not hold quotes or markup.
                await PostToRcc($"http://localhost:{randomPort}/", @"
        <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
            <soap:Body>
                <OpenJob xmlns=""http://roblox.com"">
                    <job>
                        <id>RenderThumb-" + AvatarType + "-" + userId + @"</id>
                        <expirationInSeconds>" + JobExpiration + @"</expirationInSeconds>
                        <category>0</category>
                        <cores>1</cores>
                    </job>
                    <script>
                        <name>" + JobName + @"</name>
                        <script>
                            local assetId = game:GetService(""HttpService""):GenerateGUID(false)
                            local AvatarType = """ + AvatarType + @"""
                            local renderType = " + (AvatarType == "Full" ? "0" : "1") + @"
                            local baseUrl = """ + BaseUrl + @"""
                            local AvatarUrl = baseUrl..""/Asset/BodyColors.ashx?userId=" + userId + @"""
                            local Camera = Instance.new(""Camera"",game.Workspace)
	                        Camera.CameraType = Enum.CameraType.Scriptable
	                        Camera.CFrame = CFrame.new(Vector3.new(0,0,-3), CFrame.Angles(math.rad(-0.0),math.rad(180),math.rad(0.0)))
                            game.Workspace.CurrentCamera = Camera
                            
                            Camera.Parent = game.Workspace

                            local function downloadAsset(asset)
	                            if game.ServerStorage:FindFirstChild(tostring(asset)) ~= nil then
		                            return true
	                            end
	                            request = game:GetService(""HttpService""):GetAsync(""https://api.site.example/Asset?id=""..tostring(asset), false)
	                            if request then
	
	                                successful, errcode = pcall(game.GetObjects, game, ""https://api.site.example/asset?id=""..tostring(asset))
	                                if successful then 
		                                model = errcode[1]
		                                model.Parent = game.ServerStorage
		                                model.Name = tostring(asset)
		                                return true
	                                end

	                                local uri = ""https://api.site.example/assetdelivery/v1?assetId="" .. tostring(asset)

	                                local assetDeliveryResponse = game:GetService(""HttpService""):GetAsync(uri, false)

	                                local assetResponse = game:GetService(""HttpService""):JSONDecode(assetDeliveryResponse)
                                    local request = assetResponse.locations[1].location
    
                                    local new_model = game:GetObjects(request)[1]
                                    new_model.Parent = game.ServerStorage
                                    new_model.Name = tostring(asset)
                                    return true
                                end
                            
                                return false
                            end

                            local function AddAccessory(inst)
                                if inst:IsA(""Accoutrement"") then
                                    inst.Parent = game.Players:GetChildren()[1].Character
                                end
                            end

                            
                            local function BootRender(renderType)
	                            game:GetService(""ScriptContext"").Error:connect(function(Message, stackTrace, script) warn(tostring(Message)) end)
	                            game.Players.RespawnTime = 0
                                game.Players.PlayerAdded:connect(function (player)
		                            local UserAvatarUrl = AvatarUrl

		                            if renderType == 1 then
			                            UserAvatarUrl = AvatarUrl..""&avataronly=1""
		                            else
			                            UserAvatarUrl = AvatarUrl..""&players_stand=true""
		                            end

		                            player.CharacterAppearance = UserAvatarUrl

		                            player.Chatted:connect(function (Message, Charheadpart)
			                            -- used to inject scripts in another video.
		                            end)

		                            player:LoadCharacter()

		                            if player.Character:FindFirstChild(""Torso"") ~= nil or player.Character:FindFirstChild(""UpperTorso"") ~= nil or player.Character:FindFirstChild(""LowerTorso"") ~= nil then
			                            game.Workspace.CurrentCamera.CFrame = game.Players:GetChildren()[1].Character.Head.CFrame + (game.Players:GetChildren()[1].Character.Head.CFrame.lookVector  * 3.5)

                                        local CameraCFrame = game.Players:GetChildren()[1].Character.Head.CFrame

                                        game.Workspace.CurrentCamera.CoordinateFrame = CFrame.new(CameraCFrame.Position, CameraCFrame.Position + Vector3.new(0, 0, -1)) + Vector3.new(0, 0.15, 0.2)
                                    end
	                            end)

	                            game:GetService(""InsertService"").OnRequestServerScript = function(assetId, assetType) 
		                            return game:GetService(""InsertService""):LoadAsset(assetId):GetChildren()[1].Source
	                            end

	                            game.InsertService.AllowInsertFreeModels = true
	                            game.InsertService.OnRequestServerScript = nil;
                            end
                            
                            BootRender(renderType)
                        </script>
                    </script>
                </OpenJob>
            </soap:Body>
        </soap:Envelope>" , @"http://roblox.com/OpenJob");

                // The process is killed as soon as the SOAP reply arrives. The path is built
                // afterwards, and nothing checks that the PNG exists.
                p.Kill();

                FileInfo ExpectedPNG;

                // Full renders map to avatar-thumbnails/<userId>.png and every other type to
                // avatar-headshots/<userId>.png, e.g. 42.png for user 42.
                if (AvatarType == "Full")
                {
                    ExpectedPNG = new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), "Game", "RCCService", "content", "avatar-thumbnails", $"{userId}.png"));
                }
                else
                {
                    ExpectedPNG = new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), "Game", "RCCService", "content", "avatar-headshots", $"{userId}.png"));
                }


                // FileInfo.ToString returns the path it was built from, here an absolute path
                // under the working directory.
                return ExpectedPNG.ToString();
            }
        }

        /// <summary>
        /// Exports a user's avatar as 3D files and returns where they are expected to be written.
        /// </summary>
        private static async Task<object> RequestPlayer3DRender003(long userId, int jobExpiration, string jobName)
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), Settings.RccPath);
            int randomPort = new Random().Next(49800, 59800);

            using (Process p = new Process())
            {
                // Unlike the image renders, this one starts the process with "1337" as the first
                // argument instead of DEVMODE.
                p.StartInfo = new ProcessStartInfo(path)
                {
                    Arguments = $"1337 -Port {randomPort}",
                    RedirectStandardOutput = true
                };
                p.Start();

                // Start-up wait as in the player render: two lines of output must appear before
                // the job is posted.
                p.StandardOutput.ReadLine();
                p.StandardOutput.ReadLine();

                // The job id " Avatar3DExporter" is the same for every user. The script points
                // ContentProvider.BaseUrl at a fixed host, fetches the user's avatar from it into
                // an IntValue in ServerStorage, and passes that value to SkylanderLibrary's
                // EncryptData and then SkylanderMe. In the URL, gsub percent-encodes ;, &, = and
                // ?. The % in each pattern escapes the character, and %% in the replacement writes
                // a literal %, so "?userId=" becomes "%3FuserId%3D". The <!-- --> line is an XML
                // comment, so it never reaches the Lua code.
                await PostToRcc($"http://localhost:{randomPort}/", @"
        <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
            <soap:Body>
                <OpenJob xmlns=""http://roblox.com"">
                    <job>
                        <id> Avatar3DExporter</id>
                        <expirationInSeconds>" + jobExpiration + @"</expirationInSeconds>
                        <category>0</category>
                        <cores>1</cores>
                    </job>
                    <script>
                        <name>" + jobName + @"</name>
                        <script>
                            local userId = """ + userId + @"""
                            
                            -- If you're doing these exports yourselves you'll have to change this :skull:
                            local baseUrl = ""http://game.example:42072"";

                            local chardownloadurl = baseUrl .. ""/fullDeauthUrlDl/avatar?userId="" .. userId;
                            local ig = Instance.new(""IntValue"", game.ServerStorage);
                            ig.Name = ""godhelpme""

                            chardownloadurl = chardownloadurl:gsub(""%;"", ""%%3B"")
                            chardownloadurl = chardownloadurl:gsub(""%&"", ""%%26"")
                            chardownloadurl = chardownloadurl:gsub(""%="", ""%%3D"")
                            chardownloadurl = chardownloadurl:gsub(""%?"", ""%%3F"")

                            game:GetService(""ContentProvider"").BaseUrl = baseUrl
                            ig.Value = game:HttpGetAsync(chardownloadurl)

                            <!-- STUPID SECURITY, IF YOU SKID THIS PLEASE CHANGE THIS FOR GOD'S SAKE OR YOURE A SORRY FUCKING PIECE OF SHIT -->
                            game:GetService(""SkylanderLibrary""):EncryptData(ig)

                            local r6blocked = true

                            -- To use this, make a script where you have an IntValue, or a number for it, ex. game.ServerStorage[""1""].Value, or ""game.ServerStorage[\""1\""].Value"" equal to 1 or 0.
                            -- On which 1 = R6
                            --        if 1337 = Loopfighter
                            --        if 0 = R15
                            game:GetService(""SkylanderLibrary""):SkylanderMe(game.ServerStorage[""1""].Value)
                        </script>
                    </script>
                </OpenJob>
            </soap:Body>
        </soap:Envelope>", "http://roblox.com/OpenJob");

                // The process is killed once the reply returns, before the three expected
                // locations are built.
                p.Kill();

                // All three files sit under Game/Temporary/export/<userId>/. For user 42 they are
                // 42/42.obj, 42/materials.mtl and 42/textures.png.
                FileInfo MeshExpected = new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), "Game", "Temporary", "export", $"{userId}", $"{userId}.obj"));
                FileInfo mtlFile = new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), "Game", "Temporary", "export", $"{userId}", "materials.mtl"));
                FileInfo textureFile = new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), "Game", "Temporary", "export", $"{userId}", "textures.png"));

                // ObjPath and TextureContents hold path strings, while OBJString and MtlString
                // hold the FileInfo objects themselves. No file content is read here.
                return new
                {
                    ObjPath = MeshExpected.FullName,
                    OBJString = MeshExpected,
                    MtlString = mtlFile,
                    TextureContents = textureFile.FullName
                };
            }
        }

        /// <summary>
        /// Renders a single catalog asset and returns the path where its PNG is expected.
        /// </summary>
        private static async Task<string> RequestAssetRender003(long assetId, int jobExpiration, string jobName)
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), Settings.RccPath);
            // The port is drawn from the same 49800 to 59799 range as the other renders,
            // independently on each call.
            int randomPort = new Random().Next(49800, 59800);

            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo(path)
                {
                    Arguments = $"DEVMODE -Port {randomPort}",
                    RedirectStandardOutput = true
                };
                p.Start();

                // Two lines of output are awaited before the job is posted, as in the other
                // renders.
                p.StandardOutput.ReadLine();
                p.StandardOutput.ReadLine();

                // The job id is "RenderThumb-Asset-<id>". downloadAsset reuses a ServerStorage
                // child already named after the asset. Otherwise, if an HTTP GET succeeds, it
                // tries GetObjects under pcall; on failure it reads asset-delivery JSON and loads
                // locations[1].location, naming the model after the id either way. Children whose
                // ClassName becomes empty when "Script" is removed are then destroyed: "Script"
                // goes, while "LocalScript" leaves "Local" and stays. AddAccessory moves the model
                // onto the first player's character only when it is an Accoutrement.
                await PostToRcc($"http://localhost:{randomPort}/", @"
        <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
            <soap:Body>
                <OpenJob xmlns=""http://roblox.com"">
                    <job>
                        <id>RenderThumb-Asset-" + assetId + @"</id>
                        <expirationInSeconds>" + jobExpiration + @"</expirationInSeconds>
                        <category>0</category>
                        <cores>1</cores>
                    </job>
                    <script>
                        <name>" + jobName + @"</name>
                        <script>
                            local assetId = """ + assetId + @"""
                            local Camera = Instance.new(""Camera"",game.Workspace)
	                        Camera.CameraType = Enum.CameraType.Scriptable
	                        Camera.CFrame = CFrame.new(Vector3.new(0,0,-3), CFrame.Angles(math.rad(-0),math.rad(180),math.rad(0)))
                            game.Workspace.CurrentCamera = Camera
                            
                            Camera.Parent = game.Workspace

                            local function downloadAsset(asset)
	                            if game.ServerStorage:FindFirstChild(tostring(asset)) ~= nil then
		                            return true
	                            end
	                            request = game:GetService(""HttpService""):GetAsync(""https://api.site.example/Asset?id=""..tostring(asset), false)
	                            if request then
	
	                                successful, errcode = pcall(game.GetObjects, game, ""https://api.site.example/asset?id=""..tostring(asset))
	                                if successful then 
		                                model = errcode[1]
		                                model.Parent = game.ServerStorage
		                                model.Name = tostring(asset)
		                                return true
	                                end

	                                local uri = ""https://api.site.example/assetdelivery/v1?assetId="" .. tostring(asset)

	                                local assetDeliveryResponse = game:GetService(""HttpService""):GetAsync(uri, false)

	                                local assetResponse = game:GetService(""HttpService""):JSONDecode(assetDeliveryResponse)
                                    local request = assetResponse.locations[1].location
    
                                    local new_model = game:GetObjects(request)[1]
                                    new_model.Parent = game.ServerStorage
                                    new_model.Name = tostring(asset)
                                    return true
                                end
                            
                                return false
                            end

                            local function AddAccessory(inst)
                                if inst:IsA(""Accoutrement"") then
                                    inst.Parent = game.Players:GetChildren()[1].Character
                                end
                            end

                        downloadAsset(assetId)
                        local output = game.ServerStorage[tostring(assetId)]
                        for i,v in pairs(output:GetChildren())
                        do
                            if v.ClassName:gsub(""Script"","""") == """" then
                                v:Destroy()
                            end
                        end
                        AddAccessory(output)
                        </script>
                    </script>
                </OpenJob>
            </soap:Body>
        </soap:Envelope>", @"http://roblox.com/OpenJob");

                // The process is killed after the reply; output is expected at
                // avatar-thumbnails/<assetId>.png, and the path is returned without checking the
                // file.
                p.Kill();

                FileInfo fInfo = new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), "Game", "RCCService", "content", "avatar-thumbnails", $"{assetId}.png"));
                return fInfo.ToString();
            }
        }

        /// <summary>
        /// Renders an image-type asset using two jobs sent in turn to the same process, then
        /// returns a path chosen by assetType.
        /// </summary>
        private static async Task<string> RequestImageRender003(long assetId, int jobExpiration, string jobName, AssetType assetType)
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), Settings.RccPath);
            int randomPort = new Random().Next(49800, 59800);

            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo(path)
                {
                    Arguments = $"DEVMODE -Port {randomPort}",
                    RedirectStandardOutput = true
                };
                p.Start();

                // Both jobs below go to the single process started here, after the usual two-line
                // wait.
                p.StandardOutput.ReadLine();
                p.StandardOutput.ReadLine();

                // First job, id "RenderThumb-<id>". It fetches the asset, destroys the first
                // Script under ServerScriptService if there is one, and branches on the length of
                // the body. Over 100 characters, it saves a Document instance as "<id>-source.png"
                // and "<id>-alt.png" and repoints it between them. Otherwise it loads the asset
                // with GetObjects into ServerScriptService. render() then loads the source file
                // and the file named by the first child's Texture, merges them with MergeWith, and
                // saves the result under the source name plus "-alt.png".
                await PostToRcc($"http://localhost:{randomPort}/", @"
        <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
            <soap:Body>
                <OpenJob xmlns=""http://roblox.com"">
                    <job>
                        <id>RenderThumb-" + assetId + @"</id>
                        <expirationInSeconds>" + jobExpiration + @"</expirationInSeconds>
                        <category>0</category>
                        <cores>1</cores>
                    </job>
                    <script>
                        <name>" + jobName + @"</name>
                        <script>
                            local assetId = """ + assetId + @"""
                            local response = game:HttpGetAsync(""https://logo.site.example//asset?id=""..tostring(assetId))
                            local delete = game:GetService(""ServerScriptService""):FindFirstChildWhichIsA(""Script"")
	                        print(delete)
	                        if delete ~= nil then
		                        delete:Destroy()
	                        end
                            if string.len(response) > 100 then
                                local r = Instance.new(""Document"", game)
                                r:SetPath(""logo.png"")
                                r.Parent = game.ServerScriptService
                                local df = r:SaveAs(tostring(assetId)..""-source.png"")
                                local source = game.Lighting:FindFirstChildWhichIsA(""Sky"").SkyboxLf
                                local df = r:SaveAs(tostring(assetId)..""-alt.png"")
                                r:SetPath(tostring(assetId)..""-source.png"")
                                local sourcee = r.Path
                                r:SetPath(tostring(assetId)..""-alt.png"")
                                local alt = r.Path
                                local df = r:SaveAs(tostring(assetId)..""-source.png"")
                                local df = r:SaveAs(tostring(assetId)..""-alt.png"")
                                r:SetPath(tostring(assetId)..""-source.png"")
                                local sour = r.Path
                            else
                                r = Instance.new(""Document"", game)
                                r:SetPath(""logo.png"")
                                r.Parent = game.ServerScriptService
                                s = Instance.new(""Part"", game.Workspace)
                                insert = game:GetService(""InsertService"")
                                insert.Parent = game.ServerScriptService
                                g = game:GetObjects(""https://assetdelivery.host.example/v1/asset/?id=""..tostring(assetId))
                                g[1].Parent = game.ServerScriptService
                                asdf = Instance.new(""Texture"")
                                function render()
	                                local df = r:SaveAs(tostring(assetId)..""-source.png"")
	                                r:SetPath(tostring(assetId)..""-source.png"")
	                                local source = r.Path
	                                r:SetPath(tostring(g[1]:GetChildren()[1].Texture.Name))
	                                local alt = r.Path
	                                r:SetPath(source)
	                                local f = r:LoadFrom(r.Path)
	                                r:SetPath(alt)
	                                local myblock = r:LoadFrom(r.Path)
	                                f:MergeWith(myblock)
	                                local df = f:SaveAs(tostring(source)..""-alt.png"")
	                                r:SetPath(tostring(source)..""-source.png"")
	                                local dfw = r:SaveAs(tostring(source)..""-alt.png"")
	                                local sour = r.Path
                                end

                                h = render()
                            end
                        </script>
                    </script>
                </OpenJob>
            </soap:Body>
        </soap:Envelope>", @"http://roblox.com/OpenJob");
                // Second job, sent only after the first reply and reusing the same job id. It
                // builds a transparent, anchored 1000-stud cube whose centre sits at y = -500,
                // half its height below the origin. It puts a Texture on the front face pointing
                // at "<id>-source.png", which both branches of the length test pick. It then sets
                // up the same fixed scriptable camera as the other renders.
                await PostToRcc($"http://localhost:{randomPort}/", @"
        <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
            <soap:Body>
                <OpenJob xmlns=""http://roblox.com"">
                    <job>
                        <id>RenderThumb-" + assetId + @"</id>
                        <expirationInSeconds>" + jobExpiration + @"</expirationInSeconds>
                        <category>0</category>
                        <cores>1</cores>
                    </job>
                    <script>
                        <name>" + jobName + @"</name>
                        <script>
                            local assetId = """ + assetId + @"""
                            local response = game:HttpGetAsync(""https://logo.site.example//asset?id=""..tostring(assetId))
                            local sour = tostring(assetId)..""-source.png""
                            local s = Instance.new(""Part"", game.Workspace)
                            local asdf = Instance.new(""Texture"")
                            local h;
                            if string.len(response) > 100 then
                                h = sour
                            else
                                h = sour
                            end
                            s.Name = ""logo""
                                s.FormFactor = Enum.FormFactor.Custom
                                s.TopSurface = Enum.SurfaceType.Smooth
                                s.BottomSurface = Enum.SurfaceType.Smooth
                                s.Anchored = true
                                s.Locked = true
                                a = 1000
                                s.Size =Vector3.new(a, a, a)
                                s.Transparency = 1
                                s.CFrame = CFrame.new(0, -s.Size.y/2, 0)
                                asdf.Parent = s
                                asdf.Face = Enum.NormalId.Front
                                asdf.Texture = ""logo.png""
                                asdf.Texture = h
                                asdf.Color3 = Color3.new(1, 1, 1)
                                local decal = asdf:Clone()
                                decal.Face = ""Bottom""
                            local Camera = Instance.new(""Camera"",game.Workspace)
	                        Camera.CameraType = Enum.CameraType.Scriptable
	                        Camera.CFrame = CFrame.new(Vector3.new(0,0,-3), CFrame.Angles(math.rad(-0),math.rad(180),math.rad(0)))
                            game.Workspace.CurrentCamera = Camera
                            
                            Camera.Parent = game.Workspace

                        </script>
                    </script>
                </OpenJob>
            </soap:Body>
        </soap:Envelope>" , @"http://roblox.com/OpenJob");

                // The process is killed only after the second reply has arrived.
                p.Kill();

                string fileLocation = "";

                // Image maps to avatar-thumbnails/<id>.png and T_Shirt to
                // avatar-thumbnails/<id>_TShirt.png. Any other assetType returns the empty string
                // set above.
                if (assetType == AssetType.Image)
                {
                    FileInfo ImageTexture = new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), "Game", "RCCService", "content", "avatar-thumbnails", $"{assetId}.png"));
                    fileLocation = ImageTexture.ToString();
                }
                else if (assetType == AssetType.T_Shirt)
                {
                    FileInfo TShirt = new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), "Game", "RCCService", "content", "avatar-thumbnails", $"{assetId}_TShirt.png"));
                    fileLocation = TShirt.ToString();
                }
                return fileLocation;
            }
        }

        /// <summary>
        /// Fetches a mesh asset through the server process and returns the asset id as text, not a
        /// file path.
        /// </summary>
        private static async Task<string> RequestMeshRender003(long assetId, int jobExpiration, string jobName, AssetType assetType)
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), Settings.RccPath);
            int randomPort = new Random().Next(49800, 59800);

            using (Process p = new Process())
            {
                // The enum name becomes the first argument, so AssetType.T_Shirt with port 51234
                // gives "T_Shirt -Port 51234".
                p.StartInfo = new ProcessStartInfo(path)
                {
                    Arguments = $"{assetType} -Port {randomPort}",
                    RedirectStandardOutput = true
                };
                p.Start();
                // Same two-line start-up wait before the job is posted.
                p.StandardOutput.ReadLine();
                p.StandardOutput.ReadLine();
                // The job id " Exporter" is fixed for all assets. The script creates an IntValue
                // in ServerStorage named after the asset id. It stores in it the HttpGetAsync
                // result of a mirror download URL, with ;, &, = and ? percent-encoded as in the 3D
                // export.
                await PostToRcc($"http://localhost:{randomPort}/", @"
        <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
            <soap:Body>
                <OpenJob xmlns=""http://roblox.com"">
                    <job>
                        <id> Exporter</id>
                        <expirationInSeconds>" + jobExpiration + @"</expirationInSeconds>
                        <category>0</category>
                        <cores>1</cores>
                    </job>
                    <script>
                        <name>" + jobName + @"</name>
                        <script>
                            local assetId = """ + assetId + @"""
                            local ig = Instance.new(""IntValue"", game.ServerStorage);
                            ig.Name = tostring(assetId)

                            local chardownloadurl = ""https://assetdelivery.mirror.example/v2/asset/?id="" .. assetId;

                            chardownloadurl = chardownloadurl:gsub(""%;"", ""%%3B"")
	                        chardownloadurl = chardownloadurl:gsub(""%&"", ""%%26"")
	                        chardownloadurl = chardownloadurl:gsub(""%="", ""%%3D"")
	                        chardownloadurl = chardownloadurl:gsub(""%?"", ""%%3F"")

                            ig.Value = game:HttpGetAsync(chardownloadurl)
	                        

                        </script>
                    </script>
                </OpenJob>
            </soap:Body>
        </soap:Envelope>" , @"http://roblox.com/OpenJob");

                // Only the id is returned, e.g. 123 gives "123"; no output location is derived
                // here.
                p.Kill();

                return assetId.ToString();
            }
        }

        /// <summary>
        /// Fetches a body part asset and, for heads, builds a test character around it; returns the
        /// id as text. After loading the mesh through InsertService, the head branch parents the
        /// mesh to Head and scales it by OriginalSize times 1.25, so 2 gives 2.5 on each axis. It
        /// waits half a second, destroys the torso's named joints, and moves shoulder, hip and neck
        /// welds from the limbs. Finally it breaks joints on parts and accessories and reads the
        /// body colors and face decal.
        /// </summary>
        private static async Task<string> RequestBodyPartRender003(long assetId, int jobExpiration, string jobName, AssetType BodyPartType)
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), Settings.RccPath);
            int randomPort = new Random().Next(49800, 59800);

            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo(path)
                {
                    Arguments = $"DEVMODE -Port {randomPort}",
                    RedirectStandardOutput = true
                };
                p.Start();
                p.StandardOutput.ReadLine();
                p.StandardOutput.ReadLine();
                // The job id is "RenderThumb-BodyPart-<id>". The script downloads the asset text
                // through a percent-encoded URL and sets path to BodyPartType's name in lower
                // case, so a member named Head gives "head". For a head it creates a local
                // player's character with body colors, a CharacterMesh, and an object from
                // GetObjects whose OriginalSize is kept and whose face is removed. test(stuff)
                // returns, for the first line matching stuff, the text inside "#...##" with every
                // # stripped: "pants_tex=#12##" gives "12". The results go into _G.h and _G.g.
                await PostToRcc($"http://localhost:{randomPort}/", @"
        <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
            <soap:Body>
                <OpenJob xmlns=""http://roblox.com"">
                    <job>
                        <id>RenderThumb-BodyPart-" + assetId + @"</id>
                        <expirationInSeconds>" + jobExpiration + @"</expirationInSeconds>
                        <category>0</category>
                        <cores>1</cores>
                    </job>
                    <script>
                        <name>" + jobName + @"</name>
                        <script>
                           local assetId = """ + assetId + @"""
                           local chardownloadurl = ""https://assetdelivery.mirror.example/v2/asset/?id="" .. assetId;

                           chardownloadurl = chardownloadurl:gsub(""%;"", ""%%3B"")
	                       chardownloadurl = chardownloadurl:gsub(""%&"", ""%%26"")
	                       chardownloadurl = chardownloadurl:gsub(""%="", ""%%3D"")
	                       chardownloadurl = chardownloadurl:gsub(""%?"", ""%%3F"")

                            local lines = game:HttpGetAsync(chardownloadurl)


                            local path = """ + BodyPartType.ToString().ToLower() + @"""
                            if path == ""head"" then
                                local Character = game.Players:CreateLocalPlayer(0):LoadCharacter(false)
                                local bodyColors = Character:FindFirstChild(""Body Colors"", true) or Instance.new(""BodyColors"", Character)
                                Character.Parent = workspace
                                Character.Name=""UserHead""
                                Instance.new(""CharacterMesh"",Character).MeshId = 84274887
                                head_f = game:GetObjects(""https://www.roblox.com/asset/?id=72103031"")[1]
                                head_f.Parent = Character.Head
                                head_f.Handle.CFrame=Character.Head.CFrame
                                numero=head_f.Handle:findFirstChild(""OriginalSize"")
                                head_f.Handle:BreakJoints()
                                head_f.Handle:findFirstChild(""face""):Remove()
                                Head = head_f.Head
                            end
                            function test(stuff)
	                            for k in lines:split(""\n"") do
		                            if string.match(k, stuff) then
			                            _G.qwerty = string.match(k, ""%b###"")
			                            _G.qwerty = string.gsub(_G.qwerty, ""#"", """")

			                            return _G.qwerty
		                            end
	                            end
                            end

                            _G.h = test(""pants_tex"")
                            _G.g = test(""shirt_tex"")

                            mesh = game:GetService(""InsertService""):LoadAsset(assetId).Mesh

                            if path == ""head"" then
                                mesh.Parent=Head
                                mesh.Scale=Vector3.new(numero.Value,numero.Value,numero.Value) * 1.25
                                wait(0.5)
                                character=game.Workspace.UserHead
                                for k,v in next, character.Torso:GetChildren() do
	                                if v.Name == ""Neck"" or v.Name == ""Right Shoulder"" or v.Name == ""Left Shoulder"" or v.Name == ""Right Hip"" or v.Name == ""Left Hip"" then
                                        v:Destroy()
                                    end
                                end
                                local rs = character.Torso:FindFirstChild(""RightShoulder"")
                                    if rs == nil then
	                                    rs2 = character:FindFirstChild(""Right Arm"").RightShoulder
	                                    rs2.Parent = character.Torso
                                    end
                                    local ls = character.Torso:FindFirstChild(""LeftShoulder"")
                                    if ls == nil then
	                                    ls2 = character:FindFirstChild(""Left Arm"").LeftShoulder
	                                    ls2.Parent = character.Torso
                                    end
                                    local rh = character.Torso:FindFirstChild(""RightHip"")
                                    if rh == nil then
	                                    rh2 = character:FindFirstChild(""Right Leg"").RightHip
	                                    rh2.Parent = character.Torso
                                    end
                                    local lh = character.Torso:FindFirstChild(""LeftHip"")
                                    if lh == nil then
	                                    lh2 = character:FindFirstChild(""Left Leg"").LeftHip
	                                    lh2.Parent = character.Torso
                                    end
                                    local neck = character.Head:FindFirstChild(""Neck"")
                                    if neck == nil then
	                                    neck2 = character:FindFirstChild(""Torso"").Neck
	                                    neck2.Parent = character.Head
                                    end

                                    local c = character:GetChildren()
                                    for i = 1, #c do
	                                    if c[i].ClassName == ""Part"" or c[i].ClassName == ""MeshPart"" or c[i].ClassName == ""Accoutrement"" or c[i].ClassName == ""Hat"" then
		                                    c[i]:BreakJoints()
	                                    end
                                    end
                                    local torso = character:FindFirstChild(""LowerTorso"")
                                    local part = character:FindFirstChild(""UpperTorso"")
                                    local head = character:FindFirstChild(""Head"")
                                    local torsoColor = bodyColors.TorsoColor
                                    local armColor = bodyColors.LeftArmColor
                                    local legColor = bodyColors.LeftLegColor
                                    local headColor = bodyColors.HeadColor
                                    local face = head:FindFirstChildOfClass(""Decal"")
                                    local playerFace
                                    face.Texture = ""rbxasset://textures/face.png""
                                    if face then
                                        playerFace = Instance.new(""Decal"")
		                                playerFace.Name = ""face""
	                                    playerFace.Texture = face.Texture
	                                    playerFace.Face = face.face
                                    end
                                end
                        </script>
                    </script>
                </OpenJob>
            </soap:Body>
        </soap:Envelope>" , @"http://roblox.com/OpenJob");

                // Here the kill happens inside the using block and the id string is returned after
                // it, so no file path is reported.
                p.Kill();
            }
            return assetId.ToString();
        }

        /// <summary>
        /// Renders a gear asset posed at the first player's head and returns the path where its PNG
        /// is expected.
        /// </summary>
        private static async Task<string> RequestGearRender003(long assetId, int jobExpiration, string jobName)
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), Settings.RccPath);
            int randomPort = new Random().Next(49800, 59800);

            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo(path)
                {
                    Arguments = $"DEVMODE -Port {randomPort}",
                    RedirectStandardOutput = true
                };
                p.Start();

                // Start-up wait as elsewhere; nothing checks what the two lines say.
                p.StandardOutput.ReadLine();
                p.StandardOutput.ReadLine();

                // The job id is "RenderThumb-Gear-<id>". The script sets outdoor ambient light to
                // RGB 156, 156, 156 before the usual fixed camera. downloadAsset and the
                // Script-stripping loop behave as in the asset render. AddAccessory here acts only
                // on a Model: it parents the model to Workspace, joins it with MakeJoints, and
                // sets its primary part from toObjectSpace of the first player's head offset by
                // (0, 0.2, -0.071).
                await PostToRcc($"http://localhost:{randomPort}/", @"
        <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
            <soap:Body>
                <OpenJob xmlns=""http://roblox.com"">
                    <job>
                        <id>RenderThumb-Gear-" + assetId + @"</id>
                        <expirationInSeconds>" + jobExpiration + @"</expirationInSeconds>
                        <category>0</category>
                        <cores>1</cores>
                    </job>
                    <script>
                        <name>" + jobName + @"</name>
                        <script>
                            local assetId = """ + assetId + @"""
                            local Camera = Instance.new(""Camera"",game.Workspace)
                            local Lighting = game:GetService(""Lighting"")
                            Lighting.OutdoorAmbient = Color3.fromRGB(156, 156, 156)
	                        Camera.CameraType = Enum.CameraType.Scriptable
	                        Camera.CFrame = CFrame.new(Vector3.new(0,0,-3), CFrame.Angles(math.rad(-0),math.rad(180),math.rad(0)))
                            game.Workspace.CurrentCamera = Camera
                            
                            Camera.Parent = game.Workspace

                            local function downloadAsset(asset)
	                            if game.ServerStorage:FindFirstChild(tostring(asset)) ~= nil then
		                            return true
	                            end
	                            request = game:GetService(""HttpService""):GetAsync(""https://api.site.example/Asset?id=""..tostring(asset), false)
	                            if request then
	
	                                successful, errcode = pcall(game.GetObjects, game, ""https://api.site.example/asset?id=""..tostring(asset))
	                                if successful then 
		                                model = errcode[1]
		                                model.Parent = game.ServerStorage
		                                model.Name = tostring(asset)
		                                return true
	                                end

	                                local uri = ""https://api.site.example/assetdelivery/v1?assetId="" .. tostring(asset)

	                                local assetDeliveryResponse = game:GetService(""HttpService""):GetAsync(uri, false)

	                                local assetResponse = game:GetService(""HttpService""):JSONDecode(assetDeliveryResponse)
                                    local request = assetResponse.locations[1].location
    
                                    local new_model = game:GetObjects(request)[1]
                                    new_model.Parent = game.ServerStorage
                                    new_model.Name = tostring(asset)
                                    return true
                                end
                            
                                return false
                            end

                            local function AddAccessory(inst)
                                if inst:IsA(""Model"") then
                                    inst.Parent = game.Workspace
                                    
                                    inst:MakeJoints(true)
                                    inst:SetPrimaryPartCFrame(inst.PrimaryPart.CFrame:toObjectSpace(game.Players:GetChildren()[1].Character.Head.CFrame + Vector3.new(0, 0.2, -0.071)))
                                end
                            end

                        downloadAsset(assetId)
                        local output = game.ServerStorage[tostring(assetId)]
                        for i,v in pairs(output:GetChildren())
                        do
                            if v.ClassName:gsub(""Script"","""") == """" then
                                v:Destroy()
                            end
                        end
                        AddAccessory(output)

                        </script>
                    </script>
                </OpenJob>
            </soap:Body>
        </soap:Envelope>" , @"http://roblox.com/OpenJob");

                // The process is killed once the reply returns; output is expected at
                // avatar-thumbnails/<assetId>.png.
                p.Kill();

                FileInfo fInfo = new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), "Game", "RCCService", "content", "avatar-thumbnails", $"{assetId}.png"));
                return fInfo.ToString();
            }
        }

        /// <summary>
        /// Renders a head-slot asset and returns the path where its PNG is expected.
        /// </summary>
        private static async Task<string> RequestHeadRender003(long assetId, int jobExpiration, string jobName)
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), Settings.RccPath);
            int randomPort = new Random().Next(49800, 59800);

            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo(path)
                {
                    Arguments = $"DEVMODE -Port {randomPort}",
                    RedirectStandardOutput = true
                };
                p.Start();

                p.StandardOutput.ReadLine();
                p.StandardOutput.ReadLine();

                // The job id is "RenderThumb-Head-<id>". After the same lighting, camera and
                // downloadAsset steps as the gear render, every child of the loaded model is
                // anchored and made non-colliding. Its child named Part goes to AddAccessory. For
                // a Part, AddAccessory calls API_SetLocation with the first player's head CFrame
                // times CFrame.new(0, 0.5, 0). Multiplying in head space shifts it 0.5 studs along
                // the head's own up axis.
                await PostToRcc($"http://localhost:{randomPort}/", @"
        <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
            <soap:Body>
                <OpenJob xmlns=""http://roblox.com"">
                    <job>
                        <id>RenderThumb-Head-" + assetId + @"</id>
                        <expirationInSeconds>" + jobExpiration + @"</expirationInSeconds>
                        <category>0</category>
                        <cores>1</cores>
                    </job>
                    <script>
                        <name>" + jobName + @"</name>
                        <script>
                            local assetId = """ + assetId + @"""
                            local Camera = Instance.new(""Camera"",game.Workspace)
                            local Lighting = game:GetService(""Lighting"")
                            Lighting.OutdoorAmbient = Color3.fromRGB(156, 156, 156)
	                        Camera.CameraType = Enum.CameraType.Scriptable
	                        Camera.CFrame = CFrame.new(Vector3.new(0,0,-3), CFrame.Angles(math.rad(-0),math.rad(180),math.rad(0)))
                            game.Workspace.CurrentCamera = Camera
                            
                            Camera.Parent = game.Workspace

                            local function downloadAsset(asset)
	                            if game.ServerStorage:FindFirstChild(tostring(asset)) ~= nil then
		                            return true
	                            end
	                            request = game:GetService(""HttpService""):GetAsync(""https://api.site.example/Asset?id=""..tostring(asset), false)
	                            if request then
	
	                                successful, errcode = pcall(game.GetObjects, game, ""https://api.site.example/asset?id=""..tostring(asset))
	                                if successful then 
		                                model = errcode[1]
		                                model.Parent = game.ServerStorage
		                                model.Name = tostring(asset)
		                                return true
	                                end

	                                local uri = ""https://api.site.example/assetdelivery/v1?assetId="" .. tostring(asset)

	                                local assetDeliveryResponse = game:GetService(""HttpService""):GetAsync(uri, false)

	                                local assetResponse = game:GetService(""HttpService""):JSONDecode(assetDeliveryResponse)
                                    local request = assetResponse.locations[1].location
    
                                    local new_model = game:GetObjects(request)[1]
                                    new_model.Parent = game.ServerStorage
                                    new_model.Name = tostring(asset)
                                    return true
                                end
                            
                                return false
                            end

                            local function AddAccessory(inst)
                                if inst:IsA(""Part"") then
                                    local head = game.Players:GetChildren()[1].Character.Head
                                    local hatCoord = head.CFrame * CFrame.new(0, 0.5, 0)
	                                inst.API_SetLocation(hatCoord)
                                end
                            end

                        downloadAsset(assetId)
                        local output = game.ServerStorage[tostring(assetId)]
                        for i,v in pairs(output:GetChildren())
                        do
	                        v.Anchored = true
	                        v.CanCollide = false
                        end
                        AddAccessory(output.Part)

                        </script>
                    </script>
                </OpenJob>
            </soap:Body>
        </soap:Envelope>" , @"http://roblox.com/OpenJob");

                // The process ends once the reply arrives, before the path is built.
                p.Kill();

                FileInfo fInfo = new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), "Game", "RCCService", "content", "avatar-thumbnails", $"{assetId}.png"));
                return fInfo.ToString();
            }
        }

        /// <summary>
        /// Renders a clothing asset on a built-in mannequin. Later in the script the camera sits at
        /// (0, 5, -5) looking at (0, 3, 0). clothingGenerators is the same table as Generators. For
        /// renderType "Animated" or "Automatic", each entry is replaced by
        /// Generators[name.."Animated"], which that table never defines, so the entry becomes nil
        /// and the OPENPLACE step skips it. Otherwise each existing entry is parented to the
        /// character around a Players clone call, then unparented.
        /// </summary>
        private static async Task<string> RequestClothingRender003(long assetId, int jobExpiration, string jobName, string renderType)
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), Settings.RccPath);
            int randomPort = new Random().Next(49800, 59800);

            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo(path)
                {
                    Arguments = $"DEVMODE -Port {randomPort}",
                    RedirectStandardOutput = true
                };
                p.Start();

                p.StandardOutput.ReadLine();
                p.StandardOutput.ReadLine();

                // The job id is "RenderThumb-Clothing-<id>". assetId is inserted without quotes,
                // so the script holds it as a Lua number, unlike the renders that quote it. Create
                // is curried: Create"Part"{properties}{children} sets each property and adds each
                // child. The mannequin is a Model named Character inside a new Workspace instance.
                // It holds a Humanoid and six locked, non-colliding parts with fixed positions,
                // colours and meshes. applyAsset reads the product's AssetTypeId and uses the
                // Shirt entry for 11, Pants for 12 and TShirt for 2.
                await PostToRcc($"http://localhost:{randomPort}/", @"
        <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
            <soap:Body>
                <OpenJob xmlns=""http://roblox.com"">
                    <job>
                        <id>RenderThumb-Clothing-" + assetId + @"</id>
                        <expirationInSeconds>" + jobExpiration + @"</expirationInSeconds>
                        <category>0</category>
                        <cores>1</cores>
                    </job>
                    <script>
                        <name>" + jobName + @"</name>
                        <script>
                        local assetId = " + assetId + @"
                        local RenderType = """ + renderType + @"""

						pcall(function()game.ScriptContext.Error:connect(function(Message, stackTrace, script) warn(tostring(Message)) end)end)
						game.Players.RespawnTime = 0

						local function Create(instance)
							return function(properties)
								return function(children)
									local obj = Instance.new(instance)
									for prop, val in next, properties do
										obj[prop] = val
									end
									local size = #children
									if size > 0 then
										local add = obj.Add
										for i = 1, size do
											add(obj, children[i])
										end
									end
									return obj
								end
							end
						end

						local wso = Create""Workspace"";

                         local Generators = {
                        Shirt = Create ""Shirt"" {ShirtTemplate = ""http://api.site.example/asset/?id="" .. assetId},
                        Pants = Create ""Pants"" {PantsTemplate = ""http://api.site.example/asset/?id="" .. assetId},
                        TShirt = Create ""ShirtGraphic"" {Graphic = ""http://api.site.example/asset/?id="" .. assetId}
                        }

						local character = wso {
							Create""Model"" {
								Name = ""Character"",
								Create""Humanoid"" {
									Name = ""Humanoid""
								},
								Create""Part"" {
									Name = ""Left Arm"",
									Locked = true,
									BrickColor = game:GetService('BrickColorService').filterBrickByName(""Pastel brown""),
									Size = Vector3.new(1, 2, 1),
									CanCollide = false,
									Position = Vector3.new(0, 4.5, 0),
									FormFactor = ""Custom"",
									Create""CharacterMesh"" {
										MeshId = 2533862179
									}
								},
								Create""Part"" {
									Name = ""Right Arm"",
									Locked = true,
									BrickColor = game:GetService('BrickColorService').filterBrickByName(""Pastel brown""),
									Size = Vector3.new(1, 2, 1),
									CanCollide = false,
									Position = Vector3.new(2, 3, 0),
									FormFactor = ""Custom"",
									Create""CharacterMesh"" {
										MeshId = 2533862179
									}
								},
								Create""Part"" {
									Name = ""Left Leg"",
									Locked = true,
									BrickColor = game:GetService('BrickColorService').filterBrickByName(""Dark green""),
									Size = Vector3.new(1, 2, 1),
									CanCollide = false,
									Position = Vector3.new(0, 1, 0),
									FormFactor = ""Custom"",
									Create""CharacterMesh"" {
										MeshId = 3092266058
									}
								},
								Create""Part"" {
									Name = ""Right Leg"",
									Locked = true,
									BrickColor = game:GetService('BrickColorService').filterBrickByName(""Dark green""),
									Size = Vector3.new(1, 2, 1),
									CanCollide = false,
									Position = Vector3.new(2, 1, 0),
									FormFactor = ""Custom"",
									Create""CharacterMesh"" {
										MeshId = 3092266058
									}
								},
								Create""Part"" {
									Name = ""Torso"",
									Locked = true,
									BrickColor = game:GetService('BrickColorService').filterBrickByName(""Earth green""),
									Size = Vector3.new(2, 2, 1),
									CanCollide = false,
									Position = Vector3.new(0, 3, 0),
									FormFactor = ""Custom"",
									Create""CharacterMesh"" {
										MeshId = 2533862931
									}
								},
								Create""Part"" {
									Name = ""Head"",
									Locked = true,
									BrickColor = game:GetService('BrickColorService').filterBrickByName(""Institutional white""),
									Size = Vector3.new(2, 1, 1),
									formFactor = ""Custom"",
									CanCollide = false,
									Position = Vector3.new(0, 5, 0),
									FormFactor = ""Custom"",
									Create""SpecialMesh"" {
										MeshId = ""http://www.roblox.com/Asset/?ID=437356577"",
										Scale = Vector3.new(1.25, 1.25, 1.25)
									},
									Create""Decal"" {
										Texture = ""http://www.roblox.com/Asset/?ID=244576422""
									}
								}
							}
						}

						local function applyAsset()
							local InitialAsset = game:GetService(""MarketplaceService""):GetProductInfo(assetId)

							if InitialAsset[""AssetTypeId""] == 11 then
									local Shirt = Generators.Shirt:clone()
									Shirt.Parent = character.Character
								elseif InitialAsset[""AssetTypeId""] == 12 then
									local Pants = Generators.Pants:clone()
									Pants.Parent = character.Character
								elseif InitialAsset[""AssetTypeId""] == 2 then
									local Shirt = Generators.TShirt:clone()
									Shirt.Parent = character.Character
							end
						end applyAsset()

						local Camera = Instance.new(""Camera"")
						Camera.CameraType = Enum.CameraType.Scriptable
						Camera.CoordinateFrame = CFrame.new(Vector3.new(0, 5, -5), Vector3.new(0, 3, 0))
						character.CurrentCamera = Camera
						Camera.Parent = character

                        local clothingMethod = ""OPENPLACE""
                        local clothingGenerators = Generators
                        local templates = {""Shirt"", ""Pants"", ""TShirt"" }
                        for a = 1, #templates do
                            local template = templates[a];

                            if (RenderType  == ""Animated"" or RenderType  == ""Automatic"") then
                                clothingGenerators[template] = nil
                                clothingGenerators[template .. ""Animated""] = Generators[template .. ""Animated""]
                            end

                            if clothingMethod == ""OPENPLACE"" then
                                local generator = clothingGenerators[template]
                                if generator then
		                            generator.Parent = character.Character
		                            try(function ()
                                        game.Players:Clone()
                                    end)
                                    generator.Parent = nil
                                end
                            end
                        end
                        </script>
                    </script>
                </OpenJob>
            </soap:Body>
        </soap:Envelope>" , @"http://roblox.com/OpenJob");

                // Output is expected at avatar-thumbnails/<assetId>.png.
                p.Kill();

                FileInfo fInfo = new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), "Game", "RCCService", "content", "avatar-thumbnails", $"{assetId}.png"));
                return fInfo.ToString();
            }
        }

        /// <summary>
        /// Renders a place asset and returns the path where its PNG is expected.
        /// </summary>
        private static async Task<string> RequestPlaceRender003(long assetId, int jobExpiration, string jobName)
        {
            string path = Path.Combine(Directory.GetCurrentDirectory(), Settings.RccPath);
            int randomPort = new Random().Next(49800, 59800);

            using (Process p = new Process())
            {
                p.StartInfo = new ProcessStartInfo(path)
                {
                    Arguments = $"DEVMODE -Port {randomPort}",
                    RedirectStandardOutput = true
                };
                p.Start();

                p.StandardOutput.ReadLine();
                p.StandardOutput.ReadLine();

                // The job id is "RenderThumb-Place-<id>". The script detaches each joining
                // player's character, sends script errors to warn, sets respawn time to 0, and
                // adds a Lighting instance. It fetches the asset through HttpService and, inside
                // try, passes the response to GetObjects, parenting the first object to Lighting.
                // After a scriptable camera, a while true loop with no exit runs. Each pass
                // reloads the first player's character, creates a new camera, and adds a Humanoid
                // named atEndOfPlayerList to Workspace.
                await PostToRcc($"http://localhost:{randomPort}/", @"
        <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
            <soap:Body>
                <OpenJob xmlns=""http://roblox.com"">
                    <job>
                        <id>RenderThumb-Place-" + assetId + @"</id>
                        <expirationInSeconds>" + jobExpiration + @"</expirationInSeconds>
                        <category>0</category>
                        <cores>1</cores>
                    </job>
                    <script>
                        <name>" + jobName + @"</name>
                        <script>
                            local assetId = """ + assetId + @"""

							local function applyAma(asd)
								if game.Players:GetChildren()[1] then
									spawn(function() end)
									try(function ()
										game.Players:GetChildren()[1]:LoadCharacter(false)
									end)
								end
							end
							
							game.Players.PlayerAdded:connect(function(player)
								player.Character.Parent = nil
							end)
							
							game.ScriptContext.Error:connect(function(a, b, c)
								warn(tostring(a))
							end)
							
							game.Players.RespawnTime = 0

							local clone = game.Players.Clone
							local lighting = Instance.new(""Lighting"")
							lighting.Parent = game.Lighting
							
							local httpService = game:GetService(""HttpService"")
							google = httpService:GetAsync(""http://api.site.example/asset/?id=""..assetId)
							try(function ()
								game:GetObjects(google)[1].Parent = game.Lighting 
							end)
							
							local Camera = Instance.new(""Camera"")
							Camera.CameraType = Enum.CameraType.Scriptable
							lighting.Parent  = game:GetService(""Lighting"")
							spawn(function() game.Workspace.CurrentCamera = Camera end); Camera.Parent = game.Workspace
							Instance.new(""SkyMaterialService"", game)
							seat = 1.5
							
							try(function ()
								while true do
									applyAma(1)
									local Camera = Instance.new(""Camera"")
									Camera.CameraType = Enum.CameraType.Scriptable
									lighting.Parent  = game:GetService(""Lighting"")
									try (function ()
										spawn(function() game.Workspace.CurrentCamera = Camera end); Camera.Parent = game.Workspace
									end)
									character = Instance.new(""Humanoid"")
									character.Name = ""atEndOfPlayerList""
									
									Instance.new(""SkyMaterialService"", game)
									character.Parent = game.Workspace
								end
							end)
                        </script>
                    </script>
                </OpenJob>
            </soap:Body>
        </soap:Envelope>" , @"http://roblox.com/OpenJob");

                // The process is killed when the reply arrives. The path uses the same folder and
                // naming as the other asset renders.
                p.Kill();

                FileInfo fInfo = new FileInfo(Path.Combine(Directory.GetCurrentDirectory(), "Game", "RCCService", "content", "avatar-thumbnails", $"{assetId}.png"));
                return fInfo.ToString();
            }
        }

        /// <summary>
        /// Starts a game server process and opens its main job. Unlike the render methods, it
        /// leaves the process running and returns its process id as text.
        /// </summary>
        public static async Task<string> StartGameServer(int mainRCCPort, int networkServerPort, long placeId, int jobExpiration, string jobId, int MaxPlayers = 30)
        {
            // The same working-directory-relative executable as the renders.
            string path = Path.Combine(Directory.GetCurrentDirectory(), Settings.RccPath);
            // With ports 64989 and 53640, place 1818, expiry 86400, job "abc" and the default 30
            // players, the arguments read "-Console -Port 64989 -PlaceId 1818 -PreferredPort 53640
            // -Visits 1818 -MaximumPlayers 30 -PreferredPlayers 30 -JobId abc -Expiry 86400
            // -VerboseLogging". The place id is passed again as -Visits, and MaxPlayers fills both
            // player limits. SOAP goes to mainRCCPort.
            var rccService = Process.Start(new ProcessStartInfo(path, $"-Console -Port {mainRCCPort.ToString()} -PlaceId {placeId.ToString()} -PreferredPort {networkServerPort.ToString()} -Visits {placeId.ToString()} -MaximumPlayers {MaxPlayers.ToString()} -PreferredPlayers {MaxPlayers.ToString()} -JobId {jobId} -Expiry {jobExpiration.ToString()} -VerboseLogging")
            {
                RedirectStandardOutput = true
            });

            // RCCService initial wait
            rccService.StandardOutput.ReadLine();
            rccService.StandardOutput.ReadLine();
            // The job is opened only if the process is still running after the two start-up lines.
            // If it has already exited, no post is made and the method goes straight to returning
            // the id.
            if (rccService.HasExited == false)
            {
                // The envelope uses the caller's jobId, category 1 and 16 cores. The script is
                // wrapped in CDATA and only prints a line, so its text needs no XML escaping.
                // PostToRccGS is used because the reply body is not needed.
                await SoapFramework.PostToRccGS($"http://localhost:{mainRCCPort}/", @"
        <soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/"">
                 <soap:Body>
                 <OpenJob xmlns=""http://roblox.com"">
                 <job>
                 <id>" + jobId + @"</id>
                 <expirationInSeconds>" + jobExpiration + @"</expirationInSeconds>" + @"
                 <category>1</category>
                 <cores>16</cores>
                 </job>
                 <script>
                 <name>MAIN SCRIPT</name>
                 <script><![CDATA[
                        print(""hello mom :)"")
                    ]]></script>
                 </script>
                 </OpenJob>
                 </soap:Body>
                 </soap:Envelope>
        ", @"http://roblox.com/OpenJob");
            }
            // The process is neither killed nor disposed here, so it keeps running after this
            // method returns.
            return rccService.Id.ToString();
        }




    }
}
