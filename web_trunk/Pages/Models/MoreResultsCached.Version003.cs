/*
 * Loads the game list and resolves an asset's thumbnail from the first line of its text file under
 * the configured thumbnails path, using a placeholder image on any error.
 */
using web_trunk.Pages.Models.APIs;

namespace web_trunk.Pages.Models;

public partial class MoreResultsCached
{
    public dynamic GameList;
    private async Task OnGet003()
    {
        GameList = await DatabaseConns.AssetData.FetchData();
    }

    private string GetGameImage003(long assetId)
    {
        var physicalPath = Web.Settings.WebPath + Web.Settings.ThumbnailsPath + $"/{assetId}.txt";
        try 
		{
			using (StreamReader reader = System.IO.File.OpenText(physicalPath))
			{
				return reader.ReadLine();
			}
		}
		catch 
		{
			return "/assets/places/null.png";
		}
    }
}
