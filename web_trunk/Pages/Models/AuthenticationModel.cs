using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.VisualBasic;
using System;
using web_trunk.Services.Internal;
using web_trunk.Web.Framework.Roblox;

namespace web_trunk.Pages.Models
{
    public partial class AuthenticationModel : PageModel
    {
        // simple props
        public string username { get; set; }
        public long userId { get; set; }
        public long? CurrentRobux { get; set; }

        public bool bIsAuthenticated { get; set; } = false;

        public string ThumbnailImageUrl { get; set; }

        public string HeadshotImageUrl { get; set; }


        // returns if the cookie exists.
        public bool Setup(string userCookie)
        {
            // login
            UserData Account = UserService.TakeUser(userCookie);

            CurrentRobux = EconomyFramework.GetRobuxFromUserCookie(userCookie);

            // login failed, or if another case scenario exists, the user will not be logged in.
            if (Account == null)
            {
                return false;
            }

            username = Account.username;
            userId = Account.id;
            bIsAuthenticated = true;
            ThumbnailImageUrl = $"{Web.Settings.BaseUrl}/Thumbs/Asset.ashx?userId={userId}";
            HeadshotImageUrl = $"{Web.Settings.BaseUrl}/Thumbs/Avatar.ashx?x=150&y=150&userId={userId}";

            return true;
        }

        // login to unified using a auth token that the user has
        private IActionResult OnGet002()
        {
            var Token = HttpContext.Request.Query["Token"].ToString();
            var ReturnUrl = HttpContext.Request.Query["ReturnUrl"].ToString();

            try
            {
                LoginController.LoginWithToken(Token);
                return new OkObjectResult(new LoginReturnJSON(Success: true, ReturnUrl: ReturnUrl));
            } catch(Exception)
            {
                return StatusCode(401, new ProblemDetails { Detail = "Invalid Token specified", Status = 401 });
            }
        }
    }
}
