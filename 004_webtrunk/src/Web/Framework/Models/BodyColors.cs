namespace web_trunk.Web.Framework.Models;

public class BodyColors
{
    public int HeadColor { get; set; }
    public int LeftArmColor { get; set; }
    public int LeftLegColor { get; set; }
    public int RightArmColor { get; set; }
    public int RightLegColor { get; set; }
    public int TorsoColor { get; set; }
}
