namespace rbx2017.Web
{
    public static class Settings
    {
        public static string BaseUrl { get; set; } = "localhost";
        public static string IndexPath { get; set; } = "Pages/Index.cshtml";
        public static string PublicPath { get; set; } = "Public/";
        public static string WebPath { get; set; } = "Public/Web/";
        public static string PlacesPath { get; set; } = "Public/Places/";
        public static string ContentPath { get; set; } = "Public/Content/";
        public static string CssPath { get; set; } = "Public/CSS/";
        public static string RccPath { get; set; } = "Public/Rcc/";
        public static string ThumbnailsPath { get; set; } = "Public/Thumbnails/";
        public static long SignupRobuxAmount { get; set; } = 1400;
        public static string CaptchaSiteKey { get; set; } = "no";
        public static string CaptchaSecretKey { get; set; } = "no";
        public static string AccessKey { get; set; }
        public static string QuietGetFFlagsKey { get; set; }
        public static string SecurityRCCApiKey { get; set; }
        public static string CurrentRccIp { get; set; } = "no";
    }
}
