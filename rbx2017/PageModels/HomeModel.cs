/*
 * Backs the home page with an empty handler, so the page renders as is.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Logging;
namespace rbx2017.PageModels;

public class HomeModel : PageModel
{
    public void OnGet()
    {
    }
}
