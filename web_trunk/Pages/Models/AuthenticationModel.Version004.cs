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
        var sessionUserId = SessionHandler.GetUserIdFromSession(userCookie);
        
        if (sessionUserId == null)
            return false;

        userId = sessionUserId.Value;
        
        var robux = DbFunctions.FetchUserDataValue((long) sessionUserId, "robux");
        CurrentRobux = robux == null ? 0 : Convert.ToInt64(robux);

        if (CurrentRobux >= 1000000000)
            AbbreviatedRobux = Math.Floor((double) (CurrentRobux / 1000000000)) + "B+";
        else if (CurrentRobux >= 1000000)
            AbbreviatedRobux = Math.Floor((double) (CurrentRobux / 1000000)) + "M+";
        else if (CurrentRobux >= 1000)
            AbbreviatedRobux = Math.Floor((double) (CurrentRobux / 1000)) + "K+";
        else
            AbbreviatedRobux = CurrentRobux.ToString();

        ThumbnailImageUrl = DbFunctions.FetchUserDataValue(sessionUserId.Value, "thumbnailImageUrl") as string;
        HeadshotImageUrl = DbFunctions.FetchUserDataValue(sessionUserId.Value, "headshotImageUrl") as string;
        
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
        
        var robux = userSession.Robux;
        CurrentRobux = robux == null ? 0 : robux;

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
