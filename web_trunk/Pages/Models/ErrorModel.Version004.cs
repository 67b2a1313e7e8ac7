using Microsoft.AspNetCore.Authentication.Cookies;
using web_trunk.Framework.Rendering;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace web_trunk.Pages.Models;

public partial class ErrorModel
{
        // just returns this code
        private static readonly long[] whitelistedStatusCodes004 =
        {
            404
        };
        
        private void OnGet004(long code)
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
