namespace web_trunk.Web.Framework.Roblox;

// the RCC servers the website hands jobs to
public static class WebRCCHandler
{
    // the address (host:port) of the RCC server to take the next job: the configured one
    public static string FetchCandidateRCC() => Settings.RCCRenderServiceAddress;
}
