using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace web_trunk.Web.Pages.Games;

public partial class UploadTest : PageModel
{

    public void OnGet()
    {
        
    }
}
