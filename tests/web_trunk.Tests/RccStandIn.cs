using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using web_trunk.Web;

namespace web_trunk.Tests;

// The RCC stand-in (the built stubs/RCCService) on a free port of 65100-65199, where the renders of
// the tests that use it go while they run; the address the program had before is given back at the end.
public sealed class RccStandIn : IDisposable
{
    readonly Process process;
    readonly string address;
    string before;

    public RccStandIn()
    {
        var program = Path.Combine(WebTrunk.Folder, "..", "stubs", "RCCService", "bin", "Debug", "net10.0", "RCCService");
        if (!File.Exists(program))
            throw new FileNotFoundException("The RCCService stand-in is not built: dotnet build web.sln", program);
        for (var port = 65100; port < 65200 && process == null; port++)
        {
            var probe = new TcpListener(IPAddress.Loopback, port);
            try { probe.Start(); probe.Stop(); }
            catch (SocketException) { continue; }
            var started = Process.Start(new ProcessStartInfo(program, $"-Port {port}") { RedirectStandardOutput = true });
            // it prints "Service listening on port N" once it answers; it ends at once when the port was taken meanwhile
            string line;
            while ((line = started.StandardOutput.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(20)).Result) != null)
                if (line.StartsWith("Service listening"))
                {
                    (process, address) = (started, $"localhost:{port}");
                    break;
                }
            if (process == null)
                started.Kill();
        }
        if (process == null)
            throw new InvalidOperationException("No port of 65100-65199 took the RCCService stand-in");
    }

    // the started program's renders go to this stand-in (Settings are read at each call; the program fills them when it starts)
    public void Serve(WebTrunk site)
    {
        _ = site.Server;
        before ??= Settings.RCCRenderServiceAddress;
        Settings.RCCRenderServiceAddress = address;
    }

    public void Dispose()
    {
        if (before != null)
            Settings.RCCRenderServiceAddress = before;
        process.Kill(true);
        process.Dispose();
    }
}
