namespace web_trunk.Web.Framework.Models;

// users.status
public enum AccountStatus
{
    Ok = 0,
    Warned = 1,
    Banned = 2,
    Terminated = 3
}
