/*
 * Runs the rest of the pipeline first, then replaces a 404 or 403 response to a non-game request
 * with a redirect to /request-error that carries the code, for example /request-error?code=404.
 * Requests that PathMiddleware.IsRoblox recognises as game clients keep their original status, and
 * nothing is changed once the response has started.
 */
using web_trunk.Web.Framework.Website;
using Microsoft.AspNetCore.Http;
using web_trunk.Web.Framework;

namespace web_trunk.Web.Middleware
{
    public class ErrorMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly int[] allowedStatusCodes = { 404, 403 };

        public ErrorMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            await _next(context);

            var IsRoblox = PathMiddleware.IsRoblox(context.Request);
            var responseCode = context.Response.StatusCode;

            // HasStarted must be false because headers can't be changed after they are sent; Clear
            // drops the status and headers so that Redirect can set 302 and Location.
            if (!IsRoblox && IsAllowedStatusCode(context, responseCode) && context.Response.HasStarted == false)
            {
                context.Response.Clear();
                context.Response.Redirect($"/request-error?code={responseCode}");
            }

        }

        private bool IsAllowedStatusCode(HttpContext context, int statusCode)
        {
            if (context.Response == null) // no response to check
            {
                return false;
            }

            foreach (int allowedCode in allowedStatusCodes)
            {
                if (statusCode == allowedCode)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
