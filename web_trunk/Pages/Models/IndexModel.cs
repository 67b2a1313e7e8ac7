using Microsoft.AspNetCore.Mvc.RazorPages;
using System;

using web_trunk.Web.Framework.Website;
using Microsoft.AspNetCore.Mvc;

namespace web_trunk.Pages.Models
{
    public partial class IndexModel : PageModel
    {
        public IActionResult OnGet()
        {
            var _hostUrl = Microsoft.AspNetCore.Http.Extensions.UriHelper.GetDisplayUrl(Request);
            var _urlObj = new Uri(_hostUrl);

            var subdomain = RequestFramework.GetSubDomain(_urlObj);

            if (subdomain == "api")
            {
                var apiObj = new ApiResponse<string>("OK");

                return new JsonResult(apiObj);
            }
            bool doesSessionExist = UserFramework.DoesSessionExist(Request.Cookies[".ROBLOSECURITY"] ?? "");

            if(doesSessionExist)
            {
                return Redirect("/home");
            }

            return Page();
        }
    }
}
