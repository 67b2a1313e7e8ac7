namespace rbx2017.Web.Framework;

// Lua calls written into the scripts handed to the game client.
public static class Signatures
{
    public static class HttpRbxApiService
    {
        public static string GetAsync(string Url) => $@"game:GetService(""HttpRbxApiService""):GetAsync(""{Url}"");";
    }
}
