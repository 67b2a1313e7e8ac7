namespace web_trunk.Web.Framework.Website.web_trunk.Web.Framework;

public class LoginRequest
{
    public string username { get; set; }
    public string password { get; set; }
}
