using Microsoft.AspNetCore.Mvc;
using web_trunk.Framework.Rendering;
using Npgsql;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Framework.Roblox;

[ApiController]
[Route("/api/v1")]
public partial class EconomyFramework : ControllerBase
{
    [HttpGet("user/currency")]
    public async Task<object> JSON_GetUserCurrency()
    {
        var userSession = SessionHandler.FetchSession(Request, Response);
        if (userSession == null)
            return new NotFoundResult();

        return new
        {
            robux = userSession.Robux
        };
    }

    public static bool DoesUserHaveEnoughRobuxToPurchase(long userId, long assetId)
    {
        var robuxUser = DbFunctions.FetchUserDataValue(userId, "robux");
        var assetInfo = DbFunctions.FetchAssetInfo(assetId);
        
        if (robuxUser == null || assetInfo == null)
            return false;
        
        if (assetInfo.price == 0) // block free items
            return false;
        
        return (long)robuxUser >= assetInfo.price;
    }
    
    public static async Task<bool> DoesUserOwnAsset(long userId, long assetId)
    {
        try
        {
            var ownsAssetCode = DatabaseFramework.connection.CreateCommand();
            ownsAssetCode.CommandText =
                "SELECT COUNT(*) FROM assets WHERE owneruserid = $1 AND (id = $2 OR name = $2::text)";
            ownsAssetCode.Parameters.AddWithValue(userId);
            ownsAssetCode.Parameters.AddWithValue(assetId);
            
            await ownsAssetCode.PrepareAsync();
            return (long)(await ownsAssetCode.ExecuteScalarAsync() ?? 0) >= 1;
        }
        catch (NpgsqlOperationInProgressException _)
        {
            // try again
            return await DoesUserOwnAsset(userId, assetId);
        }
    }
    
    public static async Task GiveSellerCurrencyForItem(double amountToAdd, long sellerId)
    {
        const int marketplaceFee = 30;
        var fee = (int)(amountToAdd * marketplaceFee) / 100;
        var newAmount = fee != 0 ? amountToAdd - fee : amountToAdd;
            
        DbFunctions.ChangeUserDataValue("robux", sellerId, (current) => 
            current == null ? (long) newAmount : (long) Convert.ToDouble(current) + newAmount);
                    
    }
    
    public static async Task<bool> PurchaseItem(long userId, long assetId, long amountToRemove)
    {
        // check if asset is free or if there is already an exception
        var assetInfo = DbFunctions.FetchAssetInfo(assetId);

        if (assetInfo == null)
            return false;

        var moderationCheck = DbFunctions.VerifyAssetComplianceAgainstModeration(assetId);

        if (moderationCheck != null && moderationCheck.Value.StatusCode != 0)
            return false;
        
        // remove robux from the buyer
        DbFunctions.ChangeUserDataValue("robux", userId, (current) => 
            current == null ? throw new InvalidOperationException() : (long) Convert.ToDouble(current) - amountToRemove);

        // again, safety checks in-place
        if (assetInfo.Data != null)
        {
            // free robux. hasn't been migrated yet (targetId for single-player items)
            DbFunctions.ChangeUserDataValue("robux", assetInfo.Data.CreatorId, (current) =>
                current == null
                    ? throw new InvalidOperationException()
                    : (long)Convert.ToDouble(current) + amountToRemove);
        } else if (assetInfo.singlePlayerCreator.HasValue)
        {
            // central currency for single-player items
            DbFunctions.ChangeUserDataValue("robux", assetInfo.singlePlayerCreator.Value, (current) =>
                current == null
                    ? throw new InvalidOperationException()
                    : (long)Convert.ToDouble(current) + amountToRemove);
        }
        else
        {
            // central currency
            DbFunctions.ChangeUserDataValue("robux", 1, (current) =>
                current == null
                    ? throw new InvalidOperationException()
                    : (long)Convert.ToDouble(current) + amountToRemove);
        }
        
        // insert into inventory, safety checks are in-place at the client already
        var assetData = DbFunctions.FetchAssetInfo(assetId);

        if (assetData == null)
            return false;
        try
        {
            {
                var insertIntoInventory = DatabaseFramework.connection.CreateCommand();
                insertIntoInventory.CommandText = "INSERT INTO inventory(inventoryitemassetid,itemtype,description,createdby,owner) VALUES($1,$2,$3,$4,$5)";
                    
                insertIntoInventory.Parameters.AddWithValue(assetId);
                insertIntoInventory.Parameters.AddWithValue(assetData.assetType);
                insertIntoInventory.Parameters.AddWithValue(assetData.description ?? "");
                insertIntoInventory.Parameters.AddWithValue(assetData.Data != null ? assetData.Data.CreatorId : userId);
                insertIntoInventory.Parameters.AddWithValue(userId);
                    
                await insertIntoInventory.PrepareAsync();
                await insertIntoInventory.ExecuteNonQueryAsync();
            }

            // increment sales
            {
                var insertIntoPurchaseLog = DatabaseFramework.connection.CreateCommand();
                insertIntoPurchaseLog.CommandText = "UPDATE assetinfo SET sales = sales + 1 WHERE assetid = $1";

                insertIntoPurchaseLog.Parameters.AddWithValue(assetId);

                await insertIntoPurchaseLog.PrepareAsync();
                await insertIntoPurchaseLog.ExecuteNonQueryAsync();
            }

            var hasPromotedReseller = assetInfo!.Data != null;

            {
                var insertRevenueIntoDatabase = DatabaseFramework.connection.CreateCommand();
                insertRevenueIntoDatabase.CommandText =
                    "INSERT INTO purchaselog(assetid,typeofpurchase,assettype,amountpaid,time,advertisement,recipient,sender) VALUES($1,$2,$3,$4,$5,$6,$7,$8)";

                insertRevenueIntoDatabase.Parameters.AddWithValue(assetId);
                insertRevenueIntoDatabase.Parameters.AddWithValue(hasPromotedReseller ? "Ad Buy" : "New");
                insertRevenueIntoDatabase.Parameters.AddWithValue(assetInfo.assetType);
                insertRevenueIntoDatabase.Parameters.AddWithValue(amountToRemove);
                insertRevenueIntoDatabase.Parameters.AddWithValue(DateTime.Now);
                insertRevenueIntoDatabase.Parameters.AddWithValue(hasPromotedReseller ? "(advertised innacuracy too...)" : "");
                insertRevenueIntoDatabase.Parameters.AddWithValue(hasPromotedReseller ? assetInfo.CreatorTargetId ?? assetInfo.creator : assetInfo.creator); // currently not correct since `sellerid` is NEVER defined

                // show the true source of the resell: not the original author rather the person who refounded it back into the marketplace
                insertRevenueIntoDatabase.Parameters.AddWithValue(assetInfo.creator);
                
                await insertRevenueIntoDatabase.PrepareAsync();
                await insertRevenueIntoDatabase.ExecuteNonQueryAsync();
            }

            return true; // Success
        }
        catch (PostgresException e)
        {
            Console.WriteLine(e);
            return false;
        }
    }
    
    public static long GetRobuxFromUserCookie(string Cookie)
    {
        var userId = SessionHandler.GetUserIdFromSession(Cookie);
        if (userId == null)
            return -1;
        
        return Convert.ToInt64(DbFunctions.FetchUserDataValue((long) userId, "robux") ?? 0);
    }
    
    public static long GetRobuxFromUserId(long userId)
    {
        return Convert.ToInt64(DbFunctions.FetchUserDataValue(userId, "robux") ?? 0);
    }
}
