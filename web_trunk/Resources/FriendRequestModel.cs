namespace web_trunk.Resources;

// the JSON body of the friend request calls (api/friends/...): the other user
public class FriendRequestModel
{
    public long targetUserID { get; set; }
}
