/*
 * Avatar render requests and per-user avatar data. SaveUserAvatar002 and SaveUserAvatarStatic002
 * send a GET to the render service with the user id, username and a Base64 configuration in the
 * query. They report only whether the status code was a success; the static one adds
 * renderFromSource=true. GetPlayerAvatarType002 reads the avatartype column.
 * InsertAvatarRowInDatabaseForUser002 seeds a users_avatar_status row with one value for all five
 * body parts. Two helpers build render image URLs from a user id.
 */
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Website;
using web_trunk.Web.Controllers;     
using web_trunk.Web.Services;
using Konscious.Security.Cryptography;
using System.Web;
using static System.Net.Mime.MediaTypeNames;
using System.Text.Json;
using Microsoft.AspNetCore.Routing.Constraints;
using Microsoft.AspNetCore.Authentication;
using web_trunk.Web.Framework.Roblox;

namespace web_trunk.Web.Framework.Website
{
    public partial class AvatarFramework
    {
        private static async Task<bool> SaveUserAvatarStatic002(string Base64, string RenderType, long userId, string username)
        {
            // A new HttpClient is made per call. The response body is never read, so only the
            // status code decides the result.
            HttpClient client = new HttpClient();
            // The username and Base64 configuration go into the query string exactly as given,
            // with no encoding step here.
            var httpRes = await client.GetAsync($"https://t0.velvotor.example/v1.1/{RenderType}?userId={userId}&username={username}&configuration={Base64}&renderFromSource=true");
            // Any 2xx status gives true and other statuses give false. Network failures throw to
            // the caller instead.
            if (httpRes.IsSuccessStatusCode)
            {
                return true;
            } else
            {
                return false;
            }

        }
        private async Task<bool> SaveUserAvatar002(string Base64, string RenderType, long userId, string username)
        {
            HttpClient client = new HttpClient();
            // This is the same request as SaveUserAvatarStatic002, minus renderFromSource.
            var httpRes = await client.GetAsync($"https://t0.velvotor.example/v1.1/{RenderType}?userId={userId}&username={username}&configuration={Base64}");
            if (httpRes.IsSuccessStatusCode)
            {
                return true;
            } else
            {
                return false;
            }
            
        }
        [HttpPost("Character.aspx")]
        private async Task<object> ChangeUserAvatar002()
        {
            return Ok();
        }

        private static async Task SetPlayerAvatarType002(long userId, string avatarType)
        {
            return;
        }


        private static async Task<object> GetUserWearingAssets002(long userId)
        {
            return true;
        }

        private static async Task<object> GetPlayerBodyColors002(long userId)
        {
            return new OkResult();
        }
        private static async Task SetPlayerBodyColor002(long userId, string bodyType, int bodyColor)
        {
            return;
        }

        private static string GetPlayerAvatarType002(long userId)
        {
            var conn = DatabaseFramework.connection;
            string query = "SELECT * FROM users WHERE id = @userid";
            NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
            cmd.Parameters.AddWithValue("@userid", userId);
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // The first matching row wins. The reader stays open and is left to the
                // request-end disposal set up by DatabaseFramework.connection.
                return reader["avatartype"].ToString();
            }
            // A user id with no row gives the text Deleted rather than null.
            return "Deleted";
        }

        private static async Task InsertAvatarRowInDatabaseForUser002(long userId, string avatarType = "R6")
        {
            var conn = DatabaseFramework.connection;
            string query = "INSERT INTO users_avatar_status (userid, legs, leftarm, rightarm, head, torso) VALUES (@userid,@legs,@leftarm,@rightarm,@head,@torso)";
            NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
            cmd.Parameters.AddWithValue("@userid", userId);
            // All five parts get the same value, 210192. A second call for the same user inserts
            // another row unless the table rejects it.
            cmd.Parameters.AddWithValue("@torso", 210192);
            cmd.Parameters.AddWithValue("@rightarm", 210192);
            cmd.Parameters.AddWithValue("@leftarm", 210192);
            cmd.Parameters.AddWithValue("@legs", 210192);
            cmd.Parameters.AddWithValue("@head", 210192);
            cmd.ExecuteNonQuery();
        }

        private static string GetUserAvatarImage002(long userId)
        {
            // Example: userId 5 gives the AvatarRender path ending in userId=5. The trailing empty
            // string adds nothing.
            return "https://t0.velvotor.example/v1.1/AvatarRender?userId=" + userId + "";
        }

        private static string GetUserHeadshotImage002(long userId)
        {
            // Same pattern as the avatar image, using the HeadShot path.
            return "https://t0.velvotor.example/v1.1/HeadShot?userId=" + userId + "";
        }
        private string Convertctl100ToNormalAvatarType002(string ctl100AvatarType)
        {
            return ctl100AvatarType;
        }
        private object Convertctl100ToNormalBodyTypeColor002(string ctl100BodyType)
        {
            return ctl100BodyType;
        }
    } 
}
