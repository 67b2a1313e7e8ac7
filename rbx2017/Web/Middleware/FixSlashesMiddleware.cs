namespace rbx2017.Web.Middleware
{
    public class FixSlashesMiddleware
    {
    }
}
