namespace web_trunk.Web.Framework.Models;

// whether the requesting player follows each of the users asked about
public class MultiFollowingResponse
{
    public List<FollowingResponse> followings { get; set; }
}

public class FollowingResponse
{
    public long userId { get; set; }
    public bool isFollowing { get; set; }
}
