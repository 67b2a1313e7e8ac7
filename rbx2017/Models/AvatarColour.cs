using System.ComponentModel.DataAnnotations.Schema;

namespace rbx2017.Models;

[Table("AvatarColours")]
public class AvatarColour
{
    public static Dictionary<int, string>? BodyPartMap { get; } = new()
    {
        { 1, "HeadColor" }, { 2, "TorsoColor" }, { 3, "RightArmColor" },
        { 4, "LeftArmColor" }, { 5, "RightLegColor" }, { 6, "LeftLegColor" },
    };

    public int Head { get; set; }
    public int Torso { get; set; }
    public int RightArm { get; set; }
    public int LeftArm { get; set; }
    public int RightLeg { get; set; }
    public int LeftLeg { get; set; }
}
