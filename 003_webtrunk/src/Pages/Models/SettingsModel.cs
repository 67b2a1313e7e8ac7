namespace web_trunk.Pages.Models;

public class SettingsModel : PageModel
{
    public AuthenticationModel AuthModel;
    public void OnGet()
    {
    }
}
