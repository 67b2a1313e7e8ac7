/*
 * Answers questions about users from the users table: existence, login state, names, join and
 * last-online dates, account age, status and membership level. Login state comes from the auth
 * cookie and DoesSessionExist. The last-online text builds on the three-minute window in
 * IsOnlineNonAsync. Lookups that read a column straight off FirstOrDefault throw when no row
 * matches, while the description and membership helpers return fallbacks for a missing row.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using Dapper;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Services;

namespace web_trunk.Web.Framework.Website
{
    public partial class UserFramework
    {
        private static async Task<bool> DoesUserExist003(long userId) {

            //Attempt to get the asset itself
            IEnumerable<dynamic> result = await DatabaseFramework.connection.QueryAsync("SELECT * FROM users WHERE userid = @assetId LIMIT 1", new Dictionary<string, dynamic>() { { "assetId", userId } });


            // LIMIT 1 caps the rows, so any row at all means the user exists.
            return result.Count() != 0;

        }

        private static bool IsLoggedIn003(HttpRequest request) {
            // Get the Roblox Authentication Cookie
            bool CookieError;
            string cookie = CookieService.GetAuthCookie(request, out CookieError);
            // No auth cookie means logged out, without any session lookup.
            if(CookieError)
                return false;


            if (DoesSessionExist(cookie))
                return true;
            else
                return false;

        }

        private static object GetAllUserFeeds003() {
            return new object();
        }
        private static object ReturnErrorCodeStatus003(int code = 0, string message = "Unauthorized")
        {
            // The shape is {error:{code,message}}; the defaults give code 0 and "Unauthorized".
            return new
            {
                error = new
                {
                    code = code,
                    message = message
                }
            };
        }

        private static object GetUserIdFromCookie003(string Cookie)
        {
            return true;
        }
        public static async Task<bool> IsOnline(long uid)
        {
            IEnumerable<dynamic> data = await DatabaseFramework.connection.QueryAsync("SELECT lastonline FROM users WHERE id = @uid LIMIT 1", new Dictionary<string, dynamic>() { { "uid", uid } });
            DateTime lastonline = Convert.ToDateTime(data.FirstOrDefault().lastonline);
            // Online means seen within the last three minutes: two minutes ago gives true, four
            // minutes ago gives false.
            return (lastonline > DateTime.Now.AddMinutes(-3));
        }


        /// <summary>
        /// Runs the same check synchronously; GetLastOnlineByUserId uses it.
        /// </summary>
        public static bool IsOnlineNonAsync(long uid)
        {
            IEnumerable<dynamic> data = DatabaseFramework.connection.Query("SELECT lastonline FROM users WHERE id = @uid LIMIT 1", new Dictionary<string, dynamic>() { { "uid", uid } });
            DateTime lastonline = Convert.ToDateTime(data.FirstOrDefault().lastonline);
            return (lastonline > DateTime.Now.AddMinutes(-3));
        }
        

        private static long GetUserIdByTicket003(string ticket)
        {
            // Takes the text before the first "&", drops its last three characters and parses the
            // rest: "12345abc&x" gives 12345. With no "&", IndexOf returns -1 and Substring
            // throws.
            int pos = ticket.IndexOf("&");
            string urltoken = ticket.Substring(0, pos);
            return Convert.ToInt64(urltoken.Remove(urltoken.Length - 3));
        }

        private static string GetUsernameByUserId003(long userId) {
            Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>();
            dict.Add("@UserID", userId);
            IEnumerable<dynamic> UsernameOfUser = DatabaseFramework.connection.Query("SELECT username FROM users WHERE userid=@UserID", dict);
            return UsernameOfUser.FirstOrDefault().username;
        }

        public static string GetUserDescriptionByUserId(long userId)
        {
            Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>();
            dict.Add("@UserID", userId);
            IEnumerable<dynamic> desc = DatabaseFramework.connection.Query("SELECT description FROM users WHERE id=@UserID", dict);
            // A missing row falls back to "Default Description".
            if (desc.Count() == 0)
                return "Default Description";
            return desc.FirstOrDefault().description;
        }

        private static string GetJoinDateByUserId003(long userId)
        {
            Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>();
            dict.Add("@UserID", userId);
            DateTime result = (DateTime)DatabaseFramework.connection.Query("SELECT joindate FROM users WHERE userid=@UserID", dict).FirstOrDefault().joindate;
            // Zero ticks is DateTime.MinValue, which is read as no recorded date.
            if (result.Ticks == 0)
                return "Unknown";
            return result.ToString();
        }

        public static int GetUserAccountStatusInt(long userId)
        {
            Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>();
            dict.Add("@UserID", userId);
            return DatabaseFramework.connection.Query("SELECT status FROM users WHERE id=@UserID", dict).FirstOrDefault().status;
        }


        public static string GetLastOnlineByUserId(long userId, bool format = true)
        {
            Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>();
            dict.Add("@UserID", userId);
            DateTime result = (DateTime)DatabaseFramework.connection.Query("SELECT lastonline FROM users WHERE id=@UserID", dict).FirstOrDefault().lastonline;
            if (result.Ticks == 0)
                return "Unknown";

            // This runs before any formatting, so anyone seen in the last three minutes reads
            // "Online Now!" whatever the format flag says.
            if (IsOnlineNonAsync(userId))
            {
                return "Online Now!";
            }
            if (format) {
                // ToLocalTime treats a value of unspecified kind as UTC. The buckets are tried in
                // order: a span of 90 minutes fails the seconds and minutes tests and gives "1
                // hours ago". A negative span matches none of them and falls through to the plain
                // local time.
                TimeSpan howLong = DateTime.Now - result.ToLocalTime();
                if (howLong.TotalMinutes < 1 && 0 < howLong.TotalMinutes)
                    return $"{Math.Floor(howLong.TotalSeconds)} seconds ago";
                else if(howLong.TotalHours < 1 && 1 < howLong.TotalMinutes)
                    return $"{Math.Floor(howLong.TotalMinutes)} minutes ago"; // this is show minutes
                else if(howLong.TotalDays < 1 && 1 < howLong.TotalHours)
                    return $"{Math.Floor(howLong.TotalHours)} hours ago";
                else if (0 < howLong.TotalDays)
                    return $"{Math.Floor(howLong.TotalDays)} days ago";

            }

                return result.ToLocalTime().ToString();
        }

        private static long GetAccountAgeFromUserId003(long PlayerUserID) {
            Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>();
            dict.Add("@UserID", PlayerUserID);


            DateTime result = (DateTime)DatabaseFramework.connection.Query("SELECT joindate FROM users WHERE userid=@UserID", dict).FirstOrDefault().joindate;
            if (result.Ticks == 0)
                return 0;

            TimeSpan howLong = DateTime.Now.ToLocalTime() - result;

            //months
            //otherwise year(s) if age 

            if (Math.Floor(howLong.TotalDays/30) == 1L)
                return (long)Math.Floor(howLong.TotalDays / 30); //month old
            if (Math.Floor(howLong.TotalDays / 30) >= 2L && Math.Floor(howLong.TotalDays / 30) <= 11)
                return (long)Math.Floor(howLong.TotalDays / 30); // months old
            if (Math.Floor(howLong.TotalDays / 365) >= 1)
                return (long)Math.Floor(howLong.TotalDays / 365); // year old


            return (long)howLong.TotalDays;
        }

        // Memberships
        //  0 = Non premium, cant buy currency, raaarrr plz buy premium
        //  1 = Builders club, can buy up to 1k currency
        //  2 = Turbo builders club, can buy up to 2.5k curreny
        //  3 = Outrageous builders club, can buy up to 5k currency
        private static string GetUserMembership003(long userId)
        {
            Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>();
            dict.Add("@UserID", userId);
            // The quoted alias keeps the camel-case key on the row, since PostgreSQL lowercases
            // unquoted names.
            IEnumerable<dynamic> membership = DatabaseFramework.connection.Query("SELECT membershipLevel AS \"membershipLevel\" FROM users WHERE userid=@UserID", dict);
            if (membership.Count() == 0)
                return "Memberships not supported!";


            // Levels 0 to 3 have names; any other number reads as "Unknown membership".
            int membershipLevel = membership.FirstOrDefault().membershipLevel;
            switch (membershipLevel)
            {
                case 0:
                    return "Non-Premium";
                case 1:
                    return "Builders club";
                case 2:
                    return "Turbo Builders Club";
                case 3:
                    return "Outrageous Builders Club";
                default:
                    return "Unknown membership";
            }

        }
        private static int GetUserMembershipInt003(long userId)
        {
            Dictionary<string, dynamic> dict = new Dictionary<string, dynamic>();
            dict.Add("@UserID", userId);
            IEnumerable<dynamic> membership = DatabaseFramework.connection.Query("SELECT membershipLevel AS \"membershipLevel\" FROM users WHERE userid=@UserID", dict);
            // No row counts as level 0; any other value passes through without a range check.
            if (membership.Count() == 0)
                return 0;


            int membershipLevel = membership.FirstOrDefault().membershipLevel;
            return membershipLevel;
        }

        private static bool DoesSessionExist003(string cookie)
        {
            return DoesSessionExist(cookie);
        }
    }

}
