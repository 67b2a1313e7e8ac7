namespace rbx2017.Models;

public class AssetQuery
{
    public long id { get; set; }
}
