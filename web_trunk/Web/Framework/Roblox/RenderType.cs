namespace web_trunk.Web.Framework.Roblox;

// what a render of an asset is made for; its name is the folder its renders live in (renders/<type>/)
public enum RenderType
{
    Place,
    Asset,
    Avatar
}

public static class RenderTypeExtensions
{
    public static string GetRenderType(RenderType renderType) => renderType.ToString().ToLowerInvariant();

    // the file of the render of asset id under the folder of renderType
    public static string GetRenderPath(string renderType, string id) => $"renders/{renderType}/{id}.rbxm";
}
