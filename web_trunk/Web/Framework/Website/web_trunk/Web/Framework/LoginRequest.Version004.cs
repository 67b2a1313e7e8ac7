namespace web_trunk.Web.Framework.Website.web_trunk.Web.Framework;

public partial class LoginRequest
{
}
