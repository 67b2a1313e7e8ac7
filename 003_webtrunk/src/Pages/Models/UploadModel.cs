using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models;

public class UploadModel : PageModel
{
    public AuthenticationModel AuthModel;
    public void OnGet()
    {
    }
}
