/*
 * Counts requests to a few rate-limited paths per client IP and, when a .ROBLOSECURITY cookie is
 * sent, per cookie. Once either count in the current window exceeds the path's limit, it answers
 * 429 with a JSON error. Each key's entry holds a count and the time its window began, and a
 * request made PeriodInSeconds or more after that time starts a new window with a count of 1. The
 * cookie count is checked first, so a request refused by it does not add to its IP's count. Both
 * dictionaries belong to the middleware instance and are shared by concurrent requests.
 */
using System.Collections.Concurrent;
using web_trunk.Web.Framework.Models;
using Microsoft.AspNetCore.Http;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Middleware
{
    public class RateLimitMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly ConcurrentDictionary<string, RateLimitData> IpRateLimits;
        private readonly ConcurrentDictionary<string, RateLimitData> CookieRateLimits;
        /// <summary>
        /// SignupPaths is empty, so no path matches it, and ShouldCheckRateLimit selects only the
        /// status and avatar paths.
        /// </summary>
        private string[] SignupPaths = { };
        private string[] UpdateStatusPaths = { "/home/updatestatus" };
        private string[] AvatarCustomizationPaths = { "/my/character.aspx" };
        public int DefaultLimit { get; set; } = 2;
        public int SignupLimit { get; set; } = 2;
        /// <summary>
        /// A request is refused when its count goes above the limit, so with a limit of 10 the 11th
        /// request in one window gets 429.
        /// </summary>
        public int UpdateStatusLimit { get; set; } = 10;
        public int AvatarCustomizationLimit { get; set; } = 100;
        /// <summary>
        /// The window length in seconds; 1000 is about 16.7 minutes.
        /// </summary>
        public int PeriodInSeconds { get; set; } = 1000;

        public RateLimitMiddleware(RequestDelegate next)
        {
            _next = next;
            IpRateLimits = new ConcurrentDictionary<string, RateLimitData>();
            CookieRateLimits = new ConcurrentDictionary<string, RateLimitData>();
        }

        /// <summary>
        /// Invoke passes the path lowercased and without its query string, so only lowercase
        /// entries in these lists can ever match.
        /// </summary>
        private bool ShouldCheckRateLimit(string path)
        {
            return SignupPaths.Contains(path) || UpdateStatusPaths.Contains(path) || AvatarCustomizationPaths.Contains(path);
        }


        public RateLimitData GetOrCreateRateLimitData(ConcurrentDictionary<string, RateLimitData> Data, string key)
        {
            // Pruning runs only when the key is missing, and it removes every ended entry, not
            // just the one for this key; TryRemove with the pair removes an entry only while its
            // value is still the one enumerated.
            if (!Data.TryGetValue(key, out var rateLimitData))
            {
                // entries whose period has ended would start anew: drop them, so that only live ones are kept
                foreach (var ended in Data.Where(entry => entry.Value.LastRequestTime.AddSeconds(PeriodInSeconds) <= DateTime.Now))
                    Data.TryRemove(ended);
                rateLimitData = new RateLimitData();
                Data.TryAdd(key, rateLimitData);
            }

            return rateLimitData;
        }

        public async Task HandleRateLimitExceeded(HttpContext context)
        {
            var errorResponse = new ErrorResponse
            {
                Code = StatusCodes.Status429TooManyRequests,
                Message = "Too Many Requests"
            };

            // The status is set before the body because WriteAsJsonAsync starts the response.
            context.Response.StatusCode = StatusCodes.Status429TooManyRequests;
            await context.Response.WriteAsJsonAsync(errorResponse);
        }

        public int GetLimitForPath(string path)
        {
            // The first list containing the path decides the limit.
            if (SignupPaths.Contains(path))
            {
                return SignupLimit;
            }
            if (UpdateStatusPaths.Contains(path))
            {
                return UpdateStatusLimit;
            }
            if (AvatarCustomizationPaths.Contains(path))
            {
                return AvatarCustomizationLimit;
            }
            return DefaultLimit;
        }

        public async Task Invoke(HttpContext context)
        {
            var path = (context.Request.Path.Value ?? "").ToLowerInvariant();
            var checkRateLimit = ShouldCheckRateLimit(path);


            if (checkRateLimit)
            {
                // Only the first X-Forwarded-For header value is used. For a value listing A, B,
                // the address taken is B, the one the local proxy appended.
                var ipForwarded = context.Request.Headers["X-Forwarded-For"]
                    .FirstOrDefault();

                // the forwarded address counts only from a proxy on this machine: the last one, which that proxy added
                var ip = string.IsNullOrEmpty(ipForwarded) || context.Connection.RemoteIpAddress is not { } proxy || !System.Net.IPAddress.IsLoopback(proxy)
                    ? context.Connection.RemoteIpAddress?.ToString()
                    : ipForwarded.Split(',').Last().Trim();

                var cookie = context.Request.Cookies[".ROBLOSECURITY"] ?? "";

                var hasCookie = !string.IsNullOrEmpty(cookie);


                // Requests without a usable IP skip both limits, even when they carry a cookie.
                if (!string.IsNullOrEmpty(ip))
                {
                    var ipData = GetOrCreateRateLimitData(IpRateLimits, ip);
                    var now = DateTime.Now;


                    // Evaluated before the cookie branch, using the same now. A new entry has
                    // count 0 and always restarts; an entry whose window began at time t restarts
                    // for any request at t+1000s or later.
                    var ipRestart =
                        ipData.RequestCount == 0 ||
                        ipData.LastRequestTime.AddSeconds(PeriodInSeconds) <= now;


                    if (hasCookie)
                    {
                        var cookieData = GetOrCreateRateLimitData(CookieRateLimits, cookie);

                        if (cookieData.RequestCount == 0 ||
                            cookieData.LastRequestTime.AddSeconds(PeriodInSeconds) <= now)
                        {
                            cookieData.RequestCount = 1;
                            cookieData.LastRequestTime = now;
                        }
                        else
                        {
                            // The count rises before the comparison, so the request that pushes it
                            // over the limit is itself refused and still counted, and every later
                            // request in that window is refused as well.
                            cookieData.RequestCount++;

                            if (cookieData.RequestCount > GetLimitForPath(path))
                            {
                                await HandleRateLimitExceeded(context);
                                return;
                            }
                        }
                    }

                    if (ipRestart)
                    {
                        ipData.RequestCount = 1;
                        ipData.LastRequestTime = now;
                    }
                    else
                    {
                        // Same rule for the IP entry: a refused request has already been counted.
                        ipData.RequestCount++;
                        if (ipData.RequestCount > GetLimitForPath(path))
                        {
                            await HandleRateLimitExceeded(context);
                            return;
                        }
                    }
                }
            }

            await _next(context);
        }
        /// <summary>
        /// LastRequestTime marks the start of the current window. It is set only when a window
        /// restarts, not on every request.
        /// </summary>
        public class RateLimitData
        {
            public int RequestCount { get; set; }
            public DateTime LastRequestTime { get; set; }
        }
    }
}
