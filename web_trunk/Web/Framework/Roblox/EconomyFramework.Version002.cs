/*
 * Part of EconomyFramework: reports a user's currency and carries out item purchases. A purchase
 * first checks inventory ownership, then reads the balance, then charges with one conditional
 * UPDATE. Only when a row is charged does it insert the inventory row. The helpers block on
 * UserController's tasks with Result and return the user's currency_robux.
 */
using web_trunk.Objects;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using System;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using web_trunk.Pages.Models;
using web_trunk.Services;
using web_trunk.Services.Internal;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;
using System.Threading.Tasks;

namespace web_trunk.Web.Framework.Roblox
{
    public partial class EconomyFramework
    {
        /// <summary>
        /// Passes the entire Cookie header string to GetUserByCookie, not one cookie's value.
        /// </summary>
        [HttpGet("user/currency")]
        private async Task<object> JSON_GetUserCurrency002()
        {
            if (Request.Headers.TryGetValue("Cookie", out var cookieValue))
            {
                // Any user found by the header yields its balance. If the call returns null,
                // reading currency_robux throws.
                return Ok(new
                {
                    robux = (await UserController.GetUserByCookie(cookieValue)).currency_robux,
                });
            }

            // return default
            return Ok(new
            {
                robux = 0
            });

        }

        /// <summary>
        /// Blocks on GetUserById. The check passes when price equals balance, e.g. price 100 and
        /// balance 100 give true, while 101 gives false.
        /// </summary>
        private static bool DoesUserHaveEnoughRobuxToPurchase002(
            long userId,
            long assetId)
        {
            // 1. Resolve Asset Price
            rbx_asset asset = AssetService.GetAssetObject(assetId);

            // 2. Resolve User Robux
            rbx_user user = UserController.GetUserById(userId).Result;
            


            // 3. The price must not exceed the user's Robux
            return asset.price_robux <= user.currency_robux;
        }

        /// <summary>
        /// Counts only inventory rows with bIsSaleable true, so a row stored with false does not
        /// count as owned. The method has no await, so it finishes synchronously before returning
        /// its task.
        /// </summary>
        private static async Task<bool> DoesUserOwnAsset002(long userId, long assetId)
        {
            NpgsqlDataReader sqlReader = null;
            using (var Con = DatabaseFramework.connection)
            {
                Con.Open();
                using (var Command = new NpgsqlCommand("SELECT 1 FROM user_inventory WHERE assetid = @assetid AND userid = @userid AND bIsSaleable = @bIsSaleable LIMIT 1;", Con))
                {
                    Command.Parameters.AddWithValue("assetid", assetId);
                    Command.Parameters.AddWithValue("userid", userId);
                    Command.Parameters.AddWithValue("bIsSaleable", true);
                    sqlReader = Command.ExecuteReader();
                    // HasRows is enough here because the query selects a constant, and the reader
                    // is closed before either return.
                    if (sqlReader.HasRows)
                    {
                        sqlReader.Close();
                        return true;
                    }
                    else
                    {
                        sqlReader.Close();
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns an anonymous result in every path. A failed purchase has purchased false and a
        /// reason. A success also carries transactionVerb and the new balance. amountToRemove is
        /// charged as given and is not looked up from the asset.
        /// </summary>
        private static async Task<object> PurchaseItem002(
            long userId,
            long assetId,
            long amountToRemove
            )
        {
            // 1. Check if User already owns the Asset or if bIsSaleable is true for this particular asset in their inventory
            if (await DoesUserOwnAsset(userId, assetId))
            {
                // Owned items are rejected before any balance is read or charged.
                return (new
                {
                    purchased = false,
                    shortfallPrice = 0,
                    reason = "AlreadyOwned"
                });
            } else
            {
                // 1. Check if User has enough Robux, if not, return
                long robux = GetRobuxFromUserId(userId);

                // Example: balance 40 and amount 100 give shortfallPrice 60.
                if(robux < amountToRemove)
                {
                    return (new
                    {
                        purchased = false,
                        shortfallPrice = amountToRemove - robux,
                        reason = "NotEnoughRobux"
                    });
                } 
                
                // 2. If are, perform a transaction worth X - X+Z; where X is the robux we're getting from the the user and their total Robux count; 
                //    and Z is the asset price, then purchase inventory for the user.
                robux -= amountToRemove;

                // update user's currency
                using (var Con = DatabaseFramework.connection)
                {
                    // Uses its own connection, separate from the inventory insert below.
                    Con.Open();
                    // charged in the one statement, so that two purchases at once can't both pay with the same balance
                    using (var Command = new NpgsqlCommand("UPDATE authentication_tickets SET currency_robux = currency_robux - @amount WHERE userid = @userid AND currency_robux >= @amount;", Con))
                    {
                        Command.Parameters.AddWithValue("amount", amountToRemove);
                        Command.Parameters.AddWithValue("userid", userId);
                        // Zero affected rows means no row had this userid with at least the
                        // amount, e.g. the balance dropped after the earlier read. No inventory
                        // row is added in that case.
                        if (Command.ExecuteNonQuery() == 0)
                            return (new { purchased = false, shortfallPrice = 0, reason = "NotEnoughRobux" });
                    }
                }

                // update user's inventory
                using (var Con = DatabaseFramework.connection)
                {
                    Con.Open();
                    // Runs on a second connection after the charge is already applied. Both flags
                    // are fixed: the item is saleable and is not a device key.
                    using (var Command = new NpgsqlCommand("INSERT INTO user_inventory (userid, assetid, bIsSaleable, bIsDeviceSecurityFeatureKey) VALUES (@userid, @assetid, @bIsSaleable, @bIsDeviceSecurityFeatureKey);", Con))
                    {
                        Command.Parameters.AddWithValue("userid", userId);
                        Command.Parameters.AddWithValue("assetid", assetId);
                        Command.Parameters.AddWithValue("bIsSaleable", true);
                        Command.Parameters.AddWithValue("bIsDeviceSecurityFeatureKey", false);

                        Command.ExecuteNonQuery();
                    }
                }

                // newRobuxBalance is computed from the balance read before the UPDATE minus the
                // amount. It is not read back from the table.
                return (new
                {
                    newRobuxBalance = robux,
                    shortfallPrice = 0,
                    transactionVerb = "Purchased",
                    reason = "NotAlreadyOwned",
                    purchased = true
                });
            }
        }

        /// <summary>
        /// Blocks on the cookie lookup and returns the balance boxed as object.
        /// </summary>
        private static object GetRobuxFromUserCookie002(string Cookie)
        {
            rbx_user user = UserController.GetUserByCookie(Cookie).Result;
            return user.currency_robux;
        }

        /// <summary>
        /// Blocks on the id lookup and is used by PurchaseItem002 for the pre-check.
        /// </summary>
        private static long GetRobuxFromUserId002(long userId)
        {
            rbx_user user = UserController.GetUserById(userId).Result;
            return user.currency_robux;
        }
    }
}
