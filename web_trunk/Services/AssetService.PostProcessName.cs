namespace web_trunk.Services;

public static partial class AssetService
{
    // the file of a cached job result: <path>/<hash> with the extension of its content type; null when there is none
    public static string PostProcessName(string path, string hash, string contenttype)
    {
        string extension = contenttype switch
        {
            "image/png" => ".png",
            "image/jpeg" => ".jpg",
            "image/webp" => ".webp",
            "text/plain" => ".txt",
            _ => ""
        };
        string file = Path.Combine(path ?? "", hash + extension);
        return File.Exists(file) ? file : null;
    }
}
