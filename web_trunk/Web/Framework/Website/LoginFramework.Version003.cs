/*
 * Handles sign-in, sign-out and a few fixed-answer or redirect-only routes for browser and mobile
 * clients. Both login handlers look up the stored hash by username and check it with
 * HashFramework.Verify. On success they create a session for the user id and put the session id in
 * the auth cookie; the mobile handler also returns it as Ticket. Logout expires the session named
 * by that cookie, and the account-info route reads the same session to find the user.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Dapper;
using web_trunk.Web.Framework.Logging;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Services;

namespace web_trunk.Web.Framework.Website
{
    public partial class LoginFramework
    {
        /* Logout begin */
        // Browser logout
        [HttpPost("authentication/logout"), HttpGet("authentication/logout"), HttpOptions("authentication/logout")]
        private IActionResult LogoutAndRefresh003()
        {
            string cookieErrorMessage = "";
            // There are three outcomes: no cookie, a cookie with no session, or a live session
            // that gets expired. Only the last changes anything, and every case redirects home.
            string cookie = CookieService.GetAuthCookie(Request, out bool CookieError);
            if (CookieError)
                cookieErrorMessage = "No cookie found";
            else if (!SessionService.ExistsSession(cookie))
                cookieErrorMessage = "Session not found";
            else
                SessionService.ExpireSession(SessionService.GetSession(cookie).Id); // expire session
            
            // invalid session, goodbye!!
            Log.Information($"Client logout, Result: {(string.IsNullOrEmpty(cookieErrorMessage) ? "Success" : "Failure")}");
            // The information log records only success or failure; the reason goes to the verbose
            // log.
            Log.Verbose($"Logout result: {(string.IsNullOrEmpty(cookieErrorMessage) ? "Success" : cookieErrorMessage)}");


            return LocalRedirect("/");
        }
        /* Logout end */




        [HttpGet("UserCheck/doesusernameexist")]
        private object DoesUserNameExist003(string username)
        {
            // Answers the same shape for every name without touching the database: one entry with
            // Id 0 that echoes the name, and cursors holding the text "null" rather than JSON
            // null.
            return new
            {
                data = new[]
                 {
                new
                {
                    Id = 0,
                    Name = username,
                    DisplayName = username,
                    HasVerifiedBadge = false
                }
            },
                previousPageCursor = "null",
                nextPageCursor = "null"
            };
        }


        // This route is requested at page load but we don't need to do anything or return anything.
        [HttpGet("account/signupredir")]
        private IActionResult SignupRedirect003()
        {
            return new JsonResult(new { });
        }

        
        [HttpGet("login")]
        private IActionResult LoginRedirect003() => RedirectToRoute("login");

        [HttpGet("my/avatar")]
        [HttpGet("my/character")]
        private IActionResult AvatarRedirect003() {
            return LocalRedirect("/avatar");
        }



        [ValidateAntiForgeryToken] // Validates token before accepting form (which is the routes below)
        [HttpPost("NewLogin")]
        private async Task<ActionResult> Login003([FromForm] string username, [FromForm] string password, [FromForm] string submitLogin, [FromForm] string ReturnUrl)
        {
            bool CookieError;
            string cookie = CookieService.GetAuthCookie(Request, out CookieError); // we're gonna have to handle some errors
            // Without a submitLogin value the form is ignored and the caller is sent home.
            if(submitLogin != null && submitLogin.Length != 0)
            {

                // fetch latest xsrf token
                string xsrf = TokenService.GetToken("roblox-xsrf");
                var client = new HttpClient();

                var Headers = client.DefaultRequestHeaders;
                Headers.Add("X-CSRF-TOKEN", xsrf);
                // The username and password are read from the form collection here, not from the
                // bound parameters.
                IFormCollection Form = await Request.ReadFormAsync();


                Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>();
                dict.Add("@Username", Form["username"].ToString());
                IEnumerable<dynamic> results = DatabaseFramework.connection.Query("SELECT password FROM users WHERE username=@Username", dict);
                // An unknown user, a wrong password and a successful login all end in the same
                // redirect home; only success adds the auth cookie.
                if (results.Count() < 1) {
                    return LocalRedirect("/"); // There's not even a user
                }


                // Fetch the user password from database (hashed)
                string userPassword = results.FirstOrDefault().password.ToString();

                if(HashFramework.Verify(userPassword, Form["password"].ToString())) { 
                    // password correct 

                    // create session
                    dict = new Dictionary<string, dynamic>();
                    dict.Add("@Username", Form["username"].ToString());
                    // A second lookup by the same username fetches the user id for the session.
                    long userId = (long)(DatabaseFramework.connection.Query($"SELECT userid FROM users WHERE username=(@Username) LIMIT 1", dict)).FirstOrDefault().userid;

                    SessionService.CreateSession(userId);
                    Log.Information($"Successful login attempt from {ContextService.ConnectingIP}");
                    // The cookie value is the id of the session just created, fetched again by
                    // user id.
                    Response.Cookies.Append($"{UserIdentifiableSettings.RobloxAuthCookieName}", (SessionService.GetSession(userId).Id));
                    return LocalRedirect("/");
                }
                else
                {
                    // Failed attempts log the submitted account name and the connecting address.
                    Log.Information($"Failed login attempt to account name {Form["username"].ToString()} from {ContextService.ConnectingIP}");
                    return LocalRedirect("/"); // bad password
                }
                
            }


            return LocalRedirect("/");

        }

        [HttpGet("users/account-info")]
        public ActionResult<object> GetMobileUserInfo() {
            if(UserFramework.IsLoggedIn(Request)) {
                string cookie = CookieService.GetAuthCookie(Request, out _);
                long userId = SessionService.GetSession(cookie).SubjectId;
                string username = UserFramework.GetUsernameByUserId(userId);

                return new {
                    Id = userId,
                    Name = username,
                    DisplayName = username
                };
            } else {
                // The status code set here and UnprocessableEntity both give 422.
                Response.StatusCode = 422;
                ActionResult<object> result = new {
                    Message = "Not logged in."
                };
                return UnprocessableEntity(result.Value); // an ActionResult<T> value answers 200 whatever Response.StatusCode says
            }
        }

        [HttpGet("mobileapi/check-app-version")]
        private ActionResult<object> CheckAppVersion003(string appVersion) {
            // Always tells the client that no upgrade is needed; appVersion is ignored.
            return new {
                data = new {
                    UpgradeAction = "NoAction",
                    UrlPath = ""
                },
                Exception = (object)null,
                Message = (object)null
            };
        }

        [HttpPost("v2/login")]
        private async Task<object> LoginMobile003()
        {
            bool CookieError;
            string cookie = CookieService.GetAuthCookie(Request, out CookieError); // we're gonna have to handle some errors

            StreamReader reader = new(Request.Body);
            string bodyJson = await reader.ReadToEndAsync();

            // Malformed JSON throws. A missing username or password property throws in
            // GetProperty, and a value that is not a string throws in GetString.
            JsonElement body = JsonSerializer.Deserialize<JsonElement>(bodyJson);
            string username = body.GetProperty("username").GetString();
            string password = body.GetProperty("password").GetString();

            // fetch latest xsrf token
            string xsrf = TokenService.GetToken("roblox-xsrf");
            var client = new HttpClient();

            var Headers = client.DefaultRequestHeaders;
            Headers.Add("X-CSRF-TOKEN", xsrf);


            Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>();
            dict.Add("@Username", username);
            IEnumerable<dynamic> results = DatabaseFramework.connection.Query("SELECT password FROM users WHERE username=@Username", dict);

            // An unknown user and a wrong password both get the browser redirect rather than a
            // JSON error.
            if (results.Count() < 1)
                return LocalRedirect("/"); // There's not even a user


            // Fetch the user password from database (hashed)
            string userPassword = results.FirstOrDefault().password.ToString();

            if (HashFramework.Verify(userPassword, password))
            {
                // password correct 

                // create session
                dict = new Dictionary<string, dynamic>();
                dict.Add("@Username", username);
                long userId = (long)(DatabaseFramework.connection.Query($"SELECT userid FROM users WHERE username=(@Username) LIMIT 1", dict)).FirstOrDefault().userid;


                SessionService.CreateSession(userId);
                // The same session id goes into the auth cookie and into the Ticket field of the
                // reply.
                string cookieValue = SessionService.GetSession(userId).Id;

                Response.Cookies.Append($"{UserIdentifiableSettings.RobloxAuthCookieName}", cookieValue);

                return new {
                    Ticket = cookieValue,
                    LightboxSettings = new {
                        IsEnabled = false,
                        FullyDisabled = false,
                        IsNoPurchaseNotGroupDestroyEnabled = false,
                        AbTested = false
                    },
                    UserId = userId,
                    NeedsPasswordInputThisSession = true
                };
            }
            else
            {
                return LocalRedirect("/"); // bad password
            }
        }
    }
}
