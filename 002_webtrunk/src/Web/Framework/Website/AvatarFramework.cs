using Microsoft.AspNetCore.Mvc;
using web_trunk.Web.Framework.CtlSupport;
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
    [ApiController]
    [Route("/My/")]
    public class AvatarFramework : Controller
    {
        public static async Task<bool> SaveUserAvatarStatic(string Base64, string RenderType, long userId, string username)
        {
            HttpClient client = new HttpClient();
            var httpRes = await client.GetAsync($"https://t0.velvotor.example/v1.1/{RenderType}?userId={userId}&username={username}&configuration={Base64}&renderFromSource=true");
            if (httpRes.IsSuccessStatusCode)
            {
                return true;
            } else
            {
                return false;
            }

        }
        public async Task<bool> SaveUserAvatar(string Base64, string RenderType, long userId, string username)
        {
            HttpClient client = new HttpClient();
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
        public async Task<object> ChangeUserAvatar()
        {
            return Ok();
        }

        public static async Task SetPlayerAvatarType(long userId, string avatarType)
        {
            return;
        }


        public static async Task<object> GetUserWearingAssets(long userId)
        {
            return true;
        }

        public static async Task<object> GetPlayerBodyColors(long userId)
        {
            return new OkResult();
        }
        public static async Task SetPlayerBodyColor(long userId, string bodyType, int bodyColor)
        {
            return;
        }

        public static string GetPlayerAvatarType(long userId)
        {
            var conn = DatabaseFramework.connection;
            string query = "SELECT * FROM users WHERE id = @userid";
            NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
            cmd.Parameters.AddWithValue("@userid", userId);
            var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                return reader["avatartype"].ToString();
            }
            return "Deleted";
        }

        public static async Task InsertAvatarRowInDatabaseForUser(long userId, string avatarType = "R6")
        {
            var conn = DatabaseFramework.connection;
            string query = "INSERT INTO users_avatar_status (userid, legs, leftarm, rightarm, head, torso) VALUES (@userid,@legs,@leftarm,@rightarm,@head,@torso)";
            NpgsqlCommand cmd = new NpgsqlCommand(query, conn);
            cmd.Parameters.AddWithValue("@userid", userId);
            cmd.Parameters.AddWithValue("@torso", 210192);
            cmd.Parameters.AddWithValue("@rightarm", 210192);
            cmd.Parameters.AddWithValue("@leftarm", 210192);
            cmd.Parameters.AddWithValue("@legs", 210192);
            cmd.Parameters.AddWithValue("@head", 210192);
            cmd.ExecuteNonQuery();
            return;
        }

        public static string GetUserAvatarImage(long userId)
        {
            return "https://t0.velvotor.example/v1.1/AvatarRender?userId=" + userId + "";
        }

        public static string GetUserHeadshotImage(long userId)
        {
            return "https://t0.velvotor.example/v1.1/HeadShot?userId=" + userId + "";
        }
        public string Convertctl100ToNormalAvatarType(string ctl100AvatarType)
        {
            return ctl100AvatarType;
        }
        public object Convertctl100ToNormalBodyTypeColor(string ctl100BodyType)
        {
            return ctl100BodyType;
        }
    } 
}
