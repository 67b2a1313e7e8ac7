// Stand-in for the generated RCCService SOAP client (RCCServiceSoapClient): the members web_trunk calls, each
// sending a SOAP 1.1 request over HTTP to the endpoint address and reading the result out of the answer.
using System.ServiceModel;
using System.Text;
using System.Xml.Linq;

namespace RCCServiceSoap;

public class RCCServiceSoapClient : IDisposable
{
    public enum EndpointConfiguration
    {
        RCCServiceSoap
    }

    private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    private static readonly XNamespace Rbx = "http://roblox.com/";

    private readonly HttpClient http = new();
    private readonly Uri address;

    public RCCServiceSoapClient(EndpointConfiguration endpointConfiguration, EndpointAddress remoteAddress)
    {
        address = remoteAddress.Uri;
    }

    // opens a job (its description as JSON) under the category; the answer is the job's result
    public async Task<OpenJobResponse> OpenJobAsync(string jobId, string job, RCCJOBCategory category)
        => new OpenJobResponse { OpenJobResult = await CallAsync("OpenJob", jobId, job, category) };

    // opens a 3D render job of a character (its description as JSON) under the category
    public async Task<OpenJob3DRenderResponse> OpenJob3DRenderAsync(string jobId, string job, RCCJOBCategory category)
        => new OpenJob3DRenderResponse { OpenJob3DRenderResult = await CallAsync("OpenJob3DRender", jobId, job, category) };

    private async Task<string> CallAsync(string action, string jobId, string job, RCCJOBCategory category)
    {
        var envelope = new XDocument(new XDeclaration("1.0", "utf-8", null),
            new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body",
                    new XElement(Rbx + action,
                        new XElement(Rbx + "jobId", jobId),
                        new XElement(Rbx + "job", job),
                        new XElement(Rbx + "category", category.ToString())))));

        using var request = new HttpRequestMessage(HttpMethod.Post, address)
        {
            Content = new StringContent(envelope.Declaration + envelope.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml")
        };
        request.Headers.TryAddWithoutValidation("SOAPAction", $"\"{Rbx.NamespaceName}{action}\"");

        using var response = await http.SendAsync(request);
        var answer = XDocument.Parse(await response.Content.ReadAsStringAsync());
        var body = answer.Root?.Element(Soap + "Body") ?? throw new CommunicationException($"{action}: the answer is not a SOAP envelope");

        var fault = body.Element(Soap + "Fault");
        if (fault != null)
            throw new FaultException((string)fault.Element("faultstring") ?? $"{action} failed");

        var result = body.Descendants().FirstOrDefault(e => e.Name.LocalName == action + "Result");
        if (result == null)
            throw new CommunicationException($"{action}: the answer has no {action}Result");
        return result.Value;
    }

    public void Dispose() => http.Dispose();
}

public class OpenJobResponse
{
    public string OpenJobResult { get; set; }
}

public class OpenJob3DRenderResponse
{
    public string OpenJob3DRenderResult { get; set; }
}
