// ReSharper disable InconsistentNaming

namespace web_trunk.Web.Framework.Models;

public class AssetInfo
{
    public long id { get; set; }
}
