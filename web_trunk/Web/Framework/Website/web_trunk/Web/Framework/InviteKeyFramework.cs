/*
 * Creates, checks and consumes invite keys in the inviteKeys table through Dapper on the shared
 * connection. GenerateInviteKey stores a new GUID as unused and returns it. SetInviteKeyUsed marks
 * a key as used by a given user.
 */
using Dapper;
using Microsoft.AspNetCore.Mvc;
using NpgsqlTypes;

namespace web_trunk.Web.Framework.Website.web_trunk.Web.Framework;

public partial class InviteKeyFramework : ControllerBase
{
    public static string GenerateInviteKey(long creatorId)
    {
        var connection = DatabaseFramework.connection;
        string key = Guid.NewGuid().ToString();
        connection.Execute(/*lang=sql*/ @"INSERT INTO inviteKeys
            (inviteKeyUUID, created, used, usedby, createdby) VALUES (:key, :created, :used, :usedby, :createdby);", 
        new {key, created = DateTime.Now, used = false, usedby = (long?)null, createdby = creatorId});
        connection.Close();
        return key;
    }

    public static async Task<bool> IsInviteKeyValid(string key)
    {
        var connection = DatabaseFramework.connection;

        // When no unused row matches, ExecuteScalarAsync<long> yields 0, so an unknown or
        // already-used key returns false.
        var results = await connection.ExecuteScalarAsync<long>(/*lang=sql*/ @"SELECT inviteKeyID FROM invitekeys WHERE inviteKeyUUID = :key AND used = false", new {key});

        connection.Close();

        return results > 0;
    }

    public static async Task SetInviteKeyUsed(string key, long usedBy)
    {
        var connection = DatabaseFramework.connection;

        await connection.ExecuteAsync(/*lang=sql*/ @"UPDATE inviteKeys SET usedby = :usedBy, used = true WHERE inviteKeyUUID = :key", new {key, usedBy});

        connection.Close();
    }
}
