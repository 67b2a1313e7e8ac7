// Stand-in for RCCService, the game's server and renderer, which is not rebuilt here. It is started the way
// RCCService is (`RCCService -Console -Port 64989 ...`, the path is web_trunk's RccPath setting) or by hand,
// listens on the port it is given and answers each SOAP call with a well-formed SOAP answer: a render job
// (any job but a game server's) answers a blank PNG as base64; every other call is accepted with an empty result.
// It also answers plain GET requests in place of the hosts web_trunk's settings point at it (thumbnail
// render service, CDN, asset servers) with a blank PNG.
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using RCCService;

int port = 64989;
for (int i = 0; i < args.Length; i++)
{
    if (args[i].Equals("-Port", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
        port = int.Parse(args[++i]);
    else if (int.TryParse(args[i], out var bare) && bare > 0 && bare < 65536 && i == 0)
        port = bare;
}

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls($"http://localhost:{port}");
var app = builder.Build();

// RCCService prints a banner and its port once it is ready; the code that starts it waits for these two lines
app.Lifetime.ApplicationStarted.Register(() =>
{
    Console.WriteLine("RCCService stand-in (web_trunk stubs/RCCService)");
    Console.WriteLine($"Service listening on port {port}");
});

app.MapPost("/{**path}", async (HttpRequest request) =>
{
    string body = await new StreamReader(request.Body, Encoding.UTF8).ReadToEndAsync();
    return Results.Content(Soap.Answer(body), "text/xml; charset=utf-8");
});

app.MapGet("/{**path}", (HttpRequest request) =>
{
    var (width, height) = Soap.ImageSize(request.QueryString.Value ?? "");
    return Results.File(BlankPng.Make(width, height), "image/png");
});

app.Run();

namespace RCCService
{
    public static class Soap
    {
        static readonly XNamespace Envelope = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Rbx = "http://roblox.com/";

        // the SOAP answer to one call: <Action>Response/<Action>Result
        public static string Answer(string body)
        {
            XElement call;
            try
            {
                call = XDocument.Parse(body).Root?.Element(Envelope + "Body")?.Elements().FirstOrDefault();
            }
            catch (System.Xml.XmlException e)
            {
                return Fault($"The request is not XML: {e.Message}");
            }
            if (call == null)
                return Fault("The request has no SOAP body");

            string action = call.Name.LocalName;

            object result = null;
            if (IsJob(action) && !IsGameServer(call))
            {
                var (width, height) = ImageSize(body);
                string png = Convert.ToBase64String(BlankPng.Make(width, height));
                // the *Ex and batch calls answer LuaValues; the others the value itself
                result = action.EndsWith("Ex") || action.StartsWith("BatchJob")
                    ? new XElement(Rbx + "LuaValue", new XElement(Rbx + "type", "LUA_TSTRING"), new XElement(Rbx + "value", png))
                    : png;
            }

            var answer = new XElement(Envelope + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Envelope),
                new XElement(Envelope + "Body",
                    new XElement(Rbx + (action + "Response"),
                        new XElement(Rbx + (action + "Result"), result))));
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + answer.ToString(SaveOptions.DisableFormatting);
        }

        static bool IsJob(string action) => action is "OpenJob" or "OpenJobEx" or "OpenJob3DRender" or "BatchJob" or "BatchJobEx";

        // a game server's job: category GAMESERVER (1), in the call's XML or in its JSON job description
        static bool IsGameServer(XElement call)
        {
            foreach (var category in call.Descendants().Where(e => e.Name.LocalName == "category"))
                if (category.Value.Trim() is "GAMESERVER" or "1")
                    return true;
            var job = call.Descendants().FirstOrDefault(e => e.Name.LocalName == "job" && !e.HasElements)?.Value;
            return job != null && Regex.IsMatch(job, "\"category\"\\s*:\\s*1\\b");
        }

        // the image size the job asks for (imgsize=WxH, width=/height= or x=/y=), else 420x420
        public static (int, int) ImageSize(string text)
        {
            var size = Regex.Match(text, @"imgsize=(\d+)x(\d+)");
            if (size.Success)
                return (Clamp(size.Groups[1].Value), Clamp(size.Groups[2].Value));
            var width = Regex.Match(text, @"[?&](?:width|x)=(\d+)");
            var height = Regex.Match(text, @"[?&](?:height|y)=(\d+)");
            return (width.Success ? Clamp(width.Groups[1].Value) : 420, height.Success ? Clamp(height.Groups[1].Value) : 420);
        }

        static int Clamp(string value) => Math.Clamp(int.Parse(value), 1, 1024);

        static string Fault(string message)
            => "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + new XElement(Envelope + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Envelope),
                new XElement(Envelope + "Body",
                    new XElement(Envelope + "Fault", new XElement("faultcode", "soap:Client"), new XElement("faultstring", message))))
                .ToString(SaveOptions.DisableFormatting);
    }
}
