namespace rbx2017.Models;

public class CookieResponse
{
    public string Cookie { get; set; }
}
