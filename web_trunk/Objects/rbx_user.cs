namespace web_trunk.Objects;

// a user as 002's frameworks read it: id, name and robux (users.robux)
public class rbx_user
{
    public long id { get; set; }
    public string username { get; set; }
    public long currency_robux { get; set; }
}
