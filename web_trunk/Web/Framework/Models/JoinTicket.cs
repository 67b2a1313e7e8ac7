namespace web_trunk.Web.Framework.Models;

public class JoinTicket
{
    public string jobId { get; set; }
    public long userId { get; set; }

    // the join: its key, the place, and the player (id, name, the character they appear as, the visit it counts as)
    public string Ticket { get; set; }
    public long PlaceId { get; set; }
    public long UserId { get; set; }
    public string Username { get; set; }
    public string Character { get; set; }
    public long Visitor { get; set; }
    // the same as 003's join script reads it: the game server's job, the player, the place's creator
    public string CurrentJobId { get; set; }
    public string ClientName { get; set; }
    public long ClientId { get; set; }
    public long soldBy { get; set; }
}

