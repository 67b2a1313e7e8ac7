namespace web_trunk;

// a user's row as the pages show it
public class UserData
{
    public long id { get; set; }
    public string username { get; set; }
    public string blurb { get; set; }
    public DateTime? creation_date { get; set; }
    public int rank { get; set; }
}
