using Microsoft.AspNetCore.Mvc;
using Npgsql;

namespace web_trunk.Web.Framework.Website.web_trunk.Web.Framework
{

    public partial class LoginRequest {
    }

    /// <summary>
    /// Key is scoped to a single user and can be created by anyone.
    /// </summary>

    public partial class InviteKeyFramework {
        /// <summary>
        /// Creates an invite key for a user.
        /// </summary>
        /// <param name="creatorId">Id of user who created the invite key.</param>
        /// <returns>New invite key.</returns>
        private static string GenerateInviteKey003(long creatorId)
        {
            Guid InviteKey = Guid.NewGuid();
            using var conn = DatabaseFramework.connection;
            using var cmd = new NpgsqlCommand("INSERT INTO \"InviteKeys\" (\"Key\", \"CreatorId\", \"IsValid\") VALUES (@Key, @CreatorId, @IsValid);", conn);
            cmd.Parameters.AddWithValue("@Key", InviteKey.ToString());
            cmd.Parameters.AddWithValue("CreatorId", creatorId);
            cmd.Parameters.AddWithValue("IsValid", true);
            cmd.ExecuteNonQuery();
            return InviteKey.ToString();
        }

        /// <summary>
        /// Gets if a user's invite key is valid.
        /// </summary>
        /// <param name="key">Invite key from user.</param>
        /// <returns>Boolean.</returns>
        static private async Task<bool> IsInviteKeyValid003(string key)
        {
            var results = await UserFramework.FetchAll("SELECT 1 FROM \"InviteKeys\" WHERE \"Key\" = @key AND \"IsValid\" = true;", "key", key);
            return results.Count() > 0;
        }

        /// <summary>
        /// Set an invite key as used.
        /// </summary>
        /// <param name="key">Invite key.</param>
        static private async Task SetInviteKeyUsed003(string key, long usedBy)
        {
            await UserFramework.execute("UPDATE \"InviteKeys\" SET \"IsValid\" = @IsValid, \"UsedById\" = @UsedById WHERE \"Key\" = @Key;", "IsValid", false, "UsedById", usedBy, "Key", key);
        }
    }
}
