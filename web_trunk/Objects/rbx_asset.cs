namespace web_trunk.Objects;

// an item of the assets table as 002's frameworks read it
public class rbx_asset
{
    public long id { get; set; }
    public string name { get; set; }
    public long price_robux { get; set; }
}
