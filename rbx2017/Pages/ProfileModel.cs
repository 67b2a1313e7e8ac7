/*
 * Loads a profile by the userId request value: the username from Users and, when found, the join
 * date. An unknown id sets a 404 status.
 */
namespace rbx2017.Pages
{
    using Microsoft.AspNetCore.Mvc.RazorPages;
	using Microsoft.AspNetCore.Mvc;
    using rbx2017.Web.Framework;

    public class ProfileModel : PageModel
    {
        public string? username { get; set; }
        /// <summary>
        /// The three counts stay at 0 because OnGet never sets them.
        /// </summary>
        public Int64? FriendsCount { get; set; } = 0;
        public Int64? FollowersCount { get; set; } = 0;
        public Int64? FollowingsCount { get; set; } = 0;
        public string JoinDate { get; set; } = null!;

        public void OnGet(long userId)
        {
            username = UserFramework.GetUsernameByUserId(userId);

            if (username is null)
            {
                // After this return JoinDate stays null and the page still renders, now with
                // status 404.
                Response.StatusCode = 404;
                return;
            }


            JoinDate = UserFramework.GetJoinDateByUserId(userId)!;
        }
    }
}
