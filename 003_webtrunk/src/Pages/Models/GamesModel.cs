namespace web_trunk.Pages.Models;

public class GamesModel : PageModel
{
    public AuthenticationModel AuthModel;
    public void OnGet()
    {
    }
}
