namespace web_trunk.Objects;

// a file an RCC server made for a job (a render), kept in the cache folder under its hash
public class rbx_asset_cache
{
    public string path { get; set; }
    public string hash { get; set; }
    public string contenttype { get; set; }
}
