namespace web_trunk.Web.Framework.Logging;

// the website's log: one line per message on the console, with its level and time
public static class Log
{
    public static void Information(string message) => Write("INFO", message);

    public static void Verbose(string message) => Write("VERBOSE", message);

    private static void Write(string level, string message)
        => Console.WriteLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] [{level}] {message}");
}
