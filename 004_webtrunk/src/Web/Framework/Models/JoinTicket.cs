namespace web_trunk.Web.Framework.Models;

public class JoinTicket
{
    public string jobId { get; set; }
    public long userId { get; set; }
}
