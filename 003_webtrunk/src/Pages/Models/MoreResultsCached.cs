namespace web_trunk.Pages.Models;

public class MoreResultsCached : PageModel
{
    public AuthenticationModel AuthModel;
    public dynamic GameList;
    public async Task OnGet()
    {
        var assetData = DatabaseConns.AssetData.FetchData();
        GameList = await assetData;
    }

    public string GetGameImage(long assetId)
    {
        var physicalPath = Startup.webAppRootDir + DataConstants.thumbnailMappingsDirectory + $"/{assetId}.txt";
        try 
		{
			using (StreamReader SampleFile = System.IO.File.OpenText(physicalPath))
			{
				return SampleFile.ReadLine();
			}
		}
		catch 
		{
			return "/assets/places/null.png";
		}
    }
}
