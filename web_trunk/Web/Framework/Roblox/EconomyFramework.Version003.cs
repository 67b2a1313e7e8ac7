/*
 * Reads and changes user balances and asset ownership in the user_currency and user_owned_assets
 * tables. Each method takes DatabaseFramework.connection in a using declaration and disposes it on
 * return, so nothing is shared between calls. A purchase first checks affordability. Then, in one
 * transaction, it debits the buyer only if the balance still covers the amount and records
 * ownership. Crediting a seller is a separate call.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using Npgsql;
using System;
using System.Net;
using System.Net.Http;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;
using Dapper;
using System.Linq;

namespace web_trunk.Web.Framework.Roblox
{
    public partial class EconomyFramework
    {
        /// <summary>
        /// Needs the .ROBLOSECURITY cookie. Without it the result is a BadRequest whose body
        /// carries Code 401; otherwise it returns { robux = n } from the row matching that cookie.
        /// </summary>
        [HttpGet("user/currency")]
        private async Task<object> JSON_GetUserCurrency003()
        {
            using var conn = DatabaseFramework.connection;

            if (!Request.Cookies.TryGetValue(".ROBLOSECURITY", out var cookie))
            {
                return BadRequest(new ErrorResponse { Code = 401, Message = "Unauthenticated request" });
            }

            var currentRobux = await conn.ExecuteScalarAsync<int>(@"
        SELECT current_robux
        FROM user_currency
        WHERE cookie = @cookie
        LIMIT 1
    ", new { cookie });

            return new { robux = currentRobux };
        }

        /// <summary>
        /// Equal values pass, so a price of 100 against a balance of 100 returns true. The asset
        /// row must exist, since a missing one leaves asset null before priceRobux is read.
        /// </summary>
        private static bool DoesUserHaveEnoughRobuxToPurchase003(long userId, long assetId)
        {
            using var conn = DatabaseFramework.connection;

            var asset = conn.QueryFirstOrDefault(@"
        SELECT *
        FROM asset_configuration
        WHERE asset_id = @Id
        LIMIT 1
    ", new { Id = assetId });

            var currentRobux = conn.ExecuteScalar<long>(@"
        SELECT current_robux
        FROM user_currency
        WHERE user_id = @Id
    ", new { Id = userId });

            return (asset.priceRobux <= currentRobux);
        }

        private static async Task<bool> DoesUserOwnAsset003(long userId, long assetId)
        {
            using var conn = DatabaseFramework.connection;

            var ownedAssets = await conn.QueryAsync(@"
        SELECT asset_id
        FROM user_owned_assets 
        WHERE user_id = @Id", new { Id = userId });

            // All owned ids are fetched and matched in memory, so duplicate rows still give true
            // and a user with none gives false.
            return ownedAssets.Any(owned => (long)owned.asset_id == assetId);
        }


        private static async Task GiveSellerCurrencyForItem003(double amountToAdd, long sellerId)
        {
            using var conn = DatabaseFramework.connection;

            // Adding inside a single UPDATE keeps concurrent credits from overwriting each other.
            // A seller without a user_currency row matches nothing, and the call finishes without
            // error.
            await conn.ExecuteAsync(@"
        UPDATE user_currency
        SET current_robux = current_robux + @Amount
        WHERE user_id = @SellerId
    ", new { Amount = amountToAdd, SellerId = sellerId });
        }

        private static async Task<bool> PurchaseItem003(long userId, long assetId, long amountToRemove)
        {
            using var conn = DatabaseFramework.connection;

            var totalRobux = await conn.ExecuteScalarAsync<int>(@"
        SELECT current_robux 
        FROM user_currency 
        WHERE user_id = @Id
    ", new { Id = userId });

            if (DoesUserHaveEnoughRobuxToPurchase(userId, assetId))
            {
                // Update both assets and currency in one transaction
                using var transaction = conn.BeginTransaction();

                // The current_robux >= @Amount guard rechecks the balance inside the write itself.
                // With 50 held and 80 asked, no row changes and false is returned; disposing the
                // uncommitted transaction then rolls it back, so no ownership row is added.
                // Otherwise the commit below makes the debit and the ownership row visible
                // together.
                if (await conn.ExecuteAsync(@"
            UPDATE user_currency 
            SET current_robux = current_robux - @Amount, 
                robux_spent = robux_spent + @Amount
            WHERE user_id = @Id AND current_robux >= @Amount
        ", new { Amount = amountToRemove, Id = userId }, transaction) == 0)
                    return false;

                await conn.ExecuteAsync(@"
            INSERT INTO user_owned_assets (asset_id, user_id) 
            VALUES (@AssetId, @UserId)
        ", new { AssetId = assetId, UserId = userId }, transaction);

                await transaction.CommitAsync();
                return true;
            }

            return false;
        }

        private static long GetRobuxFromUserCookie003(string Cookie)
        {
            using var conn = DatabaseFramework.connection;

            // Honestly, it just never returns null unless not found, this is fine.
            var result = conn.QueryFirstOrDefault(@"
        SELECT current_robux
        FROM user_currency
        WHERE cookie = @cookie
        LIMIT 1
    ", new { cookie = Cookie });

            // An unknown cookie yields 0, the same as an empty balance. The user-id lookup below
            // behaves the same way.
            if (result == null)
            {
                // User doesn't exist in the database, this should never be possible but handle it anyway.
                return 0;
            }
            return result.current_robux;
        }

        private static long GetRobuxFromUserId003(long userId)
        {
            using var conn = DatabaseFramework.connection;

            // Honestly, it just never returns null unless not found, this is fine.
            var result = conn.QueryFirstOrDefault(@"
        SELECT current_robux
        FROM user_currency
        WHERE user_id = @id
        LIMIT 1
    ", new { id = userId });
            if (result == null)
            {
                // User doesn't exist in the database, this should never be possible but handle it anyway.
                return 0;
            }
            return (long)result.current_robux;
        }
    }
}
