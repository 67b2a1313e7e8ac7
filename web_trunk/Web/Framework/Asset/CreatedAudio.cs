using System.Text.Json.Nodes;
using Dapper;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Roblox;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Framework.Asset;

// Stores uploaded assets (the row in assets, the file in Settings.AssetsPath/assets/<id>, which /asset delivers),
// reads an asset's info and content from the asset site (Settings.AssetDeliveryUrl: its marketplace/productinfo
// and /asset), and renders an asset again through RCC (SoapFramework), saving the render as its thumbnail.
public static class CreatedAudio
{
    // the asset site answers a game server (Roblox/WinInet, Requester: Server) without a log-in
    static readonly HttpClient AssetSite = new()
    {
        DefaultRequestHeaders = { { "User-Agent", "Roblox/WinInet" }, { "Requester", "Server" } }
    };

    public class AssetCreator
    {
        public long Id { get; set; }
        public string Type { get; set; }
    }

    // an asset as the asset site describes it
    public class AssetDetails
    {
        public long AssetId { get; set; }
        public int AssetTypeId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public AssetCreator Creator { get; set; }
        public bool IsPublicDomain { get; set; }
        public bool IsLimited { get; set; }
        public bool IsLimitedUnique { get; set; }
        public bool IsForSale { get; set; }

        // the asset's file, from the asset site's /asset
        public Task<byte[]> GetContent() => AssetSite.GetByteArrayAsync($"{Settings.AssetDeliveryUrl}/asset/?id={AssetId}");
    }

    public static Task<long> UploadAsset(AssetTypeEnum type, string name, long creatorId, byte[] content, string contentType,
        bool isForSale, long? price = null)
        => UploadAsset(type, name, "", creatorId, content, "User", price, false, false, false, isForSale, contentType);

    // stores a new asset owned by creatorId and returns its id
    public static async Task<long> UploadAsset(AssetTypeEnum type, string name, string description, long creatorId, byte[] content,
        string creatorType, long? price, bool isPublicDomain, bool isLimited, bool isLimitedUnique, bool isForSale, string contentType = null, int? remaining = null)
    {
        await using var conn = DatabaseFramework.connection;
        var assetId = await conn.ExecuteScalarAsync<long>(
            @"INSERT INTO assets (name, description, type, robuxprice, isforsale, owneruserid, creatortype, islimited, islimitedunique, contenttype, ispublicdomain, remaining)
              VALUES (@name, @description, @type, @price, @isForSale, @creatorId, @creatorType, @isLimited, @isLimitedUnique, @contentType, @isPublicDomain, @remaining)
              RETURNING id",
            new { name, description = description ?? "", type = (int)type, price = price ?? 0, isForSale = isForSale ? 1 : 0, creatorId,
                creatorType = creatorType ?? "User", isLimited, isLimitedUnique, contentType, isPublicDomain, remaining });

        var folder = Path.Combine(Settings.AssetsPath, "assets");
        Directory.CreateDirectory(folder);
        await File.WriteAllBytesAsync(Path.Combine(folder, assetId.ToString()), content);
        return assetId;
    }

    // the asset's info from the asset site's marketplace/productinfo
    public static async Task<AssetDetails> GetInfoFromId(long assetId)
    {
        var info = JsonNode.Parse(await AssetSite.GetStringAsync($"{Settings.AssetDeliveryUrl}/marketplace/productinfo?assetId={assetId}"),
            new JsonNodeOptions { PropertyNameCaseInsensitive = true });
        return new AssetDetails
        {
            AssetId = assetId,
            AssetTypeId = (int)info["AssetTypeId"],
            Name = (string)info["Name"],
            Description = (string)info["Description"] ?? "",
            Creator = new AssetCreator
            {
                Id = (long?)info["Creator"]?["Id"] ?? (long?)info["CreatorTargetId"] ?? 0,
                Type = (string)info["Creator"]?["CreatorType"] ?? (string)info["CreatorType"] ?? "User"
            },
            IsPublicDomain = (bool?)info["IsPublicDomain"] ?? false,
            IsLimited = (bool?)info["IsLimited"] ?? false,
            IsLimitedUnique = (bool?)info["IsLimitedUnique"] ?? false,
            IsForSale = (bool?)info["IsForSale"] ?? false
        };
    }

    // renders the asset (or place) through RCC and saves the render as its thumbnail
    public static async Task DeliverAndUpdateAssetC0(long assetId, bool isPlace)
    {
        var jobName = Guid.NewGuid().ToString();
        if (isPlace)
            await AssetFramework.SavePlaceRender(assetId, await SoapFramework.RequestPlaceRender(assetId, 60, jobName));
        else
            await AssetFramework.SaveAssetRender(assetId, await SoapFramework.RequestAssetRender(assetId, 60, jobName));
    }
}
