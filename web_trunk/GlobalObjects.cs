namespace web_trunk;

public static class GlobalObjects
{
    // set when this website runs as a sandbox
    public static string sandboxId { get; set; }
}
