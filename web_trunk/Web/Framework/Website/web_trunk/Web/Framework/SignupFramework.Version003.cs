/*
 * Handles account endpoints. One checks whether a username is free to use, another returns a
 * user's columns by id, and another returns the profile of the signed-in user. Signup gates on an
 * invite key, creates the user, signs them in with a cookie, then equips a fixed asset and stores
 * the chosen gender. Every database call takes DatabaseFramework.connection into a using
 * declaration.
 */
using System.Data.Common;
using System;
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Website;
using System.Net;
using RobloxWebBlox.Web.Framework;
using Microsoft.AspNetCore.Antiforgery;
using System.Text.Encodings.Web;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using System.Text.Json;
namespace web_trunk.Web.Framework.Website.web_trunk.Web.Framework
{
    public partial class SignupFramework
    {

        /// <summary>
        /// Checks run in order. A username currently being created fails with originType
        /// UsernameCreationCollisionProtection. A name with any punctuation, a length outside 3 to
        /// 20, or only whitespace fails with Default. Otherwise the database is asked for an exact
        /// match. Examples: "ab" fails on length, and "john.doe" fails because '.' is punctuation.
        /// Rejections return an object body, while the final check returns a bare boolean.
        /// </summary>
        [HttpGet("checkifinvalidusernameforsignup")]
        private IActionResult IsUsernameValid003(string username)
        {
            if (usernamesBeingCreatedCurrently.Contains(username)) 
                return new JsonResult(new
                {
                    originType = "UsernameCreationCollisionProtection",
                    isValid = false
                });
            if(username.Any(char.IsPunctuation) || username.Length < 3 || username.Length > 20 || username.All(char.IsWhiteSpace))
                return new JsonResult(new
                {
                    originType = "Default",
                    isValid = false
                });
            using var database = DatabaseFramework.connection;
            using var command = new NpgsqlCommand("SELECT COUNT(*) FROM Users WHERE Username = @username", database);
            command.Parameters.AddWithValue("username", username);
            var usernameCount = (long)command.ExecuteScalar();
            return new OkObjectResult(usernameCount == 0); // true returns "username is valid". It makes more sense to send a 1.
        }

        [HttpGet("{userId:long}")]
        private ActionResult<dynamic> GetUserById003(long userId)
        {
            // Only ids above Settings.MaxId are rejected here.
            if (userId > Settings.MaxId) throw new ArgumentException("userId is not valid");
            using var database = DatabaseFramework.connection;
            using var command = new NpgsqlCommand("SELECT ID, Username FROM Users WHERE ID = @userId", database);
            command.Parameters.AddWithValue("userId", userId);
            var reader = command.ExecuteReader();
            while(reader.Read())
            {
                var user = new Dictionary<string, object>();
                // Each column is copied under the name the reader reports, and database NULLs
                // become null. An id with no row falls through and returns a null JSON body.
                for (var i = 0; i < reader.FieldCount; i++)
                    user[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                return new JsonResult(user);
            }
            return new JsonResult(null);
        }

        [HttpGet("authenticated")]
        private ActionResult<dynamic> GetAuthenticatedUser003()
        {
            // Uses the same first-claim check as the other handlers and returns a null body to
            // anyone not authorized.
            if (HttpContext.User.Claims.FirstOrDefault()?.Value.Equals("authorized", StringComparison.OrdinalIgnoreCase) != true) return new JsonResult(null);
            var user = UsersFramework.GetUserById(long.Parse(HttpContext.User.Claims.FirstOrDefault().Subject.Name));
            return new JsonResult(new {
                UserId = user.UserID,
                UserDisplayName = user.GetUserDisplayName(),
                user.Username,
                user.FirstName,
                user.LastName,
                user.AvatarType,
                user.AvatarColor,
                user.BodyColors,
                user.EquippedBackAccessory,
                user.EquippedFaceAccessory,
                user.EquippedFrontAccessory,
                user.EquippedHairAccessory,
                user.EquippedHatAccessory,
                user.EquippedLeftArmAccessory,
                user.EquippedLeftLegAccessory,
                user.EquippedRightArmAccessory,
                user.EquippedRightLegAccessory,
                user.EquippedShirtAccessory,
                user.EquippedPantsAccessory,
                user.EquippedTShirtAccessory,
                user.EquippedNeckAccessory,
                user.EquippedWaistAccessory,
                user.EquippedGearAccessory,
                user.EquippedSkinAccessory,
                user.IsBanned,
                user.LastOnline,
                user.OldForumId,
                user.Description,
                user.Title
            });
        }

        [HttpPost("signup")]
        private async Task<IActionResult>Signup003(
            [FromForm] string username,
            [FromForm] string password,
            [FromForm] string invitekey,
            [FromForm] int gender = 1
        )
        {
            // Signup is allowed only when invitekey equals Settings.RegistrationKey.
            if(invitekey != Settings.RegistrationKey)
                return new JsonResult(new
                {
                    success = false,
                    message = "invalid key"
                });
            await using var database = DatabaseFramework.connection;
            await using var command = new NpgsqlCommand("SELECT COUNT(*) FROM Users WHERE Username = @username", database);
            command.Parameters.AddWithValue("username", username);
            var usernameCount = (long)command.ExecuteScalar();
            // Any existing user with the same exact username stops signup before
            // UsersFramework.CreateUser runs.
            if (usernameCount != 0) return new JsonResult(new
            {
                success = false
            });
            var userId = UsersFramework.CreateUser(username, password);
            HttpContext.Response.StatusCode = (int)HttpStatusCode.NoContent;

            HttpContext.Request.Cookies.TryGetValue(".ROBLOSECURITY", out var token);
            // The request's session cookie value and the new user id are passed to
            // EncryptionFramework.VerifyUserLoginToken. The claims it returns are signed in under
            // the cookie authentication scheme.
            var claims = await EncryptionFramework.VerifyUserLoginToken(token, userId);
            var claimsIdentity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);

            await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(claimsIdentity));
            // Gives the new account one equipped asset row with a fixed asset id.
            using (var applyAvatars = new NpgsqlCommand("INSERT INTO EquippedAssets (ID, AssetID) VALUES (@userId, 11)", database))
            {
                applyAvatars.Parameters.AddWithValue("userId", userId);
                await applyAvatars.ExecuteNonQueryAsync();
            }

            // gender defaults to 1 when the form omits it.
            using (var updateGender = new NpgsqlCommand("UPDATE Users SET Gender = @gender WHERE ID = @userId", database))
            {
                updateGender.Parameters.AddWithValue("userId", userId);
                updateGender.Parameters.AddWithValue("gender", gender);
                await updateGender.ExecuteNonQueryAsync();
            }
            return Ok();
        }

        [ValidateAntiForgeryToken]
        [HttpPost("validate")]
        private ActionResult<dynamic> ValidateCaptcha003([FromForm] string response)
        {
            return new JsonResult(null);
        }
    }
}
