-- Render job (SoapFramework.RequestPlayer3DRender): the full character of user {{USERID}}, standing, for the
-- avatar thumbnail; the image is posted to the render endpoint when the job is done.
local userId = {{USERID}}
local baseUrl = "{{BASEURL}}"
local renderEndpoint = "{{RENDERENDPOINT}}"
local randomize = {{RANDOMIZE}}
local cameraOffsetX = {{POSX}}
local assetManagerUrl = {{ASSETMANAGERURL}}
local localRenderRegistry = {{LOCALRENDERREGISTRY}}

pcall(function() settings().Rendering.MaxFrameRate = {{FPSCAP}} end)
game:GetService("ContentProvider"):SetBaseUrl(baseUrl)
if assetManagerUrl then game:GetService("ContentProvider"):SetAssetUrl(assetManagerUrl) end
game:GetService("ScriptContext").ScriptsDisabled = true

local player = game:GetService("Players"):CreateLocalPlayer(0)
player.CharacterAppearance = baseUrl .. "/Asset/CharacterFetch.ashx?userId=" .. userId
player:LoadCharacter(false)

local root = player.Character:WaitForChild("HumanoidRootPart")
local camera = Instance.new("Camera", workspace)
camera.CameraType = Enum.CameraType.Scriptable
camera.CFrame = CFrame.new(root.Position + Vector3.new(cameraOffsetX, 1.5, -7), root.Position)
workspace.CurrentCamera = camera

local image = game:GetService("ThumbnailGenerator"):Click("PNG", 420, 420, true, randomize or localRenderRegistry)
game:GetService("HttpService"):PostAsync(renderEndpoint, image)
return "OK"
