-- Render job (SoapFramework.RequestAssetRender): asset {{aid}} (a hat or other accessory) on its own, for its
-- catalog thumbnail, answered as a 420x420 PNG (base64) and posted to the render endpoint.
local assetId = {{aid}}
local renderEndpoint = "{{RENDERENDPOINT}}"
local randomize = {{RANDOMIZE}}

pcall(function() settings().Rendering.MaxFrameRate = {{FPSCAP}} end)
game:GetService("ScriptContext").ScriptsDisabled = true

for _, object in pairs(game:GetObjects(game:GetService("ContentProvider").BaseUrl .. "/asset/?id=" .. assetId)) do
    object.Parent = workspace
end

local image = game:GetService("ThumbnailGenerator"):Click("PNG", 420, 420, true, randomize)
pcall(function() game:GetService("HttpService"):PostAsync(renderEndpoint, image) end)
return image
