namespace web_trunk.Web.Framework.Models;

// where the friendship of two users stands
public class FriendshipPair
{
    public enum FriendStatus
    {
        Requested,
        Friends
    }
}
