namespace web_trunk.Pages.Models;

public class DevelopModel : PageModel
{
    public AuthenticationModel AuthModel;
    public void OnGet()
    {
    }
}
