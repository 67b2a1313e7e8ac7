/*
 * The /home/updatestatus handler returns 200 OK without reading the request.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace web_trunk.Web.Framework.Website;

public partial class SocialFramework
{
    [HttpPost("/home/updatestatus")]
    private async Task<object> UpdateFeed004()
    {
        return Ok();
    }
}
