/*
 * Handles user signup and lookup under /api/v1/users. Signup checks the invite key, password
 * length and username rules, and inserts the user. It then marks the invite key used, sets the
 * session cookie and returns the new id. The username check also consults an in-memory list of
 * names that are mid-signup. Other endpoints return public user info by id, and a captcha endpoint
 * that reports success.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http.HttpResults;
using web_trunk.Web.Framework.Repositories;
using Microsoft.VisualBasic;
using NpgsqlTypes;
using System.Threading.Tasks;
using Npgsql;
using web_trunk.Web.Framework.Website;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication;
using web_trunk.Web.Framework.Models;

namespace web_trunk.Web.Framework.Website.web_trunk.Web.Framework;

[ApiController]
[Route("/api/v1/users")]
public partial class SignupFramework : ControllerBase
{
    /// <summary>
    /// Holds lower-cased usernames for signups in progress. Signup adds to it after validation and
    /// removes the name once signup completes, and IsUsernameValid rejects any name found here.
    /// </summary>
    public List<string> usernamesBeingCreatedCurrently = new();

    [HttpGet("checkifinvalidusernameforsignup")]
    public IActionResult IsUsernameValid(string username)
    {
        var user = UserRepository.GetUser(username);

        if (user is not null) return Problem("Username has already been taken");
        // The in-progress list is compared with the lower-cased name, so "Bob" and "bob" collide
        // here.
        if (usernamesBeingCreatedCurrently.Contains(username.ToLower())) return Problem("Username is already being created at this moment");

        return Ok();
    }

    [HttpGet("{userId:long}")]
    public ActionResult<object> GetUserById(long userId)
    {
        // Ids of zero or below return 404 without a lookup. isBanned below is true only when the
        // account status is Terminated.
        if (userId <= 0)
            return NotFound();

        var user = UserRepository.GetUser(userId);
        if (user is null)
            return NotFound();

        return Ok(new
        {
            UserId = userId,
            Username = user.username,
            DisplayName = user.username,
            isBanned = WebsiteFeatures.GetAccountStatus(userId) == AccountStatus.Terminated,
        });
    }

    /// <summary>
    /// Returns 401 unless every check passes in order: the session cookie is present, the token is
    /// valid, a UserId claim exists, its value is above 0 and that user exists.
    /// </summary>
    [HttpGet("authenticated")]
    private ActionResult<object> GetAuthenticatedUser004()
    {
        var userCookie = Request.Cookies[".ROBLOSECURITY"];
        if (userCookie == null)
            return Unauthorized();

        if (!WebsiteFeatures.IsTokenValid(userCookie))
            return Unauthorized();

        var userIdClaim = User.Claims.FirstOrDefault(x => x.Type == "UserId");

        if (userIdClaim == null)
            return Unauthorized();

        long userId = long.Parse(userIdClaim.Value);

        if (userId <= 0)
            return Unauthorized();

        var user = UserRepository.GetUser(userId);
        if (user is null)
            return Unauthorized();

        return Ok(new
        {
            id = userId,
            name = user.username,
            displayName = user.username,
        });
    }

    [HttpPost("signup")]
    public async Task<IActionResult> Signup([FromForm] string username, [FromForm] string password, [FromForm] string invitekey, [FromForm] int gender = 1)
    {
        // The hash is computed first but is used only in the INSERT, after all checks have passed.
        var hashedPassword = HashFramework.Hash(password);

        if (!await InviteKeyFramework.IsInviteKeyValid(invitekey))
            return Problem("Invalid InviteKey");

        if (password.Length < 8)
            return Problem("Password length is too short");

        if (password.Length > 128)
            return Problem("Password length is too long");
        
        // IsUsernameValid is called directly and gives OkResult only when the name is neither
        // taken nor mid-signup. Any Problem from it is reported with this generic message.
        if (this.IsUsernameValid(username) is not OkResult)
            return Problem("Username is not valid");
        // Obviously if the user changes their username during signup it will fail but this is a stop gap.
        usernamesBeingCreatedCurrently.Add(username.ToLower());

        // The checks inside are skipped when the name contains '-' or starts with a digit, and
        // also does not end in '-' or '_'. For example, "abc" enters and fails for having no
        // digits, while "a-b" and "1abc" skip the block. Inside, the name must have a digit, no
        // spaces and an ASCII letter (A-Z is 65-90, a-z is 97-122).
        if (!((username.Contains("-") || char.IsNumber(username[0])) && 
            username[username.Length - 1] != '-' 
            && username[username.Length - 1] != '_'))
        {
            if (!username.Any(char.IsNumber))
                return Problem("Username contains no numbers");

            if (username.Contains(" "))
                        return Problem("Username contains spaces");

            if (!username.Any(c => (c >= 65 && c <= 90) || (c >= 97 && c <= 122)))
                return Problem("Username contains no letters");
        }

        if (username.Contains("-") && username.Length <= 3) // that means there is space before - and -
        {
            if (username.Contains(" "))
                return Problem("Username contains spaces");

            if (!username.Any(c => (c >= 65 && c <= 90) || (c >= 97 && c <= 122)))
                return Problem("Username contains no letters");
        }

        NpgsqlConnection connection = DatabaseFramework.connection;

        using var command = connection.CreateCommand();

        command.Parameters.AddWithValue("username", username);
        command.Parameters.AddWithValue("password", hashedPassword);
        command.Parameters.AddWithValue("invitekey", invitekey);
        command.Parameters.AddWithValue("gender", gender);
        command.Parameters.AddWithValue("created", DateTime.Now);

        // A second uniqueness check against users. Any matching row aborts with "Username already
        // taken".
        command.CommandText = $@"SELECT id FROM users WHERE username LIKE :username";

        using var reader = command.ExecuteReader();
        
        if (reader.HasRows)
        {
            connection.Close();
            return Problem("Username already taken");
        }

        await reader.CloseAsync();

        command.CommandText = /*lang=sql*/ @"INSERT INTO users         
                (username, 
                passwordhash, 
                robux, 
                joindate,
                gender,
                description,
                status,
                theme,
                inviter)
            VALUES 
                (:username,
                :password,
                0,
                :created,
                :gender,
                'Hello! I am a new member of estradiol!',
                0,
                'Dark',
                :invitekey) RETURNING id";

        // RETURNING id gives the new user's id. The inviter column stores the invite key string,
        // not a user id.
        object? userid = command.ExecuteScalar();

        command.Parameters.Clear();

        // The old parameters are cleared and then replaced with explicitly typed ones for the
        // UPDATE that consumes the key.
        command.Parameters.AddRange(new[] {new NpgsqlParameter{ParameterName = "invitekey", Value = invitekey,NpgsqlDbType = NpgsqlDbType.Varchar}, new NpgsqlParameter{ParameterName = "userid", Value = userid,NpgsqlDbType = NpgsqlDbType.Integer}});

        command.CommandText = $@"UPDATE invitekeys SET used = true, usedby = :userid WHERE invitekeyuuid = :invitekey";

        await command.ExecuteNonQueryAsync();

        connection.Close();

        // Log the user in with the .ROBLOSECURITY cookie
        WebsiteFeatures.SetCookie(HttpContext, ".ROBLOSECURITY", WebsiteFeatures.GetCookieForUserId(Convert.ToInt64(userid)), new CookieOptions
        {
            Expires = DateTimeOffset.Now.AddDays(1),
            HttpOnly = true,
            Secure = true,
            IsEssential = true,
            SameSite = SameSiteMode.None,
        });

        Console.WriteLine(string.Join(", ", usernamesBeingCreatedCurrently));

        // The name is removed only after every step above has completed.
        usernamesBeingCreatedCurrently.Remove(username.ToLower());

        return Ok(new
        {
            userId = (long) userid
        });
    }


    /// <summary>
    /// The antiforgery attribute validates the request token first. The action never reads response
    /// and always reports success.
    /// </summary>
    [ValidateAntiForgeryToken]
    [HttpPost("validate")]
    public ActionResult<object> ValidateCaptcha([FromForm] string response)
    {
        return Ok(new
        {
            success = true
        });
    }
}
