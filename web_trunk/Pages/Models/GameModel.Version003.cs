/*
 * Loads a game's details for its page and resolves its thumbnail path. OnGet003 authenticates,
 * flags mobile browsers from the User-Agent, reads the asset, looks up the creator's username and
 * formats both dates. GetGameImage003 returns the first line of a per-asset mapping text file.
 */
using System.Collections.Concurrent;
using web_trunk.Web.Framework.Utilities;
using web_trunk.Pages.Models.APIs;

namespace web_trunk.Pages.Models;

public partial class GameModel
{
    private async Task<IActionResult> OnGet003(long assetId)
    {
        AuthReturn authReturn = await AuthModel.FetchUserData(UnifiedAuthType.OnlyWebsite);
        if (authReturn.IsRedirect)
        {
            return authReturn.ActionResult;
        }

        // The header is lowercased so the substring checks match any casing, and a missing header
        // becomes an empty string, which leaves IsMobile false.
        var userAgent = HttpContext.Request.Headers["User-Agent"].ToString().ToLower();
        IsMobile = userAgent.Contains("mobile") || userAgent.Contains("android") || userAgent.Contains("iphone");

        assetInfo = DatabaseConns.AssetData.FetchAssetInfoFromDatabase(assetId);
        var creationDate = assetInfo.creation_date;
        var updatedDate = assetInfo.updated_date;
        var userInfo = DatabaseConns.GlobalUserInfo.FetchUserInfoFromDatabase(assetInfo.creator_id);

        creatorUsername = userInfo.username;
        formattedCreationDate = DateUtilities.OnFormatDate(creationDate);
        formattedUpdateDate = DateUtilities.OnFormatDate(updatedDate);

        return Page();
    }

    private string GetGameImage003(long assetId)
    {
        var physicalPath = Path.Combine(Startup.webAppRootDir, DirectoryTrunk.thumbnailMappingsDirectory, $"{assetId}.txt");
        try 
		{
			using (StreamReader reader = System.IO.File.OpenText(physicalPath))
			{
				return reader.ReadLine();
			}
		}
		catch 
		{
			// Any failure to open or read the mapping file, such as a missing file, falls back to
			// the placeholder image.
			return "/assets/places/null.png";
		}
    }
}
