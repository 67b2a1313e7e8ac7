/*
 * Catalog page partial whose OnGet002 fills AuthModel from the session cookie and ignores whether
 * Setup succeeded.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.Extensions.Options;
using web_trunk.Services.Internal;

namespace web_trunk.Pages.Models;

public partial class CatalogModel : PageModel
{
    public AuthenticationModel AuthModel = new AuthenticationModel();

    private void OnGet002()
    {
        AuthModel.Setup(this.Request.Cookies[AuthenticationService.Roblosecurity]);
    }
}
