namespace web_trunk.Web
{
    public static class Settings
    {
        public static long SignupRobuxAmount { get; set; } = 0;
        public static string AccessKey { get; set; } = "";
        public static string QuietGetFFlagsKey { get; set; } = "";
        public static string SecurityRCCApiKey { get; set; } = "";
        public static string CurrentRccIp { get; set; } = "";
        public static string BaseUrl { get; set; } = "";
        public static string IndexPath { get; set; } = "";
        public static string PublicPath { get; set; } = "";
        public static string WebPath { get; set; } = "";
        public static string AssetsPath { get; set; } = "";
        public static string ContentPath { get; set; } = "";
        public static string CssPath { get; set; } = "";
        public static string RccPath { get; set; } = "";
        public static string ThumbnailsPath { get; set; } = "";
        public static string Thumbnails3DPath { get; set; } = "";
    }
}
