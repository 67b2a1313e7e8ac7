// ReSharper disable InconsistentNaming

using web_trunk.Web.Enums;

namespace web_trunk.Web.Framework.Models;

public class AssetInfo
{
    public long id { get; set; }
    public string name { get; set; }
    public string description { get; set; }
    public int assetType { get; set; }
    public long price { get; set; }
    public int isForSale { get; set; }
    // the owner of the item (the user who sells it) and whether that is a group (0) or a user (1)
    public long creator { get; set; }
    public int creatorType { get; set; }
    public string creatorName { get; set; }
    // a reseller's listing of the item; null: the creator sells it
    public AssetResale Data { get; set; }
    public long? singlePlayerCreator { get; set; }
    public long? CreatorTargetId { get; set; }
    public int moderationStatus { get; set; }
    public int placeVersion { get; set; }
    public DateTime? created { get; set; }
    public DateTime? updated { get; set; }
    public long upvotes { get; set; }
    public long downvotes { get; set; }
    public AssetVotesResponse Votes { get; set; }
    public string ImageUrl { get; set; }

    public class AssetResale
    {
        public long CreatorId { get; set; }
    }
}
