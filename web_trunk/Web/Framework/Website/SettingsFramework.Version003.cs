/*
 * Serves the account settings pages for the signed-in user: a fixed menu of settings groups,
 * reading and updating the profile description in user_profiles, and changing the password. The
 * description routes check login first and then take the user id from the auth cookie. The
 * password change checks the current password with HashFramework.Verify and stores a freshly
 * salted HashFramework.Hash of the new one.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Dapper;
using web_trunk.Web.Framework.Logging;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Services;

namespace web_trunk.Web.Framework.Website
{
    // SETTINGS: http://ip:port/account/settings
    // PROFILE: http://ip:port/users/settings/themes/profile
    public partial class SettingsFramework
    {

        [HttpGet("account/settings/settings-groups")]
        private List<object> SettingsGroups003()
        {
            // The menu is fixed and the same for every caller. An unnamed first group holds
            // General, Inventory Privacy and Billing, and an Account Management group holds only
            // Redeem code. Each icon is typed as an Asset.
            return new List<object>()
            {
                new
                {
                    GroupName = "",
                    SettingsList = new ArraySegment<object>(new object[]
                    {
                        new
                        {
                            Name = "General",
                            IsVisible = true,
                            Type = "General",
                            Icon = new
                            {
                                Name = "general",
                                Type = "Asset"
                            }
                        },
                        new
                        {
                            Name = "Inventory Privacy",
                            IsVisible = true,
                            Type = "Privacy",
                            Icon = new
                            {
                                Name = "invPriv",
                                Type = "Asset"
                            }
                        },
                        new
                        {
                            Name = "Billing",
                            IsVisible = true,
                            Type = "Billing",
                            Icon = new
                            {
                                Name ="billing",
                                Type = "Asset"
                            }

                        }

                    })
                },
                new
                {
                    GroupName = "Account Management",
                    SettingsList = new ArraySegment<object>(new object[]
                    {
                        new
                        {
                            Name = "Redeem code",
                            IsVisible = true,
                            Type = "Redeem",
                            Icon = new
                            {
                                Name = "code",
                                Type = "Asset"
                            }

                        }
                    })
                }
            };
        }

        [HttpGet("account/settings/description")]
        private async Task<object> GetAuthedUserDescription003()
        {
            if (UserFramework.IsLoggedIn(Request) == false)
                return UserFramework.ReturnErrorCodeStatus();

            long userId = (long)UserFramework.GetUserIdFromCookie(Request.Cookies[UserIdentifiableSettings.RobloxAuthCookieName]);
            // Returns the query rows themselves, not a single string. Because of the inner join, a
            // user with no user_profiles row gets an empty sequence.
            return await DatabaseFramework.connection.QueryAsync("SELECT r.description FROM users as u INNER JOIN user_profiles as r on u.userid = r.userid WHERE u.userid = @userId", new Dictionary<string, dynamic>() { { "userId", userId } });
        }

        [HttpPost("account/settings/description")]
        private async Task<object> UpdateDescription003([FromForm] string Description = "")
        {
            if (UserFramework.IsLoggedIn(Request) == false)
                return UserFramework.ReturnErrorCodeStatus();

            long userId = (long)UserFramework.GetUserIdFromCookie(Request.Cookies[UserIdentifiableSettings.RobloxAuthCookieName]);
            // A null description is stored as an empty string. RETURNING userid lets the row count
            // show whether a profile row existed.
            IEnumerable<dynamic> updated = await DatabaseFramework.connection.QueryAsync("UPDATE user_profiles set description = @description where userid = @userId RETURNING userid", new Dictionary<string, dynamic>() { { "description", Description ?? "" }, { "userId", userId } });
            // One updated row answers with the posted text; when no profile row exists, the answer
            // is null.
            if (updated.Count() == 1)
                return Description;
            return null;
        }

        [HttpPost("v2/user/passwords/change")]
        private async Task<IActionResult> ChangePassword003([FromForm] string currentPassword, string newPassword)
        {


            string CurrentUserPassword = "";

            long UserID = (long)UserFramework.GetUserIdFromCookie(Request.Cookies[UserIdentifiableSettings.RobloxAuthCookieName]);


            Log.Verbose($"UserID {UserID}");

            // With no users row, FirstOrDefault is null and reading password throws.
            IEnumerable<dynamic> data = await DatabaseFramework.connection.QueryAsync("SELECT password FROM PUBLIC.users WHERE userid=@userId", new Dictionary<string, dynamic>() { { "userId", UserID } });

            CurrentUserPassword = data.FirstOrDefault().password;


            // Verify also returns false for a null submitted password or a stored value not in
            // salt:hash form.
            if (HashFramework.Verify(CurrentUserPassword, currentPassword) == true)
            {
                // if current password is correct

                Log.Verbose($"Current password correct");

                // update password

                IEnumerable<dynamic> updated = await DatabaseFramework.connection.QueryAsync("UPDATE users SET password=@password WHERE userid=@userId RETURNING userid", new Dictionary<string, dynamic>() { { "password", HashFramework.Hash(newPassword) }, { "userId", UserID } });
                // Hash makes a new salt, so the stored string changes even when the new password
                // equals the old one. A single updated row means success and answers 200 with no
                // body.
                if(updated.Count() == 1)
                {
                    // if the query is successful
                    return Ok(value: null);
                }
                else
                {
                    // if the query fails
                    Log.Information($"Failed change password attempt <password-incorrect> for account userid {UserID} from {ContextService.ConnectingIP}");
                    // Setting the status code before returning JsonResult sends the error body
                    // with status 400.
                    Response.StatusCode = 400;
                    return new JsonResult(new {
                        reason = "Error while changing password"
                           
                    });
                }



            }
            else
            {

                Log.Verbose($"uh oh");

                Log.Information($"Failed change password attempt <password-incorrect> for account userid {UserID} from {ContextService.ConnectingIP}");
                // A wrong current password answers 400 with a reason and an error object whose
                // code is the fixed string "12345".
                Response.StatusCode = 400;
                return new JsonResult(new { // password id incorrect
                    reason = "Incorrect password",
                    error = new
                    {
                        code = "12345",
                        message = "Password for player not valid or incorrect"
                    }
                });
            }
        }
    }

}
