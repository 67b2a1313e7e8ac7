using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using web_trunk.Framework.Rendering;
using web_trunk.Web.Enums;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Roblox;

namespace web_trunk.Pages.Models;

public partial class AuthenticationModel
{

    // user data

    // cached, last updated user's auth info
    
    
    private bool Setup004(string userCookie)
    {
        var _userId = SessionHandler.GetUserIdFromSession(userCookie);
        
        if (_userId == null)
            return false;

        userId = _userId.Value;
        
        var c = DbFunctions.FetchUserDataValue((long) _userId, "robux");
        CurrentRobux = c == null ? 0 : Convert.ToInt64(c);

        if (CurrentRobux >= 1000000000)
            AbbreviatedRobux = Math.Floor((double) (CurrentRobux / 1000000000)) + "B+";
        else if (CurrentRobux >= 1000000)
            AbbreviatedRobux = Math.Floor((double) (CurrentRobux / 1000000)) + "M+";
        else if (CurrentRobux >= 1000)
            AbbreviatedRobux = Math.Floor((double) (CurrentRobux / 1000)) + "K+";
        else
            AbbreviatedRobux = CurrentRobux.ToString();

        ThumbnailImageUrl = DbFunctions.FetchUserDataValue(_userId.Value, "thumbnailImageUrl") as string;
        HeadshotImageUrl = DbFunctions.FetchUserDataValue(_userId.Value, "headshotImageUrl") as string;
        
        return true;
    }

    private IActionResult OnGet004()
    {
        // check if we got auth
        if (!SessionHandler.TryAuthenticateSession(Request, Response, new SingleSignOnOptions
            {
                cachedRequest = true,
                force = false
            }))
        {
            return null;
        }

        var userSession = SessionHandler.FetchSession(Request, Response);

        if (userSession == null)
            return null;

        var userId = userSession.UserID;
        
        var c = userSession.Robux;
        CurrentRobux = c == null ? 0 : c;

        if (CurrentRobux.Value >= 1000000000)
            AbbreviatedRobux = Math.Floor((double) (CurrentRobux.Value / 1000000000)) + "B+";
        else if (CurrentRobux.Value >= 1000000)
            AbbreviatedRobux = Math.Floor((double) (CurrentRobux.Value / 1000000)) + "M+";
        else if (CurrentRobux.Value >= 1000)
            AbbreviatedRobux = Math.Floor((double) (CurrentRobux.Value / 1000)) + "K+";
        else
            AbbreviatedRobux = CurrentRobux.ToString();
        
        ThumbnailImageUrl = DbFunctions.FetchUserDataValue(userId, "thumbnailImageUrl") as string;
        HeadshotImageUrl = DbFunctions.FetchUserDataValue(userId, "headshotImageUrl") as string;
        
        return null;
    }
}
