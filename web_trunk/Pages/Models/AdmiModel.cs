/*
 * Checks the caller's session cookie against authentication_tickets and, when a row matches,
 * redirects to the upload host with that row's ticket. OnGet first requires AuthModel.Setup to
 * accept the cookie and sends callers it rejects to /auth, while OnPost goes straight to the
 * lookup. When the lookup finds no row, both methods set a redirect to a 404 page and then fall
 * through to their final return: a partial view for GET and NotFound for POST.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Npgsql;
using web_trunk.Services.Internal;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models;

public class AdmiModel : PageModel
{
    public string username { get; set; }
    public long userId { get; set; }
    public AuthenticationModel AuthModel { get; set; } = new AuthenticationModel();

    public IActionResult OnGet()
    {
        // Setup receives the raw cookie value, which can be null when the cookie is absent, and
        // only its boolean result is used here.
        if (!AuthModel.Setup(this.Request.Cookies[AuthenticationService.Roblosecurity]))
        {
            return Redirect("/auth");
        }

        // Declared outside the using blocks and never closed explicitly, so the reader's lifetime
        // is tied to the command and connection being disposed.
        NpgsqlDataReader sqlReader = null;
        using (var Con = DatabaseFramework.connection)
        {
            // The SQL already limits the result to one row. The cookie value is the only filter,
            // so any stored ticket equal to the cookie matches.
            using (var Command = new NpgsqlCommand("SELECT * FROM authentication_tickets WHERE ticket = @ticket LIMIT 1;", Con))
            {
                Command.Parameters.AddWithValue("ticket", Request.Cookies[AuthenticationService.Roblosecurity]);
                sqlReader = Command.ExecuteReader();
                if (sqlReader.HasRows)
                {
                    // The return inside the loop means only the first row is ever read. Example: a
                    // matching row whose Ticket column holds abc gives a redirect to
                    // ...admi?ticket=abc.
                    while (sqlReader.Read())
                    {
                        return Redirect($"https://upload.revival.example/admi?ticket={sqlReader["Ticket"]}");
                    }
                }
                else
                {
                    // This only sets the redirect on the response. Control then leaves the using
                    // blocks and still reaches the partial return below.
                    Response.Redirect("https://www.revival.example/404");
                }
            }
        }

        // Reached only when no row matched, and the 404 redirect has already been set on the
        // response by then.
        return Partial("_AdminRequestUploadPartial", this);
    }

    public IActionResult OnPost()
    {
        // Same lookup and redirect as OnGet but without the Setup gate, so any POST carrying a
        // matching cookie is redirected.
        NpgsqlDataReader sqlReader = null;
        using (var Con = DatabaseFramework.connection)
        {
            using (var Command = new NpgsqlCommand("SELECT * FROM authentication_tickets WHERE ticket = @ticket LIMIT 1", Con))
            {
                Command.Parameters.AddWithValue("ticket", Request.Cookies[AuthenticationService.Roblosecurity]);
                sqlReader = Command.ExecuteReader();
                if (sqlReader.HasRows)
                {
                    while (sqlReader.Read())
                    {
                        return Redirect($"https://upload.revival.example/admi?ticket={sqlReader["Ticket"]}");
                    }
                }
                else
                {
                    Response.Redirect("https://www.revival.example/404");
                }
            }
        }
        // Reached only after the no-row branch, which has already set a redirect on the response.
        return NotFound();
    }
}
