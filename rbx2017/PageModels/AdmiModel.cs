/*
 * Shows the admin page only to a signed-in user whose membership is set. The session cookie gives
 * the user id, and the Users row gives membership, username and id.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using rbx2017.Web.Framework;

namespace rbx2017.PageModels;

public class AdmiModel : PageModel
{
    public string? username { get; set; }
    public long userId { get; set; }

    public IActionResult OnGet()
    {   
        var UserID = UserFramework.GetUserIdFromCookie(Request.Headers.Cookie);

        if (UserID is null)
            return NotFound();

        var membership = UserFramework.GetUserMembership((long)UserID);

        // A missing membership or the value "0" hides the page behind a 404.
        if (membership is null || membership == "0")
            return NotFound();

        username = UserFramework.GetUsernameByUserId((long)UserID);
        userId = (long)UserID;

        return Page();
    }
}
