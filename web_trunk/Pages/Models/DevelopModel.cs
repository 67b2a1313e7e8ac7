/*
 * Builds the page's authentication model from the session cookie on each GET request.
 */
namespace web_trunk.Pages.Models;

public class DevelopModel : PageModel
{
    public AuthenticationModel AuthModel;
    public void OnGet()
    {
        AuthModel = new AuthenticationModel();
        AuthModel.Setup(Request.Cookies[".ROBLOSECURITY"] ?? "");
    }
}
