using Models = web_trunk.Web.Framework.Website.Models;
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
using P2p = web_trunk.Web.Services.Parties;
namespace web_trunk.Web.Framework.Website.web_trunk.Web.Framework
{
    [ApiController]
    [Route("/api/v1/users")]
    public class SignupFramework : ControllerBase
    {
        public List<string> usernamesBeingCreatedCurrently = [];

        [HttpGet("checkifinvalidusernameforsignup")]
        public IActionResult IsUsernameValid(string username)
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
            using var database = Configuration.Database.DataSource.OpenConnection();
            using var command = new NpgsqlCommand("SELECT COUNT(*) FROM Users WHERE Username = @username", database);
            command.Parameters.AddWithValue("username", username);
            var usernameCount = (long)command.ExecuteScalar();
            return new OkObjectResult(usernameCount == 0); // true returns "username is valid". It makes more sense to send a 1.
        }

        [HttpGet("{userId:long}")]
        public ActionResult<dynamic> GetUserById(long userId)
        {
            if (userId > Configuration.MaxId) throw new ArgumentException("userId is not valid");
            using var database = Configuration.Database.DataSource.OpenConnection();
            using var command = new NpgsqlCommand("SELECT * FROM Users WHERE ID = @userId", database);
            command.Parameters.AddWithValue("userId", userId);
            var reader = command.ExecuteReader();
            while(reader.Read())
            {
                var user = new Dictionary<string, object>();
                for (var i = 0; i < reader.FieldCount; i++)
                    user[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                return new JsonResult(user);
            }
            return new JsonResult(null);
        }

        [HttpGet("authenticated")]
        public ActionResult<dynamic> GetAuthenticatedUser()
        {
            if (HttpContext.User.Claims == null || !HttpContext.User.Claims.FirstOrDefault().Value.Equals("authorized", StringComparison.OrdinalIgnoreCase)) return new JsonResult(null);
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
        public async Task<IActionResult>Signup(
            [FromForm] string username,
            [FromForm] string password,
            [FromForm] string invitekey,
            [FromForm] int gender = 1
        )
        {
            if(invitekey != Configuration.RegistrationKey)
                return new JsonResult(new
                {
                    success = false,
                    message = "invalid key"
                });
            await using var database = Configuration.Database.DataSource.OpenConnection();
            await using var command = new NpgsqlCommand("SELECT COUNT(*) FROM Users WHERE Username = @username", database);
            command.Parameters.AddWithValue("username", username);
            var usernameCount = (long)command.ExecuteScalar();
            if (usernameCount != 0) return new JsonResult(new
            {
                success = false
            });
            var userId = UsersFramework.CreateUser(username, password);
            HttpContext.Response.StatusCode = (int)HttpStatusCode.NoContent;

            HttpContext.Request.Cookies.TryGetValue(".ROBLOSECURITY", out var token);
            var claims = await EncryptionFramework.VerifyUserLoginToken(token, userId);
            var claimsIdentity = new ClaimsIdentity(claims, CookieAuthenticationDefaults.AuthenticationScheme);

            await HttpContext.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(claimsIdentity));
            using (var applyAvatars = new NpgsqlCommand("INSERT INTO EquippedAssets (ID, AssetID) VALUES (@userId, 11)", database))
            {
                applyAvatars.Parameters.AddWithValue("userId", userId);
                await applyAvatars.ExecuteNonQueryAsync();
            }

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
        public ActionResult<dynamic> ValidateCaptcha([FromForm] string response)
        {
            return new JsonResult(null);
        }
    }
}
