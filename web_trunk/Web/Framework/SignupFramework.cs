/*
 * Users API controller routed under /api/v1/users. IsUsernameValid checks a proposed name with
 * FilteringFramework.IsTaken and a 3 to 20 character length rule. It reports any exception as an
 * invalid name. GetAuthenticatedUser resolves the session cookie to a user id through
 * UserFramework, then reads that user's row and returns id and name. It answers 401 when either
 * step fails. GetUserById002 reads one users row and returns it together with several fixed
 * fields.
 */
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Website;
using Microsoft.AspNetCore.DataProtection;
using System.Net.Http;
using System.Net.Http.Headers;
using Microsoft.Extensions.Configuration;
using System.Threading.Tasks;

namespace web_trunk.Web.Framework
{
    /// <summary>
    /// [ApiController] makes invalid model state answer 400 before the action body runs.
    /// </summary>
    [ApiController]
    [Route("/api/v1/users")]
    public class SignupFramework : ControllerBase
    {
        [HttpGet("checkifinvalidusernameforcsignup")]
        public IActionResult IsUsernameValid(string username)
        {
            try
            {
                // The async taken check is blocked on with .Result. The length bounds are
                // inclusive, so 3 and 20 characters pass and 21 fails. A null username reaches the
                // catch because .Length throws.
                if (!FilteringFramework.IsTaken(username).Result && username.Length >= 3 && username.Length <= 20)
                {
                    return Ok(new { isValid = true });
                }
                else
                {
                    return Ok(new { isValid = false });
                }
            } catch
            {
                // Any exception, including one from the taken check, is reported as an invalid
                // name rather than as an error status.
                return Ok(new {isValid = false});
            }
           
        }



        [HttpGet("{userId:long}")]
        private ActionResult<object> GetUserById002(long userId)
        {
            var conn = DatabaseFramework.connection;
            string query = "SELECT * FROM users WHERE id = @userId";
            NpgsqlCommand cmd = new NpgsqlCommand(query,conn);
            cmd.Parameters.AddWithValue("userId",userId);
            var reader = cmd.ExecuteReader();
            while (reader.Read()) 
            {
                // Only the first matching row is used, because the return inside the loop ends the
                // read. membershipType, PlaceVisits and IsBanned are constants, not columns.
                return Ok(new
                {
                    userId = reader["id"],
                    membershipType = "OutrageousBuildersClub",
                    username = reader["username"],
                    blurb = reader["blurb"],
                    status = reader["status"],
                    PlaceVisits = 25,
                    created = reader["joindate"],
                    IsBanned = false,
                });
            }

            // When no row exists for the id, the answer is 204 rather than 404.
            return NoContent();
        }

        [HttpGet("authenticated")]
        public ActionResult<object> GetAuthenticatedUser()
        {
            try
            {
                // The cast throws InvalidCastException unless the lookup returns a boxed long.
                // That exception reaches the catch below and becomes 401.
                var userId = (long)UserFramework.GetUserIdFromCookie(HttpContext.Request.Cookies[".ROBLOSECURITY"]);
                var conn = DatabaseFramework.connection;
                string query = "SELECT * FROM users WHERE id = @userId";
                NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
                cmd.Parameters.AddWithValue("userId", userId);
                var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // displayName repeats the username column.
                    return Ok(new
                    {
                        id = reader["id"],
                        name = reader["username"],
                        displayName = reader["username"],
                    });
                }
                // A session whose user row no longer exists also answers 401.
                return Unauthorized();
            } catch
            {
                return Unauthorized();
            }
        }

        [HttpPost("signup")]
        private async Task<IActionResult> Signup002(
            [FromForm] string username, [FromForm] string password, [FromForm] int gender = 1)
        {
            return Ok(new
            {
                Success = false,
                Message = ""
            });
        }

        [ValidateAntiForgeryToken]
        [HttpPost("validate")]
        private ActionResult<object> ValidateCaptcha002(
            [FromForm] string response)
        {
            return Ok();
        }
    }
}
