/*
 * Serves account settings: a fixed list of settings groups, the user's profile description, and
 * password changes. The description and password actions find the user through the session cookie.
 * Reads and writes go through DatabaseManager or SQL on DatabaseFramework.connection.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Npgsql;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Framework.Website;

public partial class SettingsFramework : ControllerBase
{
    /// <summary>
    /// Built fresh on each request from literals only, so every caller gets the same five groups.
    /// The order is account information, security, parental controls, theme and sound, and email.
    /// </summary>
    [HttpGet("account/settings/settings-groups")]
    public List<dynamic> SettingsGroups()
    {
        var groups = new List<dynamic>();

        // Entries with setting_type 0 carry only a name and a url.
        dynamic accountInfo = new
        {
            name = "Account Information",
            icon = "account",
            settings = new[]
            {
                new
                {
                    name = "Name",
                    setting_type = 0,
                    url = "/account/settings/name"
                },
                new
                {
                    name = "Username",
                    setting_type = 0,
                    url = "/account/settings/username"
                },
                new
                {
                    name = "Password",
                    setting_type = 0,
                    url = "/account/settings/password"
                },
                new
                {
                    name = "Email",
                    setting_type = 0,
                    url = "/account/settings/email"
                },
                new
                {
                    name = "Confirm Email Address",
                    setting_type = 0,
                    url = "/account/settings/email/confirm"
                }
            }
        };

        dynamic security = new
        {
            name = "Security",
            icon = "authenticator",
            settings = new[]
            {
                new
                {
                    name = "Security Questions and Authenticator App",
                    setting_type = 0,
                    url = "/Account/Settings/Security/"
                },
                new
                {
                    name = "Phone",
                    setting_type = 0,
                    url = "/Account/Settings/Phone"
                },
            }
        };

        dynamic parental = new
        {
            name = "Parental Controls",
            icon = "lock",
            settings = new[]
            {
                new
                {
                    name = "Blocking Settings",
                    setting_type = 0,
                    url = "/Parent/AccountSetup"
                },
                new
                {
                    name = "Spending Limits",
                    setting_type = 0,
                    url = "/Parent/AccountSetup/#!/SpendControls"
                }
            }
        };

        // object[] is needed because the entries differ in shape, and new[] can't infer one type
        // for differing anonymous types. setting_type 2 entries add name_offset, theme_title and
        // theme_dic_url, type 3 adds enabled, and type 4 has only a name.
        dynamic theme = new
        {
            name = "Theme and Sound Settings",
            icon = "gear",
            settings = new object[]
            {
                new
                {
                    name = "Enable Light Theme",
                    setting_type = 2,
                    name_offset = 120,
                    theme_title = "Experience roblox with a lighter look.",
                    theme_dic_url = "/account/settings/theme"
                },
                new
                {
                    name = "Enable Custom Chat Colors",
                    setting_type = 2,
                    name_offset = 130,
                    theme_title = "Send all your hart in one color",
                    theme_dic_url = "/account/settings/theme"
                },
                new
                {
                    name = "Enable Background Image",
                    setting_type = 2,
                    name_offset = 130,
                    theme_title = "",
                    theme_dic_url = "/account/settings/theme"
                },
                new
                {
                    name = "Enable New Interface",
                    setting_type = 2,
                    name_offset = 150,
                    theme_title = "Our new home has a lot to love.",
                    theme_dic_url = "/account/settings/theme"
                },
                new
                {
                    name = "In-Game Music",
                    setting_type = 4
                },
                new
                {
                    name = "Handle Roblox.ExperienceChat.Client.Sound",
                    setting_type = 3,
                    
                    enabled = false
                },
            }
        };

        // object[] for the same reason: type 3 switches are mixed with one type 0 link.
        dynamic email = new
        {
            name = "Email Notifications",
            icon = "email",
            settings = new object[]
            {
                new
                {
                    name = "Security Notifications",
                    setting_type = 3,
                    
                    enabled = true
                },
                new
                {
                    name = "Notifications from Roblox",
                    setting_type = 3,
                    
                    enabled = false
                },
                new
                {
                    name = "Opt-in to partner email",
                    setting_type = 3,
                    
                    enabled = false
                },
                new
                {
                    name = "Opt-in to research emails",
                    setting_type = 3,
                    
                    enabled = false
                },
                new
                {
                    name = "Opt-in to limited emails",
                    setting_type = 3,
                    
                    enabled = false
                },
                new
                {
                    name = "Unsubscribe from all Roblox communications",
                    setting_type = 0,
                    url = "/account/settings/?e=follow"
                }
            }
        };

        // Adding the groups in this order fixes the order the client receives them in.
        groups.AddRange(new[] { accountInfo, security, parental, theme, email });

        return groups;
    }

    [HttpGet("account/settings/description")]
    public async Task<dynamic> GetAuthedUserDescription()
    {
        // GetUserIdFromCookie returns a long for a valid session, otherwise an ErrorResponse, and
        // that value goes to GetAtId as is. A null lookup result becomes an empty string.
        var uid = UserFramework.GetUserIdFromCookie(Request.Cookies[".ROBLOSECURITY"]);
        return await DatabaseManager.GetAtId(uid, "Description") ?? string.Empty;
    }

    [HttpPost("account/settings/description")]
    public async Task<dynamic> UpdateDescription([FromForm] string Description)
    {
        // Truncation comes before the check. A 1200-character text keeps its first 1000
        // characters.
        if (Description.Length > 1000)
            Description = Description.Substring(0, 1000);

        // Any '<' refuses the update with a msg JSON body, not an error status.
        if (Description.Any(c => c == '<'))
            return new JsonResult(new { msg = "HTML is not allowed!" });

        var uid = UserFramework.GetUserIdFromCookie(Request.Cookies[".ROBLOSECURITY"]);

        await DatabaseManager.UpdateColumnAtId(uid, "Description", Description);
        return new { success = true };
    }

    /// <summary>
    /// The values bound from the form are replaced by the currentPassword and newPassword fields of
    /// the JSON body. The steps are: login check, body parse, session id lookup, stored hash read,
    /// check of the current password, then the new hash is written.
    /// </summary>
    [HttpPost("v2/user/passwords/change")]
    public async Task<IActionResult> ChangePassword([FromForm] string currentPassword, string newPassword)
    {
        if (!UserFramework.IsLoggedIn(Request))
            return Unauthorized();
        
        var r = new StreamReader(HttpContext.Request.Body);
        var requestBody = await r.ReadToEndAsync();
        var jsonBody = JsonConvert.DeserializeObject<dynamic>(requestBody);
        
        currentPassword = jsonBody.currentPassword;
        newPassword = jsonBody.newPassword;
        
        // A missing field gives 400 with error code 4.
        if (currentPassword == null || newPassword == null)
            return BadRequest(new
            {
                errors = new []{ new
                {
                    code = 4
                }}
            });
        
        var uid = UserFramework.GetUserIdFromCookie(Request.Cookies[".ROBLOSECURITY"]);

        if (!(uid > 0))
            return Unauthorized();

        using var passwordSql =
            new NpgsqlCommand("SELECT PasswordHash FROM Users WHERE Id=@id", DatabaseFramework.connection);
        passwordSql.Parameters.AddWithValue("id", uid);
        using var passwordReader = passwordSql.ExecuteReader();
        passwordReader.Read();

        var newPwd = HashFramework.Hash(newPassword);

        // The stored hash is passed first and the candidate second. A wrong password returns JSON
        // with err under the default 200 status.
        if (!HashFramework.Verify(passwordReader.GetString(0), currentPassword))
            return new JsonResult(new { err = "Bad Password" });

        using var updateSql = new NpgsqlCommand("UPDATE Users SET PasswordHash=@pass WHERE Id=@id",
            DatabaseFramework.connection);
        updateSql.Parameters.AddWithValue("pass", newPwd);
        updateSql.Parameters.AddWithValue("id", uid);
        updateSql.ExecuteNonQuery();
        // Success answers with an empty body.
        return Content(string.Empty);
    }
}
