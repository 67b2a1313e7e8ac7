/*
 * Handles a status post. It resolves the session cookie to a user id and username, filters the
 * posted text and inserts it into users_feeds, then returns a success flag with the filtered text.
 * A second route answers sponsorship requests with an empty 204 response.
 */
using System;
using System.Data.SqlTypes;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Dapper;
using System.Net.Http;
using web_trunk.Web.Framework;
using web_trunk.Web.Framework.Models;

namespace web_trunk.Web.Framework.Website;

[ApiController]
[Route("/")]
public partial class SocialFramework : ControllerBase
{
    // =/home/updatestatus
    [HttpPost("/home/updatestatus")]
    public async Task<dynamic> UpdateFeed()
    {

        string? cookieToken = Request.Cookies[".ROBLOSECURITY"] ?? "";
        if (cookieToken == null) return Unauthorized((ErrorResponse)UserFramework.ReturnErrorCodeStatus(0, "Unauthorized"));

        dynamic requestingUser = UserFramework.GetUserIdFromCookie(cookieToken);
        string requestingUsername = UserFramework.GetUsernameByUserId(requestingUser);
        // The request is refused as unauthorized when the cookie maps to no user or to an empty
        // username.
        if (requestingUser == null || requestingUsername == null || String.IsNullOrEmpty(requestingUsername)) return Unauthorized((ErrorResponse)UserFramework.ReturnErrorCodeStatus(0, "Unauthorized"));

        string updatedStatus = Request.Form["status"];

        // Rejects empty statuses and statuses of 60 characters or more.
        if (String.IsNullOrEmpty(updatedStatus) || updatedStatus.Length >= 60) return new
        {
            success = false
        };

        // Only the filtered text is stored and echoed back to the client.
        string filteredStatus = FilteringFramework.FilterString(updatedStatus);

        dynamic createFeedResponse = null;
        try {
        int updatedFeedResponse = await DatabaseFramework.connection.ExecuteAsync("INSERT INTO users_feeds (senderid, status, senderusername) VALUES (:user_id, :status, :username)", new
        {
            user_id = requestingUser,
            status = filteredStatus,
            username = requestingUsername
        });
        createFeedResponse = updatedFeedResponse;
        } catch (Exception ex) {
            // A failed insert is logged and leaves the response null, so the client gets success
            // false rather than an error status.
            Console.WriteLine($"[UpdateFeed] Feed could not be updated, error: {ex}");
        }
        return createFeedResponse != null ? new
            {
                success = true,
                filteredMessage = filteredStatus
            } : new
            {
                success = false
            };
    }
    /// <summary>
    /// This route answers 204 No Content with no body, whatever the id.
    /// </summary>
    [HttpGet("user-sponsorship/{id:int}")]
    public IActionResult UserSponsorshipFake() => NoContent();
}
