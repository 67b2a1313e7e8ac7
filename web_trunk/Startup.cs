namespace web_trunk;

public static class Startup
{
    // the folder the website runs in (its content root), ending with a separator
    public static string webAppRootDir { get; set; } = Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar;
}
