namespace web_trunk.Web.Framework.Roblox;

// messages of the frameworks, written to the program's output
public static class Logger
{
    public static void Log(LogLevel level, string message) => Console.WriteLine($"[{level}] {message}");

    public static void LogOutput(string title, string message) => Console.WriteLine($"[{title}] {message}");

    public static void LogWarning(string message) => Log(LogLevel.Warning, message);
}
