/*
 * Answers GET /api/v1/user/currency with the signed-in user's coins. It reads them from the Users
 * row whose id it finds through the session cookie.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;

namespace rbx2017.Web.Framework;

[ApiController]
[Route("/api/v1")]
public class EconomyFramework : ControllerBase
{
    [HttpGet("user/currency")]
    public async Task<object?> GetUserCurrency()
    {
        var UserID = UserFramework.GetUserIdFromCookie(Request.Headers.Cookie);

        // With its default code of 0, ReturnErrorCodeStatus returns null, so a request without a
        // session gets a null body.
        if (UserID is null)
            return UserFramework.ReturnErrorCodeStatus();
        
        var coins = CSharpSQL.SQL.Selecter.Build()
        .text(@"""{column}"" FROM ""{table}"" WHERE ""{src}"" = @userId")
        .column("coins")
        .table("Users")
        .compile("userid")
        .Result(new Models.ConnectionProviderArray().Connect(), r => r.GetInt64(0), ("@userId", UserID));

        // The coins value is reported under the name robux.
        return new
        {
          robux = coins
        };
    }
}
