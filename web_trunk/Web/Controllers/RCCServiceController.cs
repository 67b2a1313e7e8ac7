using System.Net.Http.Json;
using System.Security;
using web_trunk.Web.Framework.Roblox;

namespace web_trunk.Web.Controllers;

// the RCCService instances the site talks to, one per client version; the last one is in use.
// It starts with the one at Settings.RCCRenderServiceAddress, of version Settings.RCCVersion.
public static class RCCServiceController
{
    public static List<RCC> rccs = new() { new RCC(Settings.RCCVersion) };

    // opens the order as a job (SOAP OpenJob) on the RCC in use
    public static void ExecuteOrder(Order order) => rccs.Last().OpenJob(order);
}

public class RCC
{
    private static readonly HttpClient http = new();

    public string ClientVersion { get; }

    public RCC(string clientVersion) => ClientVersion = clientVersion;

    // sends the data to the RCC as JSON, without waiting for its answer
    public void SendData(object data) => _ = http.PostAsJsonAsync($"http://{Settings.RCCRenderServiceAddress}/", data);

    public void OpenJob(Order order) => _ = SoapFramework.PostToRccGS(Settings.RCCRenderServiceAddress,
        $@"<soap:Envelope xmlns:soap=""http://schemas.xmlsoap.org/soap/envelope/""><soap:Body><OpenJob xmlns=""http://roblox.com/""><job><id>{SecurityElement.Escape(order.jobID)}</id><expirationInSeconds>{order.expirationInSeconds}</expirationInSeconds><category>{order.category}</category><cores>{order.cores}</cores></job><script><name>{SecurityElement.Escape(order.jobID)}</name><script>{SecurityElement.Escape(order.script)}</script></script></OpenJob></soap:Body></soap:Envelope>",
        "http://roblox.com/OpenJob");
}

// a job for an RCC: its id, how long it may run, its category and cores, and the Lua it runs
public class Order
{
    public string jobID { get; set; }
    public int expirationInSeconds { get; set; }
    public int category { get; set; }
    public int cores { get; set; }
    public string script { get; set; }
}
