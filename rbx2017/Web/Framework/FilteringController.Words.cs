namespace rbx2017.Web.Framework;

public partial class FilteringController
{
    // Words no username may hold.
    public static readonly string[] Redacted = { "fuck", "shit", "bitch", "cunt", "nigger", "faggot", "retard" };
}
