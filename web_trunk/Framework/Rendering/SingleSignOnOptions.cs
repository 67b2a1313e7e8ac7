namespace web_trunk.Framework.Rendering;

public class SingleSignOnOptions
{
    public bool cachedRequest { get; set; }
    public bool force { get; set; }
}
