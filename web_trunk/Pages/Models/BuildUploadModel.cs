/*
 * Page model with an empty GET handler and a public AuthModel field.
 */
namespace web_trunk.Pages.Models;

public class BuildUploadModel : PageModel
{
    public AuthenticationModel AuthModel;
    public void OnGet()
    {
    }
}
