namespace web_trunk.Web.Framework.Models;

// brick colours by name, each the brick colour number it stands for
public enum BrickColorId
{
    White = 1,
    Grey = 2,
    LightYellow = 3,
    Brick = 4,
    BrickYellow = 5,
    LightGreen = 6,
    LightReddishViolet = 9,
    BrightYellow = 24,
    DarkOrange = 38,
    LightViolet = 39,
    LightBlue = 45,
    MediumBlue = 102,
    BrightViolet = 104,
    LightOrange = 125,
    SandBlue = 135,
    SandYellow = 138,
    SandGreen = 151,
    SandRed = 153,
    Medium = 194,
    LightGray = 208,
    Sand = 224,
    ReallyRed = 1004,
    OliveGreen = 1008,
    NavyBlue = 1011,
    Camo = 1021
}
