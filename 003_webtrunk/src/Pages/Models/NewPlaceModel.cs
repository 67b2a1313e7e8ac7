namespace web_trunk.Pages.Models;

public class NewPlaceModel : PageModel
{
    public AuthenticationModel AuthModel;
    public void OnGet()
    {
    }
}
