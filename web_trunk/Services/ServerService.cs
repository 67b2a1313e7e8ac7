namespace web_trunk.Services;

// what kind of RCC server this site runs
public static class ServerService
{
    // whether the RCC server is the Roccheet build (Settings.RoccheetVersion)
    public static bool IsRoccheetVersion() => Web.Settings.RoccheetVersion;
}
