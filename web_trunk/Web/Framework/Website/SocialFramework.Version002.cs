/*
 * Posts a status update. It resolves the user from the raw Cookie header, looks up the username,
 * and inserts both with the form's status text into users_feeds.
 */
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Framework.Website
{
    public partial class SocialFramework
    {
        [HttpPost("/home/updatestatus")]
        private async Task<object> UpdateFeed002()
        {
            // The whole Cookie header is passed, not one cookie's value. The cast throws unless
            // the lookup returns a boxed long.
            long userId = (long)UserFramework.GetUserIdFromCookie(HttpContext.Request.Headers["Cookie"]);
            var conn = DatabaseFramework.connection;
            string query = "insert into users_feeds (senderid,senderusername,status) VALUES (@userId,@username,@StatusText);";
            NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
            // Npgsql matches this parameter name with or without the @ prefix.
            cmd.Parameters.AddWithValue("userId",userId);
            cmd.Parameters.AddWithValue("@username",UserFramework.GetUsernameByUserId(userId));
            cmd.Parameters.AddWithValue("@StatusText",HttpContext.Request.Form["status"].ToString());
            cmd.ExecuteNonQuery();
            return Ok();
        }
    }
}
