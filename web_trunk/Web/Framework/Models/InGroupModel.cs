namespace web_trunk.Web.Framework.Models;

// the answer to the game's IsInGroup social request ("true" or "false")
public class InGroupModel
{
    public string IsInGroup { get; set; }
}
