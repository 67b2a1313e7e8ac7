/*
 * Handles the account endpoints: username checks, lookups by id, the signed-in user, sign-up and a
 * captcha stub. Reads go through DatabaseFramework.connection with BasicSelect on SignupIndex.
 * Sign-up inserts a Users row and passes its new id on to AssetsService.SetupCharacter.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace rbx2017.Web.Framework;

[ApiController]
[Route("/api/v1/users")]
public class SignupController : ControllerBase
{
    /// <summary>
    /// A name fails when it contains any entry of FilteringController.Redacted or already has a
    /// SignupIndex row. Both failures reply {"error":"exists"}, and a valid name gets
    /// {"error":null}.
    /// </summary>
    [HttpGet("checkifinvalidusernameforsignup")]
    public IActionResult IsUsernameValid(string username)
    {
        using var database = DatabaseFramework.connection;

        bool IsValid = true;

        // string.Contains is ordinal and case-sensitive, so a listed word written in another case
        // passes this step.
        foreach (string s in FilteringController.Redacted) if (username.Contains(s)) IsValid = false;

        var check = database.BasicSelect<Models.SignupIndex>("username", $@"""username"" = @username", new Dictionary<string, object?>() { { "@username", username } });

        if (check.Count != 0) IsValid = false;

        return Content(JsonSerializer.Serialize(new
        {
            error = IsValid ? null: "exists"
        }));
    }

    [HttpGet("{userId:long}")]
    public ActionResult<object> GetUserById(long userId)
    {
        using var database = DatabaseFramework.connection;

        var user = database.BasicSelect<Models.SignupIndex>("*", $@"""userid"" = @id", new Dictionary<string, object?>() { { "@id", userId } });

        if (user.Count == 0)
            return NotFound();

        // Created is formatted from the server clock at request time.
        return new
        {
            Id = userId,
            Name = user.First().username,
            Description = "",
            Created = DateTimeOffset.Now.ToString(),
            ExternalAppDisplayName = user.First().username
        };
    }

    [HttpGet("authenticated")]
    public ActionResult<object> GetAuthenticatedUser()
    {
        // The Int64 pattern matches only a non-null id. Without a resolved user, all three fields
        // are empty strings.
        if (UserFramework.GetUserIdFromCookie(Request.Headers.Cookie) is Int64 authenticatedUserId)
        {
            return new {
                userId = authenticatedUserId,
                name = UserFramework.GetUsernameByUserId(authenticatedUserId),
                displayName = UserFramework.GetUsernameByUserId(authenticatedUserId),
            };
        }

        return new {
            userId = "",
            name = "",
            displayName = "", 
        };
    }

    [HttpPost("signup")]
    public async Task<IActionResult> CreateUser([FromForm] bool isEligibleForHideAdsAbTest, [FromForm] string username, [FromForm] string password, [FromForm] string birthday, [FromForm] int gender, [FromForm] string context)
    {
        using var database = DatabaseFramework.connection;

        // check if user exists

        var check = database.BasicSelect<Models.SignupIndex>("username", $@"""username"" = @username", new Dictionary<string, object?>() { { "@username", username } });

        // A taken name gets this JSON error with HTTP 200, and no row is inserted.
        if (check.Count != 0)
        {
            return Content(JsonSerializer.Serialize(new {
                userId = 0,
                errorMessage = "Username already exists",
                emailVerificationSent = false
            }));
        }

        // The password is stored as a BCrypt hash. SetupCharacter runs only after the insert
        // returns the new id, which is cast to long and passed with the working directory.
        await rbx2017.Services.AssetsService.SetupCharacter((long)await database.InsertAndReturnId("Users", new Dictionary<string, dynamic?>() {
            {"username", username},
            {"password", BCrypt.Net.BCrypt.HashPassword(password)},
            {"banReason", "none"},
            {"membership", 0},
            {"joinDate", DateTime.UtcNow},
            {"banned", false},
            {"bcOnlyAssets", false},
            {"fastlogin_lastip", "https://127.0.0.1"},
            {"fastlogin_lastupdated", DateTime.UtcNow},
            {"fastlogin_key", ""},
            {"isAdmin", false},
            {"lastTimeOnline", DateTime.UtcNow},
            {"coins", 699_999}
        }), Environment.CurrentDirectory);

        return Ok(null);
    }

    /// <summary>
    /// Returns an empty object. The anti-forgery filter rejects the post with 400 before the action
    /// runs when the token is missing or invalid.
    /// </summary>
    [ValidateAntiForgeryToken]
    [HttpPost("validate")]
    public ActionResult<object> ValidateCaptcha([FromForm] string response) =>
        new { };
}
