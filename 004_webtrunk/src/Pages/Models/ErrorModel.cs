using Microsoft.AspNetCore.Authentication.Cookies;
using web_trunk.Framework.Rendering;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace web_trunk.Pages.Models;

public class ErrorModel : PageModel
{
        // just returns this code
        public static readonly long[] whitelistedStatusCodes =
        {
            404
        };
        
        public AuthenticationModel AuthModel;

        public long error_code { get; set; }
        public string error_title { get; set; }
        public string error_message { get; set; }
        public string error_image { get; set; }
        
        public void OnGet(long code)
        {
            if (code == 405)
            {
                error_title = "Resource Not Found";
                error_message = "The requested resource could not be found.";

                error_image = "/assets/images/PlaceHolder/404.png";

                return;
            }

            /* try to catch it from forbidden status */
            SessionHandler.TryAuthenticateSession(Request, Response, new SingleSignOnOptions
            {
                cachedRequest = true
            });

            AuthModel = new AuthenticationModel();
            AuthModel.Setup(Request.Cookies[SessionHandler.IdentityName]);
                
                
            error_code = code;

            switch (code)
            {
                case 403:
                    error_message = "You must be logged in to be able to view this page.";
                    break;
                case 404:
                    error_title = "Resource Not Found";
                    error_message = "The requested resource could not be found.";

                    error_image = "/assets/images/PlaceHolder/404.png";
                    break;
            }
        }
}
