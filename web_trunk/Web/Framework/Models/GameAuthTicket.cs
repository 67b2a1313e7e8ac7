namespace web_trunk.Web.Framework.Models;

public class GameAuthTicket
{
    public long userId { get; set; }
    public string ticket { get; set; }
}
