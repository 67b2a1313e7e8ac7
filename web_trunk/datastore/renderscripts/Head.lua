-- Render job (SoapFramework.RequestHeadRender): a close-up of the head of character or asset {{aid}},
-- answered as a 420x420 PNG (base64) and posted to the render endpoint.
local targetId = {{aid}}
local renderEndpoint = "{{RENDERENDPOINT}}"
local randomize = {{RANDOMIZE}}

pcall(function() settings().Rendering.MaxFrameRate = {{FPSCAP}} end)
game:GetService("ScriptContext").ScriptsDisabled = true

local player = game:GetService("Players"):CreateLocalPlayer(0)
player.CharacterAppearance = game:GetService("ContentProvider").BaseUrl .. "/v1.1/avatar-fetch/?UserId=" .. targetId
player:LoadCharacter(false)

local head = player.Character:WaitForChild("Head")
local camera = Instance.new("Camera", workspace)
camera.CameraType = Enum.CameraType.Scriptable
camera.CFrame = CFrame.new(head.Position + head.CFrame.lookVector * 2.5, head.Position)
workspace.CurrentCamera = camera

local image = game:GetService("ThumbnailGenerator"):Click("PNG", 420, 420, true, randomize)
pcall(function() game:GetService("HttpService"):PostAsync(renderEndpoint, image) end)
return image
