/*
 * Fills the error page's code, title, message and image from a requested status code. Codes that
 * fail the membership check are all reported as 404 with the 404 texts. Codes that pass keep their
 * number, and every such code other than 404 gets the NotFound texts.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Npgsql;
using System;
using System.Linq;
using web_trunk.Services.Internal;
using web_trunk.Web.Framework.Models;

namespace web_trunk.Pages.Models;

public partial class ErrorModel : PageModel
{
    /// <summary>
    /// Six status codes, held as long to match the type of the code parameter.
    /// </summary>
    private static readonly long[] whitelistedStatusCodes002 = { 404, 401, 403, 400, 200, 500 };


    public AuthenticationModel AuthModel = new AuthenticationModel();

    public long error_code { get; set; }

    public string error_title { get; set; }

    public string error_message { get; set; }

    public string error_image { get; set; }


    private void OnGet002(long code)
    {
        // Membership is checked against whitelistedStatusCodes as named here.
        if (whitelistedStatusCodes.Contains(code))
        {
            error_code = code;

            // 404 -> ErrorService.IconErrorCode404
            switch (code)
            {
                case 404:
                    error_title = ErrorService.HeaderErrorCode404;
                    error_message = ErrorService.HeroMessageErrorCode404;
                    error_image = ErrorService.IconErrorCode404;
                    break;
                // Covers every accepted code except 404. Example: 500 keeps error_code 500 but
                // shows the NotFound title, message and icon.
                default:
                    error_title = ErrorService.HeaderErrorCodeNotFound;
                    error_message = ErrorService.HeroMessageErrorCodeNotFound;
                    error_image = ErrorService.IconErrorCodeNotFound;
                    break;
            }

        }
        else
        {

            // Any rejected code is rewritten, e.g. 418 becomes 404 with the 404 texts.
            error_code = 404;
            error_title = ErrorService.HeaderErrorCode404;
            error_message = ErrorService.HeroMessageErrorCode404;
            error_image = ErrorService.IconErrorCode404;
        }
    }
}
