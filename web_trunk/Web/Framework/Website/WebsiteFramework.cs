namespace web_trunk.Web.Framework.Website;

public static class WebsiteFramework
{
    // the address of the stored image (an asset of its own), as /asset delivers it
    public static string GetAssetImage(long imageId) => $"{Settings.BaseUrl}/asset/?id={imageId}";
}
