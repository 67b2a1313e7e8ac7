/*
 * Keeps each user's avatar state in the database and on disk. A user_avatars row holds the avatar
 * type, per-part body colors and a last-save date. Rows in equipped_assets link the user to the
 * assets they wear, and possessed_assets is read to check ownership before equipping. Rendered
 * thumbnails are decoded from base64 and written to ThumbnailsPath as {userId}.png, and the image
 * helpers build URLs from ApiHost and ApiPort. The two POST handlers check login and take the user
 * from the session or auth cookie before writing; InsertAvatarRowInDatabaseForUser003 creates the
 * row that the UPDATE and SELECT helpers expect to find.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Dapper;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Services;

namespace web_trunk.Web.Framework.Website
{
    public partial class AvatarFramework
    {
        private static async Task SetPlayerAvatarType003(long userId, string avatarType) {
            // A null type is stored as an empty string. If the user has no user_avatars row, the
            // UPDATE matches nothing and no row is created.
            await DatabaseFramework.connection.QueryAsync("UPDATE user_avatars SET playeravatartype=@avatarType WHERE userid=@userId", new Dictionary<string, dynamic>() { { "avatarType", avatarType ?? "" }, { "userId", userId } });
        }

        private static async Task<long[]> GetUserWearingAssets003(long userId) {
            IEnumerable<dynamic> assets = await DatabaseFramework.connection.QueryAsync("SELECT assetid FROM equipped_assets WHERE userid=@userId", new Dictionary<string, dynamic>() { { "userId", userId } });

            // Starts empty, so a user with nothing equipped gets a zero-length array. Each row
            // then copies the array into one a single element longer, keeping query order.
            long[] assetIds = new long[0];
            foreach(dynamic asset in assets) {
                assetIds = assetIds.Append((long)asset.assetid).ToArray();
            }
            return assetIds;
        }

        private static async Task<BodyColors> GetPlayerBodyColors003(long userId) {
            // The column aliases give each key its "...color" name before it reaches BodyColors,
            // and LIMIT 1 keeps at most one row.
            IEnumerable<dynamic> data = await DatabaseFramework.connection.QueryAsync("SELECT torso AS torsocolor, leftarm AS leftarmcolor, rightarm AS rightarmcolor, leftleg AS leftlegcolor, rightleg AS rightlegcolor FROM user_avatars WHERE userid=@userId LIMIT 1", new Dictionary<string, dynamic>() { { "userId", userId } });

            Dictionary<string, dynamic> columns = new Dictionary<string, dynamic>();
            // Copies the row's columns into a plain dictionary. With one row no key repeats; with
            // no row, BodyColors gets an empty dictionary.
            foreach (var item in data)
            {
                foreach (var column in (IDictionary<string, object>)item)
                    columns.Add(column.Key, column.Value);
            }
            return new BodyColors(columns, null);
        }

        private static async Task SetPlayerBodyColor003(long userId, string bodyType, int bodyColor) {
            // The column name is spliced into the SQL text rather than bound as a parameter, so
            // only names made of letters and underscores go through. Anything else, null included,
            // returns without an update.
            if (!Regex.IsMatch(bodyType ?? "", "^[A-Za-z_]+$"))
                return;
            await DatabaseFramework.connection.QueryAsync($"UPDATE user_avatars SET {bodyType}=@bodyColor WHERE userid=@userId", new Dictionary<string, dynamic>() { { "bodyColor", bodyColor }, { "userId", userId } });
        }

        private static string GetPlayerAvatarType003(long userId) {
            IEnumerable<dynamic> data = DatabaseFramework.connection.Query("SELECT playeravatartype FROM user_avatars where userid = @userId", new Dictionary<string, dynamic>() { { "userId", userId } });
            // With no matching row, FirstOrDefault yields null and reading playeravatartype off it
            // throws.
            return data.FirstOrDefault().playeravatartype;
        }

        private static async Task InsertAvatarRowInDatabaseForUser003(long userId, string avatarType = "R15") {


            // Boolean.Parse accepts only "true" or "false" (any case, trimmed) and throws on any
            // other text. The setting chooses between one shared value for every part and separate
            // per-part values.
            int buy = Boolean.Parse(Settings.MarkafterAvatarSave) ? 101592521 : 16;
            int waist = 1532467;
            int torso = Boolean.Parse(Settings.MarkafterAvatarSave) ? 101592521 : 27;
            int larm = Boolean.Parse(Settings.MarkafterAvatarSave) ? 101592521 : 23;
            // The two arms share one value and the two legs share another.
            int rarm = larm;
            int rleg = Boolean.Parse(Settings.MarkafterAvatarSave) ? 101592521 : 18;
            int lleg = rleg;

            // The default parameter covers only an omitted argument; this check also turns an
            // explicit null or empty string into R15.
            if (string.IsNullOrEmpty(avatarType))
                avatarType = "R15";


            await DatabaseFramework.connection.QueryAsync("INSERT INTO user_avatars(userid, buyId, playeravatartype, lastAvatarSaveDate, waist, torso, leftarm, rightarm, rightleg, leftleg) VALUES(@userId,@buy,@avatarType,@lastAvatarSaveDate,@waist,@torso,@larm,@rarm,@rleg,@lleg)", new Dictionary<string, dynamic>() {
                { "userId", userId },
                { "buy", buy },
                { "avatarType", avatarType },
                { "lastAvatarSaveDate", DateTime.Now.AddDays(-10).Date },
                { "waist", waist },
                { "torso", torso },
                { "larm", larm },
                { "rarm", rarm },
                { "rleg", rleg },
                { "lleg", lleg }
            });
        }



        private string Convertctl100ToNormalAvatarType003(string ctl100AvatarType) {
            // Maps the form's avatar type: "Standard" becomes R6 and "2015Original" becomes R15.
            // Any other value, null included, throws, so callers never get null back.
            if (ctl100AvatarType == "Standard")
                return "R6";
            else if (ctl100AvatarType == "2015Original")
                return "R15";
            else
                throw new Exception("Not sure what ur sending for ctl100AvatarType");
        }

        private string Convertctl100ToNormalBodyTypeColor003(string ctl100BodyType) {
            // Turns a form body-part name into its short name, such as leftarm to larm. An unknown
            // name comes back as the string "404", not as null.
            switch (ctl100BodyType) {
                case "leftarm":
                    return "larm";
                case "rightarm":
                    return "rarm";
                case "torso":
                    return "torso";
                case "rightleg":
                    return "rleg";
                case "leftleg":
                    return "lleg";
                default:
                    return "404";
            }
        }

        // old: http://ip:port/asset-thumbnail/image?assetId=x&width=420&height=420&format=png
        // queries: 1) width: width of image. 2) height: height of image. 3) format: file extension.
        private static string GetUserAvatarImage003(long userId) {
            // Uses the same {userId}.png name that the save methods write under ThumbnailsPath.
            return $"http://{Settings.ApiHost}:{Settings.ApiPort}/thumbnails/{userId}.png";
        }


        private static string GetUserHeadshotImage003(long userId) {
            // The headshot size and format are fixed at 420 by 420 PNG in the query string.
            return $"http://{Settings.ApiHost}:{Settings.ApiPort}/Thumbs/Head.ashx?w=420&h=420&format=png&userId={userId}";
        }


        private static async Task<bool> SaveUserAvatarStatic003(string Base64, string RenderType, long userId, string username) {
            try {
                // WriteAllBytesAsync replaces any earlier image. Bad base64 raises FormatException
                // and lands in the catch like any I/O error, so callers only ever see false.
                // Unlike SaveUserAvatar003, this leaves lastAvatarSaveDate untouched.
                await System.IO.File.WriteAllBytesAsync($"{Settings.ThumbnailsPath}/{userId}.png", Convert.FromBase64String(Base64));
                return true;
            } catch(Exception ex) {
                return false;
            }
        }

        private async Task<bool> SaveUserAvatar003(string Base64, string RenderType, long userId, string username) {
            try {
                await System.IO.File.WriteAllBytesAsync($"{Settings.ThumbnailsPath}/{userId}.png", Convert.FromBase64String(Base64));
                await DatabaseFramework.connection.QueryAsync("update user_avatars set lastAvatarSaveDate = @now where userid = @userId", new Dictionary<string, dynamic>() { { "now", DateTime.Now }, { "userId", userId } });   // save date of last avatar update to avoid spam

                await DatabaseFramework.connection.QueryAsync("update user_avatars set lastAvatarSaveDate = @now where userid = @userId", new Dictionary<string, dynamic>() { { "now", DateTime.Now }, { "userId", userId } }); // save avatar last modified date
                return true;
            } catch(Exception ex) {
                return false;
            }
        }


        [HttpPost("Character/Equip")]
        private async Task<IActionResult> EquipItemOnAvatar003([FromForm] long assetId) {
            // Not being logged in, not owning the asset and success all answer with the same empty
            // JSON object.
            if (!UserFramework.IsLoggedIn(Request))
                return Json(new { });
            string cookie = CookieService.GetAuthCookie(Request, out _); // shouldnt error cuz of session check
            // The user id is the subject id of the session found through the auth cookie.
            long userId = SessionService.GetSession(cookie).SubjectId;
            string username = UserFramework.GetUsernameByUserId(userId);

            // count(1) returns a single row whose count is zero when the user does not own the
            // asset.
            if ((await DatabaseFramework.connection.QueryAsync("SELECT count(1) from public.possessed_assets where userid = @userId and assetid=@assetId", new Dictionary<string, dynamic>() { { "userId", userId }, { "assetId", assetId } })).FirstOrDefault().count == 0)
                return Json(new { });
            await DatabaseFramework.connection.QueryAsync("INSERT INTO equipped_assets(userid, assetid) values(@userId,@assetId)", new Dictionary<string, dynamic>() { { "userId", userId }, { "assetId", assetId } });
            return Json(new { });
        }

        [HttpPost("Character.aspx")]
        private async Task<object> ChangeUserAvatar003() {

            if (UserFramework.IsLoggedIn(Request) == false)
                return UserFramework.ReturnErrorCodeStatus();

            long UserId = (long)UserFramework.GetUserIdFromCookie(Request.Cookies[UserIdentifiableSettings.RobloxAuthCookieName]); // we'll have to test this to see if we actually need to be opening a new connection on every method call.
            string UserName = UserFramework.GetUsernameByUserId(UserId);

            string playerAvatarType = AvatarFramework.GetPlayerAvatarType003(UserId); // ex: R6,R15
            // The conversion runs before any write, so an unknown type throws here and nothing
            // below runs for it.
            string avatarType = Convertctl100ToNormalAvatarType003(Request.Form["avatarType"]);

            if (avatarType != null) {
                await DatabaseFramework.connection.QueryAsync("UPDATE user_avatars SET playeravatartype=@avatarType WHERE userid=@userId", new Dictionary<string, dynamic>() { { "avatarType", avatarType }, { "userId", UserId } });

                // The form key is the literal text assetId[{BEGIN}]. Its value is split on "/" to
                // tell the two formats apart.
                string[] assets = Request.Form["assetId[{BEGIN}]"].ToString().Split("/");
                bool hasStructure = false;
                if (assets.Length > 1)
                    hasStructure = true;
                // With a structure, the id is the fifth segment: "a/b/c/d/123" splits into five
                // parts and gives 123. A bare "123" gives one part and is parsed whole. long.Parse
                // throws on non-numeric text, and a value with two to four segments throws on the
                // index.
                long assetId = long.Parse(hasStructure ? assets[4] : assets[0]); // accessories include a structure with id, while scales and clothing dont have it.

                Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>() { { "userId", UserId }, { "assetId", assetId } };

                long ownedCount = (await DatabaseFramework.connection.QueryAsync("SELECT count(1) from public.possessed_assets where userid = @userId and assetid=@assetId", dict)).FirstOrDefault().count; // unequip assets (if accessory, you cannot wear 2 same items. if clothing, you cannot wear 10 shirts at once i think. in any case neither of them will have duplicate error.

                // An owned asset is deleted from equipped_assets first and then re-inserted, so
                // equipping one already worn still leaves a single row.
                if (Convert.ToInt32(ownedCount) == 0)
                    return UserFramework.ReturnErrorCodeStatus(message: "failed to update Character");
                else
                    await DatabaseFramework.connection.QueryAsync("DELETE FROM equipped_assets where userid=@userId and assetid=@assetId", dict);

                await DatabaseFramework.connection.QueryAsync("INSERT INTO equipped_assets(userid, assetid) VALUES(@userId, @assetId)", dict);

                return Json(new { });
            } else {
                return UserFramework.ReturnErrorCodeStatus(message: "failed to update Character");
            }
        }
    }
}
