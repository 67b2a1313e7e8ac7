using Microsoft.AspNetCore.Mvc.RazorPages;
using web_trunk.Framework.Rendering;

namespace web_trunk.Pages.Models;

public partial class NotApprovedModel : PageModel
{
    public AuthenticationModel AuthModel;
    
    public void OnGet()
    {
        AuthModel = new AuthenticationModel();
        
        AuthModel.Setup(Request.Cookies[SessionHandler.IdentityName]);
    }
}
