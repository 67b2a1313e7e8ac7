using System.Text.Json;

namespace rbx2017.Web.Framework;

public partial class SignatureFramework
{
    public static string databaseKey { get; set; }

    public static string RecaptchaSiteKey => Settings.CaptchaSiteKey;

    public static string RecaptchaSecretKey => Settings.CaptchaSecretKey;

    // The flag files shipped with the program.
    public static Dictionary<string, string> clientFFlags =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(Settings.PublicPath + "ClientAppSettings.json"));

    public static Dictionary<string, string> rccServiceFFlags =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(Settings.RccPath + "RCCService.json"));
}
