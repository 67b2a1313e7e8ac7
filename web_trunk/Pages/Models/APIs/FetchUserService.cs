global using APIServices = web_trunk.Pages.Models.APIs;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Roblox;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models.APIs;

// a user's avatar and membership as the pages show them (APIServices.FetchUserService), read through AvatarFramework
public static class FetchUserService
{
    // the ids of the assets the user wears (a user without an avatar yet gets the starting one)
    public static async Task<long[]> FetchBodyAssets(long userId)
    {
        AvatarFramework.GetPlayerAvatarType(userId);
        return await AvatarFramework.GetUserWearingAssets(userId);
    }

    // the user's body colours as hexadecimal RGB (RRGGBB)
    public static async Task<BodyHexColors> FetchBodyColors(long userId)
    {
        AvatarFramework.GetPlayerAvatarType(userId);
        var colors = await AvatarFramework.GetPlayerBodyColors(userId);
        return new BodyHexColors
        {
            headColor = Hex(colors.HeadColor),
            leftArmColor = Hex(colors.LeftArmColor),
            leftLegColor = Hex(colors.LeftLegColor),
            rightArmColor = Hex(colors.RightArmColor),
            rightLegColor = Hex(colors.RightLegColor),
            torsoColor = Hex(colors.TorsoColor)
        };
    }

    // a brick colour number's RGB from the colour table (datastore/brickcolors.json), else from the conversion table
    private static string Hex(int brickColor)
    {
        var rgb = BodyColorModel.Colors.FirstOrDefault(c => c.Number == brickColor)?.RGBValue;
        if (rgb == null)
        {
            dynamic converted = BrickColorConversionFramework.ConvertBrickColorIdToRgb(brickColor);
            rgb = new int[] { converted.r, converted.g, converted.b };
        }
        return BrickColorConversionFramework.ConvertRgbToHex(rgb);
    }

    // the badge of the user's Builders Club membership for the side menu; empty without one
    public static string GetMembershipHtml(long userId)
    {
        string badge = (MembershipType)UserFramework.GetUserMembershipInt(userId) switch
        {
            MembershipType.BuildersClub or MembershipType.OutrageousBuildersClub => "Builders",
            MembershipType.TurboBuildersClub => "Member",
            _ => null
        };
        return badge == null ? string.Empty
            : $"<li><div class=\"rbx-menu-item\" style=\"margin:auto; background-image: url('/assets/images/RightRail/RightNavStateEndorsement_{badge}.png')\"></div></li>";
    }

    public class BodyHexColors
    {
        public string headColor { get; set; }
        public string leftArmColor { get; set; }
        public string leftLegColor { get; set; }
        public string rightArmColor { get; set; }
        public string rightLegColor { get; set; }
        public string torsoColor { get; set; }
    }
}
