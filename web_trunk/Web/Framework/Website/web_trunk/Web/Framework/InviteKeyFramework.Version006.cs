/*
 * Stores single-use invite keys in the user_invite_key table through the shared static
 * DatabaseFramework connection. Generating a key inserts it with its creator, validation looks for
 * a matching unused row, and marking a key used records who redeemed it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dapper;
using Microsoft.AspNetCore.Mvc;

namespace web_trunk.Web.Framework.Website.web_trunk.Web.Framework
{
    public partial class InviteKeyFramework
    {
        private static string GenerateInviteKey006(long creatorId)
        {
            // Removing the GUID's hyphens leaves the fixed prefix followed by 32 hex digits.
            string inviteKey = "Elrodor-" + Guid.NewGuid().ToString().Replace("-", "");
            DatabaseFramework.connection.Execute(
                "INSERT INTO user_invite_key (invite_key, creator_id) VALUES (:key, :creator)",
                new { key = inviteKey, creator = creatorId });
            return inviteKey;
        }

        private static async Task<bool> IsInviteKeyValid006(string key)
        {
            var result = await DatabaseFramework.connection.QueryAsync(
                "SELECT * FROM user_invite_key WHERE invite_key = :key AND used = false",
                new { key });
            // An unknown key and an already used key both give false.
            return result.Any();
        }

        private static async Task SetInviteKeyUsed006(string key, long usedBy)
        {
            // The update matches on the key alone, so an unknown key changes no rows.
            await DatabaseFramework.connection.ExecuteAsync(
                "UPDATE user_invite_key SET used = true, used_by = :usedby WHERE invite_key = :key",
                new { key, usedby = usedBy });
        }
    }
}
