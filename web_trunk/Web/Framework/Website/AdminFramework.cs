/*
 * Admin endpoints for staff: uploading a new asset from a form file, copying an existing asset by
 * id, queuing a re-render, issuing invite keys, and listing asset types. Every mutating endpoint
 * first resolves the caller from the ".ROBLOSECURITY" session cookie and checks the result against
 * the hard-coded Staff and Owners id lists. Uploads and copies go through
 * CreatedAudio.UploadAsset, and copy and re-render then start CreatedAudio.DeliverAndUpdateAssetC0
 * without awaiting it.
 */
using System.Data.Common;
using System.Runtime.CompilerServices;
using System.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Npgsql;
using web_trunk.Framework.Rendering;
using web_trunk.Web.Framework.Asset;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Framework.Website;

[ApiController]
[Route("/admin/")]
public partial class AdminFramework : Controller
{
    /// <summary>
    /// Gets all staff members
    /// </summary>
    public static long[] Staff =
    {
        1469403289,
        1197962970
    };

    /// <summary>
    /// Gets all server owners
    /// </summary>
    public static long[] Owners = {
        23167764
    };

    /// <summary>
    /// Owners count as staff here, so an id listed in either array passes; 0 appears in neither
    /// list and is always rejected.
    /// </summary>
    public static bool IsStaff(long userId) => Staff.Contains(userId) || Owners.Contains(userId);

    [HttpPost("asset/create")]
    public async Task<IActionResult> UploadAsset([FromForm] IFormFile file, [FromForm] string name, [FromForm] string description,
        [FromForm] int assettype, [FromForm] long? creatorid, [FromForm] long? robuxprice, [FromForm] string creatortype, [FromForm] bool isForSale, [FromForm] bool isLimited, [FromForm] bool isLimitedUnique, [FromForm] int? remaining)
    {
        // A missing cookie or unresolved session gives null, which becomes 0 so the next check
        // rejects it.
        var uid = SessionHandler.GetUserIdFromSession(HttpContext.Request.Cookies[".ROBLOSECURITY"]) ?? 0;

        if (!(uid > 0))
            return Unauthorized();

        if (!IsStaff(uid))
            return Unauthorized();

        await Task.CompletedTask;

        var ms = new MemoryStream();
        // The whole upload is buffered in memory before the content type is inspected.
        file.CopyTo(ms);

        // Any content type containing "image" takes this branch regardless of file name, so it is
        // checked before the file name test.
        if (file.ContentType.Contains("image"))
        {
            var content = new MemoryStream();
            await file.CopyToAsync(content);

            // A missing creatorid defaults to 1, and the public-domain flag is always false for
            // uploads.
            await CreatedAudio.UploadAsset((AssetTypeEnum)assettype, name, description, creatorid ?? 1, ms.ToArray(),
                creatortype, robuxprice, false, isLimited, isLimitedUnique, isForSale, file.ContentType, remaining);

            return Ok();
        }
        else if (FilenameTypeChecker.IsAsset(file.FileName))
        {
            // Non-image files are accepted only when FilenameTypeChecker.IsAsset approves the file
            // name; otherwise the request ends in BadRequest.
            var content = new MemoryStream();
            await file.CopyToAsync(content);
            
            await CreatedAudio.UploadAsset((AssetTypeEnum)assettype, name, description, creatorid ?? 1, content.ToArray(),
                creatortype, robuxprice, false, isLimited, isLimitedUnique, isForSale, file.ContentType, remaining);
            
            return Ok();
        }
        
        return BadRequest();
    }


    [HttpPost("asset/copy")]
    public async Task<IActionResult> CopyRobloxAsset([FromForm] long assetId, [FromForm] int? assetVersion)
    {
        var uid = SessionHandler.GetUserIdFromSession(HttpContext.Request.Cookies[".ROBLOSECURITY"]) ?? 0;

        if (!(uid > 0))
            return Unauthorized();

        if (!IsStaff(uid))
            return Unauthorized();

        await Task.CompletedTask;

        var info = await CreatedAudio.GetInfoFromId(assetId);
        // The copy keeps the source's name, description, creator and flags but passes no Robux
        // price.
        var newAssetId = await CreatedAudio.UploadAsset((AssetTypeEnum)info.AssetTypeId, info.Name, info.Description,
                info.Creator.Id, await info.GetContent(), info.Creator.Type, null,
                info.IsPublicDomain, info.IsLimited, info.IsLimitedUnique, info.IsForSale);
        

        // The result is discarded, so the response returns before delivery finishes and failures
        // there do not reach this request.
        _ = CreatedAudio.DeliverAndUpdateAssetC0(newAssetId, false);

        return Ok(new {assetId = newAssetId, message = "Copied"});
    }

    [HttpPost("asset/re-render")]
    public async Task<IActionResult> ReRenderAsset([FromForm] long assetId)
    {
        var uid = SessionHandler.GetUserIdFromSession(HttpContext.Request.Cookies[".ROBLOSECURITY"]) ?? 0;

        if (!(uid > 0))
            return Unauthorized();

        if (!IsStaff(uid))
            return Unauthorized();

        await Task.CompletedTask;
        
        _ = CreatedAudio.DeliverAndUpdateAssetC0(assetId, false);

        return Ok();
    }

    [HttpPost("generate-invite-key")]
    public dynamic GenerateInviteKey()
    {
       var uid = SessionHandler.GetUserIdFromSession(HttpContext.Request.Cookies[".ROBLOSECURITY"]) ?? 0;

       // No separate uid > 0 check is needed because IsStaff(0) is false.
       if (!IsStaff(uid))
           return UserFramework.ReturnErrorCodeStatus();

       return web_trunk.Web.Framework.InviteKeyFramework.GenerateInviteKey(uid);
    }
    
    [HttpGet("asset/types")]
    public Dictionary<int, string> GetAssetTypes()
    {
        var res = new Dictionary<int, string>();
        // Each enum name maps to its integer value; if two names share a value, the later name
        // overwrites the earlier key.
        foreach (var type in Enum.GetNames(typeof(AssetTypeEnum)))
            res[(int)Enum.Parse(typeof(AssetTypeEnum), type)] = type;

        return res;
    }

}
