using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace web_trunk.Pages.Models;

public partial class IndexModel
{
    private IActionResult OnGet004()
    {
        return new RedirectResult("/home");
    }
}
