/*
 * Returns the first dot-separated label of a URL's host; for a host such as "api.example.com" that
 * is "api".
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Models;

namespace web_trunk.Web.Framework.Website;

public partial class RequestFramework : ControllerBase
{
    public static string GetSubDomain(Uri url)
    {
        return url.GetComponents(UriComponents.HostAndPort, UriFormat.UriEscaped).Split(".")[0];
    }
}
