using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using web_trunk.Framework.Rendering;

namespace web_trunk.Pages.Models;

public partial class CatalogModel
{
    public IActionResult OnGet()
    {    
        AuthModel = new AuthenticationModel();
        
        AuthModel.Setup(Request.Cookies[SessionHandler.IdentityName]);
        
        return Page();
    }
}
