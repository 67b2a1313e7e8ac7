/*
 * Serves the catalog listing, search and purchase endpoints. The listing, counting and search
 * calls each pass a base SELECT and an extra AND filter to GenericFramework, then reshape the
 * dynamic rows into anonymous objects for JSON. BuyItem claims the product in
 * currentAssetsBeingPurchased and reads the asset on a connection supplied by
 * GenericFramework.ArgumentedConnection. It then debits the buyer, credits the owner and inserts a
 * new owned asset row for the buyer. The failure branches and the normal end remove the product's
 * claim again.
 */
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Roblox;

namespace web_trunk.Web.Framework.Website;

[ApiController]
[Route("/")]
public partial class CatalogFramework : ControllerBase
{
    /// <summary>
    /// Maps a product id to the buyer whose purchase of it is in progress. It is keyed by product
    /// rather than buyer, so while one request holds a product's entry, any other request for that
    /// product takes the 403 branch in BuyItem.
    /// </summary>
    public static System.Collections.Concurrent.ConcurrentDictionary<long, long> currentAssetsBeingPurchased = new();

    /// <summary>
    /// Pages for-sale assets ordered by created. Select is deferred, so the casts on the dynamic
    /// fields run, and can throw, only when the result is enumerated. Price and LowestPrice both
    /// come from robuxprice, and every asset carries the same fixed creator block.
    /// </summary>
    public static async Task<IEnumerable<object>> GetCatalogAssetsByPage(
        int limit,
        long pageNumber = 1
    )
    {
        // LastUpdated is written as two-digit month, two-digit day and four-digit year, separated
        // by slashes.
        return (
            await GenericFramework.ReturnSortedDataFromDatabase(
                "SELECT * FROM assets",
                "AND isForSale = 1",
                "created",
                limit,
                pageNumber
            )
        ).Select(
            (x) =>
                new
                {
                    AssetId = (long)x.id,
                    Name = (string)x.name,
                    AssetTypeId = (int)x.type,
                    Creator = new
                    {
                        CreatorType = 0,
                        CreatorTargetId = 1,
                        Name = "Roblox",
                    },
                    Price = (long)x.robuxprice,
                    LowestPrice = (long)x.robuxprice,
                    LastUpdated = ((DateTime)x.lastupdated).ToString("MM/dd/yyyy"),
                }
        );
    }

    /// <summary>
    /// Uses the same isForSale filter as GetCatalogAssetsByPage, so the count matches the rows that
    /// paging walks through.
    /// </summary>
    public static long CountCatalogAssets()
    {
        return GenericFramework.CountFromTable("assets", "AND isForSale = 1");
    }

    /// <summary>
    /// Lists userId's assets of one type ordered by created, and reports IsForSale as false for
    /// every item whatever the row holds.
    /// </summary>
    public static async Task<object> GetUserInventoryForAssetType(int assetType, long userId)
    {
        return (
            await GenericFramework.ReturnSortedDataFromDatabase(
                "SELECT * FROM assets",
                $"AND ownerUserId = {userId} AND type = {assetType}",
                "created",
                -1,
                1,
                false
            )
        ).Select((x) => new { AssetId = (long)x.id, Name = (string)x.name, IsForSale = false });
    }

    [HttpGet("catalog/meta-data")]
    public ActionResult<object> ReturnCatalogMetadata()
    {
        return new
        {
            Spotlight = new
            {
                AssetId = 1,
                ImageUrl = $"{Settings.BaseUrl}/{Settings.CdnBaseUrl}/400x400png.png",
                Name = "cool",
            },
        };
    }

    [HttpGet("catalog/search-options")]
    public ActionResult<object> ReturnCatalogSearchOptions()
    {
        // MaxPrice is the largest robuxPrice among for-sale assets.
        return new
        {
            MaxPrice = GenericFramework.GetMaxValueFromTable("assets", "robuxPrice", "isForSale=1"),
        };
    }

    [HttpGet("catalog/items")]
    public async Task<object> ReturnCatalogItems(string Keyword, long PageNumber = 1)
    {
        // Doubling each single quote keeps the keyword inside the SQL string literal, so it's
        // becomes '%it''s%'. A null Keyword interpolates as an empty string, giving '%%', which
        // matches every name. No for-sale filter is added, and the raw rows are returned.
        return await GenericFramework.ReturnSortedDataFromDatabase(
            "SELECT * FROM assets",
            $"AND name LIKE '%{Keyword?.Replace("'", "''")}%'",
            "created",
            -1,
            PageNumber
        );
    }

