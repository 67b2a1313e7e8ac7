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
        public static long MaxId { get; set; } = long.MaxValue;
        public static string RegistrationKey { get; set; } = Guid.NewGuid().ToString(); // 003's sign-up key: none passes until appsettings sets one
        public static int MinRestrictedFriendsAmount { get; set; } = 0;
        public static string EndpointUsers { get; set; } = "http://localhost";
        public static string AssetDeliveryUrl { get; set; } = "http://localhost:5000";
        public static string TemplatesPath { get; set; } = "Templates";
        public static string CdnBaseUrl { get; set; } = "cdn";
        public static string AssetsFolder { get; set; } = "assets"; // under CdnBaseUrl (004's game thumbnails)
        public static string ParentCdnDir { get; set; } = "wwwroot"; // the folder served at BaseUrl (004's level files)
        public static string GodotCdnAssets { get; set; } = "cdn/godot";
        public static string GameServerUrl { get; set; } = "http://localhost:53640"; // the game server 004's uploadplace tells of a new level
        public static string DataHostPath { get; set; } = "data"; // 003's uploaded place files (places/, places/data/)
        // the calls of game clients and servers (RobloxApiFramework, SignatureFramework, TicketFramework)
        public static string JWTKey { get; set; } = ""; // signs game auth tickets; the setup step makes it (Settings__JWTKey)
        public static string FilesDirectory { get; set; } = "."; // holds Keys/PrivateKey.pem, the key that signs join scripts
        public static bool DebugMode { get; set; } = false;
        public static bool ByfronSecurity { get; set; } = false; // GetAllowedMD5Hashes/SecurityVersions answer their lists
        public static bool Closed { get; set; } = false; // the pe telemetry call is refused (403)
        public static bool EmulateLegacyCharacter { get; set; } = false;
        public static bool UseStaticData { get; set; } = false; // userblock/getblockedusers answers (no blocked users)
        public static string PlayerServicesEndpoint { get; set; } = "http://localhost:50897";
        public static string DataStoreDatabaseName { get; set; } = "playerdatastores";
        public static string GridDumpsPath { get; set; } = "data/dumps"; // crash dumps uploaded to /Error/Grid.ashx
        public static string RCCVersion { get; set; } = "";
        public static string RCCRenderServiceAddress { get; set; } = "localhost:64989"; // host:port of RCCService's SOAP
        public static int RCCServicePort { get; set; } = 64989; // SOAP port of the first game server's RCCService; the next ones count up

        public static string CharacterFetchEndpoint { get; set; } = "";
        public static long[] StaffUsers { get; set; } = [];
        public static int? OldModGroupId { get; set; } = null;
        public static bool ShouldUseRBXSigFunction { get; set; } = false;
        public static bool OnlineStatus { get; set; } = false;
        // avatars, thumbnails and renders (AvatarFramework, ThumbnailFramework, SoapFramework)
        public static string GameBaseUrl { get; set; } = "localhost"; // host of the game (004's render and game server scripts)
        public static string RenderEndpointUrl { get; set; } = "localhost:1000"; // host:port the render scripts post their results to
        public static string RenderFPS { get; set; } = "30";
        public static bool SourceRandomization { get; set; } = false;
        public static string RenderScriptsPath { get; set; } = "datastore/renderscripts"; // the render jobs' Lua templates
        public static string UseAlternativeServerPicker { get; set; } = "False";
        public static string ServerIP { get; set; } = "localhost"; // host of the RCC servers 002 posts to
        public static string RCCIP { get; set; } = "localhost:"; // 002's game server address, followed by the port
        public static bool RoccheetVersion { get; set; } = false; // the RCC server is the Roccheet build
        public static string S3ServiceUrl { get; set; } = "http://localhost:4568"; // the S3 server of the avatar images (bucket "assets")
        public static string S3AccessKey { get; set; } = "S3RVER";
        public static string S3SecretKey { get; set; } = "S3RVER";
        public static string AssetsBucketUrl { get; set; } = "http://localhost:4568/assets"; // where the "assets" bucket's objects are served (avatar/<id>.png)
        public static string ApiHost { get; set; } = "localhost"; // 003's thumbnail host and port
        public static string ApiPort { get; set; } = "5000";
        public static string MarkafterAvatarSave { get; set; } = "false";

    }
}
