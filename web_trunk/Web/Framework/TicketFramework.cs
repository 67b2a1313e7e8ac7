/*
 * Issues game auth tickets for the user whose id UserFramework reads from the request's
 * .ROBLOSECURITY cookie, and maps a ticket back to that user's session key. Tickets live in
 * GameFramework.GameAuthTickets keyed by user id, so a user who already holds one gets the same
 * ticket back. A new ticket is a token from the JsonWebToken service signed with Settings.JWTKey.
 * DeleteAuthTicket removes the entry holding a given ticket.
 */
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;
using Microsoft.AspNetCore.Mvc;
using Dapper;
using Microsoft.AspNetCore.Http;

namespace web_trunk.Web.Framework
{
    [ApiController]
    [Route("/")]
    public class TicketFramework : ControllerBase
    {
        [HttpGet("game-auth/getauthticket")]
        public string ReturnNewAuthTicket()
        {
            return GetGameAuthTicket(Request);
        }

        public static void DeleteAuthTicket(string ticket)
        {
            // Iterating over a ToList copy lets Remove run without changing the collection being
            // enumerated; only the first entry whose ticket matches is removed.
            foreach(var pair in GameFramework.GameAuthTickets.ToList())
            {
                if(pair.Value.ticket == ticket)
                {
                    GameFramework.GameAuthTickets.Remove(pair.Key);
                    break;
                }
            }
        }
        public static string GetGameAuthTicket(HttpRequest NewRequest)
        {
            long userId = (long)UserFramework.GetUserIdFromCookie(NewRequest.Cookies[".ROBLOSECURITY"]);
            // Because an existing entry is returned here, the Add below is reached only for users
            // who have no entry yet.
            var ExistingTicket = GameFramework.GameAuthTickets.Values.FirstOrDefault(ticket => ticket.userId == userId);
            if (ExistingTicket != null)
            {
                return ExistingTicket.ticket;
            }
            var key = new web_trunk.Web.Services.JsonWebToken(Settings.JWTKey).CreateToken(userId);
            GameFramework.GameAuthTickets.Add(userId, new GameAuthTicket()
            {
                userId = userId,
                ticket = key,
            });
            return key;
        }
        public static string GetUserCookieFromAuthTicket(string authTicket)
        {
            var userId = UserFramework.GetUserIdByTicket(authTicket);
            // The async query is blocked on with .Result; it returns the sessions row's key for
            // the id resolved from the ticket.
            var sessionCheck = DatabaseFramework.connection
                .QuerySingleOrDefaultAsync("SELECT key AS session_id FROM sessions WHERE id = :id", new { id = userId }).Result;


            if (sessionCheck != null)
            {
                return sessionCheck.session_id;
            }
            // Returned when no sessions row has that id.
            return "InvalidSession";
        }
    }
}