    [HttpPost("api/item.ashx")]
    public async Task<object> BuyItem(
        string rqtype,
        long productID,
        long expectedCurrency,
        long expectedPrice,
        long expectedSellerID,
        string userAssetID
    )
    {
        long buyerUserId = await RequestFramework.GetAuthenticatedUserIdFromCookies(Request);
        // When the ownership check is true, short-circuiting skips TryAdd, so there is no claim to
        // remove. When TryAdd fails, the entry belongs to the other in-flight purchase, and
        // leaving it keeps that purchase's claim.
        if (await EconomyFramework.DoesUserOwnAsset(buyerUserId, productID) || !currentAssetsBeingPurchased.TryAdd(productID, buyerUserId))
        {
            this.Response.StatusCode = 403;
            return new { errorMsg = "You already own this asset." };
        }
        // Each return inside this callback leaves only the callback, so every such branch sets 403
        // and removes the product's claim itself.
        GenericFramework.ArgumentedConnection((conn) =>
        {
            // give item, take money
            NpgsqlCommand cmdAssetByUserId = new NpgsqlCommand(
                "SELECT robuxPrice, ownerUserId, type FROM assets WHERE id = @productID"
            );
            cmdAssetByUserId.Parameters.AddWithValue("productID", productID);
            cmdAssetByUserId.Connection = conn;
            NpgsqlDataReader readerAssetByUserId = cmdAssetByUserId.ExecuteReader();
            long buyerOriginalBalance = UserFramework.GetBalance(buyerUserId);

            if (readerAssetByUserId.Read())
            {
                long assetPrice = (long)readerAssetByUserId["robuxPrice"];
                long sellerUserId = (long)readerAssetByUserId["ownerUserId"];
                int assetType = (int)readerAssetByUserId["type"];

                // The seller the client expected must equal the asset's stored ownerUserId.
                if (expectedSellerID != sellerUserId)
                {
                    this.Response.StatusCode = 403;
                    currentAssetsBeingPurchased.TryRemove(productID, out _);
                    return;
                }
                long sellerOriginalBalance = UserFramework.GetBalance(sellerUserId);

                // Only currency type 1 is accepted, and the balance read earlier must cover the
                // price, so a balance of 100 against a price of 150 is refused.
                if (!(expectedCurrency == 1 && buyerOriginalBalance >= assetPrice))
                {
                    this.Response.StatusCode = 403;
                    currentAssetsBeingPurchased.TryRemove(productID, out _);
                    return;
                }
                // The reader is closed here because a connection cannot run further commands while
                // a reader is open on it.
                readerAssetByUserId.Close();

                // The WHERE clause repeats the balance check inside the UPDATE, so a balance that
                // has dropped below the price since it was read matches no row. A zero result is
                // treated as a refused debit, and nothing else is changed.
                if (GenericFramework.Insert($"UPDATE users SET robux = robux - {assetPrice} WHERE id = {buyerUserId} AND robux >= {assetPrice}", conn) == 0)
                {
                    this.Response.StatusCode = 403;
                    currentAssetsBeingPurchased.TryRemove(productID, out _);
                    return;
                }
                // The seller is credited only after the debit has gone through.
                GenericFramework.Insert($"UPDATE users SET robux = robux + {assetPrice} WHERE id = {sellerUserId}", conn);

                // The buyer gets a new row of the same type that is not for sale and priced at
                // zero, with productID in the name column.
                GenericFramework.Insert(
                    $"INSERT INTO assets (type, name, ownerUserId, isForSale, robuxPrice) VALUES ({assetType}, {productID}, {buyerUserId}, 0, 0)",
                    conn
                );
            }
            else
            {
                this.Response.StatusCode = 403;
                currentAssetsBeingPurchased.TryRemove(productID, out _);
                return;
            }
        });
        currentAssetsBeingPurchased.TryRemove(productID, out _);
        return new { Status = 0 };
    }

    /// <summary>
    /// Returns all of userId's assets of the given type, ordered by created. The stored fields are
    /// sent next to fixed instanceId, serialNumber, status and description values.
    /// </summary>
    [HttpGet("/users/inventory/list-json")]
    public async Task<object> ListUserInventoryJson(
        int assetTypeId,
        int itemsPerPage,
        int pageNumber,
        string sortOrder,
        long userId
    )
    {
        return (
            await GenericFramework.ReturnSortedDataFromDatabase(
                "SELECT * FROM assets",
                $"AND ownerUserId = {userId} AND type = {assetTypeId}",
                "created",
                -1,
                1,
                false
            )
        ).Select(
            (x) =>
                new
                {
                    assetId = (long)x.id,
                    name = (string)x.name,
                    assetTypeId = (int)x.type,
                    created = ((DateTime)x.created).ToString(),
                    updated = ((DateTime)x.updated).ToString(),
                    instanceId = 1,
                    serialNumber = (int?)null,
                    status = (string?)null,
                    description = "olololol",
                }
        );
    }
}
