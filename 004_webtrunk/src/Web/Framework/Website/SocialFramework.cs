using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace web_trunk.Web.Framework.Website;

[ApiController]
[Route("/")]
public class SocialFramework : ControllerBase
{
    [HttpPost("/home/updatestatus")]
    public async Task<object> UpdateFeed()
    {
        return Ok();
    }
}
