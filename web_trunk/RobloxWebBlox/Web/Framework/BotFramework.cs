namespace RobloxWebBlox.Web.Framework;

// the bot accounts that are online now (user ids), that 003's FriendFramework pairs new users with
public static class BotFramework
{
    public static List<long> ActiveBotIds { get; } = new();
}
