using System.Xml.Linq;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Services;

// a player's character and account state, as the avatar pages and the accounts store them
public static class PlayerStatus
{
    // the BodyColors the game loads onto the player's character (AvatarFramework's colours)
    public static async Task<XElement> GetBodyColoursAsync(long userId)
    {
        var colors = await AvatarFramework.GetPlayerBodyColors(userId);
        return new XElement("roblox", new XAttribute("version", 4),
            new XElement("External", "null"), new XElement("External", "nil"),
            new XElement("Item", new XAttribute("class", "BodyColors"),
                new XElement("Properties",
                    Color("HeadColor", colors.headColorId),
                    Color("LeftArmColor", colors.leftArmColorId),
                    Color("LeftLegColor", colors.leftLegColorId),
                    new XElement("string", new XAttribute("name", "Name"), "Body Colors"),
                    Color("RightArmColor", colors.rightArmColorId),
                    Color("RightLegColor", colors.rightLegColorId),
                    Color("TorsoColor", colors.torsoColorId),
                    new XElement("bool", new XAttribute("name", "archivable"), "true"))));
    }

    private static XElement Color(string name, int brickColor) => new("int", new XAttribute("name", name), brickColor);

    public static Task<long[]> GetWornAssetIdsAsync(long userId) => AvatarFramework.GetUserWearingAssets(userId);

    public static bool IsUserBanned(long userId) => UserFramework.GetUserAccountStatusInt(userId) >= (int)AccountStatus.Banned;
}
