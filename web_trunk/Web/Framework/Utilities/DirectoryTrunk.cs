namespace web_trunk.Web.Framework.Utilities;

public static class DirectoryTrunk
{
    // under the website's root: <placeId>.txt holds the address of the place's thumbnail
    public const string thumbnailMappingsDirectory = "thumbnail-mappings";
}
