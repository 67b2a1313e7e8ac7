using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace web_trunk.Pages.Models;

public class IndexModel : PageModel
{
    public IActionResult OnGet()
    {
        return new RedirectResult("/home");
    }
}
