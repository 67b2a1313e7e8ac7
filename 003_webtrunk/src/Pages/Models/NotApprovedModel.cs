namespace web_trunk.Pages.Models;

public class NotApprovedModel : PageModel
{
    public AuthenticationModel AuthModel;
    public void OnGet()
    {
    }
}
