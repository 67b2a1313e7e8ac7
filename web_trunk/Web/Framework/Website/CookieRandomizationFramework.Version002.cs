/*
 * Builds login-page text and auth tickets. GenerateCookie002 pulls up to four random unchosen rows
 * from the words table. It appends each word, wrapped in a span with class word, after a fixed
 * five-word phrase and returns the HTML. GenerateAuthTicket002 takes the current request's raw
 * Cookie header as the ticket, stores it with the user id resolved from it in authtickets, and
 * returns it.
 */
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Framework.Website
{
    public partial class CookieRandomizationFramework
    {
        private static string GenerateCookie002()
        {
            var wordHtmlTags = new string[2] { "<span class=\"word\">", "</span>" };
            var database = DatabaseFramework.connection;
            // order by random() limit 4 gives at most four words, or fewer if fewer unchosen rows
            // exist. The chosen flag is only read here, never set.
            string query = "select * from words where chosen = false order by random() limit 4";
            NpgsqlCommand cmd = new NpgsqlCommand(query,database);
            var reader = cmd.ExecuteReader();
            string GeneratedText = "<span class=\"word\">Don't</span> <span class=\"word\">Leave</span> <span class=\"word\">the</span> <span class=\"word\">Cookie</span> <span class=\"word\">Crumbling</span>";
            while (reader.Read())
            {
                var word = reader["word"].ToString();
                // Each added word gets a trailing space but the fixed phrase does not. So the
                // first added word's span follows Crumbling</span> with no space.
                GeneratedText += wordHtmlTags[0] + word + wordHtmlTags[1] + " ";
            }
            // The connection is closed here before returning. The request-end disposal registered
            // by the connection getter still runs afterwards.
            database.Close();
            return "Randomization Required! If you don't enter these words, your computer won't know the Password: <br />" + GeneratedText + "<br /><br />Hint: These four words work together like the final key in a multi-layered puzzle. Only when all pieces come together does everything unlock!";
        }

        private static string GenerateAuthTicket002()
        {
            // new HttpContextAccessor reads the ambient request context. Outside a request
            // HttpContext is null, and this line throws.
            var ticket = new HttpContextAccessor().HttpContext.Request.Headers["Cookie"];
            var database = DatabaseFramework.connection;
            string query = "insert into authtickets (authticket,userid) VALUES(@ticket,@id)";
            NpgsqlCommand cmd = new NpgsqlCommand(query, database);
            cmd.Parameters.AddWithValue("@ticket", ticket.ToString());
            cmd.Parameters.AddWithValue("@id", UserFramework.GetUserIdFromCookie(ticket));
            cmd.ExecuteNonQuery();
            // The whole Cookie header, with every cookie in it, becomes the ticket. StringValues
            // converts to string implicitly on return.
            return ticket;
        }
    }
}
