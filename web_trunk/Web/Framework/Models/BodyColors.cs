namespace web_trunk.Web.Framework.Models;

public class BodyColors
{
    public int HeadColor { get; set; }
    public int LeftArmColor { get; set; }
    public int LeftLegColor { get; set; }
    public int RightArmColor { get; set; }
    public int RightLegColor { get; set; }
    public int TorsoColor { get; set; }

    // the same brick colour numbers under the names the avatar framework uses
    public int headColorId { get => HeadColor; set => HeadColor = value; }
    public int leftArmColorId { get => LeftArmColor; set => LeftArmColor = value; }
    public int leftLegColorId { get => LeftLegColor; set => LeftLegColor = value; }
    public int rightArmColorId { get => RightArmColor; set => RightArmColor = value; }
    public int rightLegColorId { get => RightLegColor; set => RightLegColor = value; }
    public int torsoColorId { get => TorsoColor; set => TorsoColor = value; }

    public BodyColors()
    {
    }

    // the colours named in colors (HeadColor, LeftArmColor, ... in any case); a part not named there keeps defaults' colour
    public BodyColors(Dictionary<string, dynamic> colors, BodyColors defaults)
    {
        var named = new Dictionary<string, dynamic>(colors, StringComparer.OrdinalIgnoreCase);
        int Part(string name, int fallback) => named.TryGetValue(name, out var value) ? Convert.ToInt32(value) : fallback;
        HeadColor = Part(nameof(HeadColor), defaults?.HeadColor ?? 0);
        LeftArmColor = Part(nameof(LeftArmColor), defaults?.LeftArmColor ?? 0);
        LeftLegColor = Part(nameof(LeftLegColor), defaults?.LeftLegColor ?? 0);
        RightArmColor = Part(nameof(RightArmColor), defaults?.RightArmColor ?? 0);
        RightLegColor = Part(nameof(RightLegColor), defaults?.RightLegColor ?? 0);
        TorsoColor = Part(nameof(TorsoColor), defaults?.TorsoColor ?? 0);
    }
}
