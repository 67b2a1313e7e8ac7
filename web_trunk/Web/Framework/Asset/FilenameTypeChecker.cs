namespace web_trunk.Web.Framework.Asset;

public static class FilenameTypeChecker
{
    // the extensions of the asset files that are not images: models, places, meshes, sounds, scripts
    static readonly string[] AssetExtensions = { ".rbxm", ".rbxmx", ".rbxl", ".rbxlx", ".mesh", ".ogg", ".mp3", ".wav", ".lua" };

    public static bool IsAsset(string fileName) => AssetExtensions.Contains(Path.GetExtension(fileName ?? "").ToLowerInvariant());
}
