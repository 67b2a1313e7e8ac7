/*
 * Stores and serves asset data. It looks up asset metadata in the assets table, queries ownership
 * in userassets, reads and writes thumbnail files under Settings.AssetsPath, and creates assets by
 * saving the uploaded file and then inserting a row. It also answers GET /asset with the file's
 * bytes. Every database method uses the one shared DatabaseFramework.connection and closes it
 * before it returns. Some of these methods open the connection themselves with OpenAsync, and the
 * others use it in whatever state they find it.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;
using Microsoft.AspNetCore.Http.Extensions;
using web_trunk.Web.Framework.Website;
using web_trunk.Web.Framework.Repositories;
using web_trunk.Web.Framework.Models;
using System.Text.Json;
using System.Text;
using System.Collections.Concurrent;
using Npgsql;
using System.Text.Json.Nodes;
using web_trunk.Web.Framework;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.FileProviders.Physical;
using NpgsqlTypes;
using SixLabors.ImageSharp;

namespace web_trunk.Web.Framework.Roblox;

[ApiController]
[Route("/")]
public partial class AssetFramework : ControllerBase
{
    /// <summary>
    /// Maps an asset type to a render type name: Place gives Place, Plugin and Model give Asset,
    /// and every other value gives Avatar, including numbers that match no enum member.
    /// GetAssetInfoById and AssetDelivery both use this to choose the render folder.
    /// </summary>
    public static string GetRenderTypeForAsset(AssetType assetType)
    {
        switch (assetType)
        {
            case AssetType.Place:
            return RenderTypeExtensions.GetRenderType(RenderType.Place);
            case AssetType.Plugin:
            case AssetType.Model:
            return RenderTypeExtensions.GetRenderType(RenderType.Asset);
            default:
            return RenderTypeExtensions.GetRenderType(RenderType.Avatar);
        }
    }

    /// <summary>
    /// Returns an anonymous metadata object, or null when no asset has this id. The return sits
    /// inside the read loop, so only the first row is used.
    /// </summary>
    public static object GetAssetInfoById(long assetId)
    {
        var connection = DatabaseFramework.connection;
        var command = connection.CreateCommand();

        command.Parameters.AddWithValue("assetId", assetId);

        // The NULL placeholder columns keep the ordinals fixed so that GetXxx(n) below reads the
        // right column. "isforsale = 1" yields a boolean at ordinal 6. COALESCE turns a missing
        // stock count into 0, so GetInt32(14) gets a number.
        command.CommandText = /*lang=sql*/ $@"SELECT id, name, description, NULL, owneruserid, robuxprice, isforsale = 1, islimited, islimitedunique, NULL, NULL, NULL, type, creatortype, COALESCE(remaining, 0) FROM assets WHERE id = :assetId";

        var reader = command.ExecuteReader();

        if (!reader.HasRows)
        {
            reader.Close();
            connection.Close();
            return null;
        }

        while (reader.Read())
        {
            var name = reader.GetString(1);
            var description = reader.GetString(2);

            var creatorid = reader.GetInt64(4);
            // The creator's display name comes from UserRepository, keyed by the owner id at
            // ordinal 4.
            var creatorName = UserRepository.GetUser(creatorid).username;
            var creatortype = reader.GetString(13);

            var remaining = reader.GetInt32(14);
            
            var isForSale = reader.GetBoolean(6);
            var isLimited = reader.GetBoolean(7);
            var isLimitedUnique = reader.GetBoolean(8);

            var assetType = reader.GetInt32(12);
            var robuxprice = reader.GetInt64(5);
            // The stored integer type is cast to AssetType, so an unknown value falls to the
            // Avatar branch.
            var renderType = GetRenderTypeForAsset((AssetType)assetType);

            // Reader and connection must be closed here because the method returns from inside the
            // loop.
            reader.Close();
            connection.Close();

            return new
            {
                Id = assetId,
                RenderTypes = new string[] {renderType}, // LEGACY! DEPRECATED! DO NOT USE!
                Name = name, 
                Description = description,
                creatorName,
                creatorType = creatortype,
                creatorTargetId = creatorid,
                assetTypeId = assetType,
                assetStock = remaining,
                
                isForSale,
                robuxCost = robuxprice,
                isStocked = isLimited || isLimitedUnique
            };
        }
        
        connection.Close();

        return null;
    }

    /// <summary>
    /// Opens the connection, runs an EXISTS query and returns its boolean. True means at least one
    /// assets row has this assetid.
    /// </summary>
    private static async Task<bool> DoesAssetExist004(long assetId)
    {
        var connection = DatabaseFramework.connection;
        await connection.OpenAsync();

        var command = connection.CreateCommand();

        command.Parameters.AddWithValue("assetId", assetId);

        command.CommandText = /*lang=sql*/ $@"SELECT EXISTS(SELECT 1 FROM assets WHERE assetid = :assetId)";

        var result = await command.ExecuteScalarAsync();

        connection.Close();

        return (bool)result;
    }

    /// <summary>
    /// Returns a page-shaped object whose cursors are both null and whose data holds every owned
    /// row, or null when the user owns nothing. The ordinals used are 1 for userAssetId, 2 for
    /// assetId, 3 for created, 4 for userId and 5 for the serial number.
    /// </summary>
    private static async Task<object> GetUserOwnedAssets004(long userId)
    {
        var connection = DatabaseFramework.connection;
        await connection.OpenAsync();

        var command = connection.CreateCommand();

        command.Parameters.AddWithValue("userId", userId);

        command.CommandText = /*lang=sql*/ $@"SELECT * FROM userassets WHERE userid = :userId";

        var reader = command.ExecuteReader();

        if (!reader.HasRows)
        {
            reader.Close();
            await connection.CloseAsync();
            connection.Close();
            return null;
        }

        var ownedAssets = new List<object>();

        while (reader.Read())
        {
            ownedAssets.Add(
            new
            {
                userId = reader.GetInt64(4),
                userAssetId = reader.GetInt64(1),
                assetId = reader.GetInt64(2),
                serialNumber = reader.GetInt32(5),
                created = reader.GetDateTime(3).ToString("o"),
                updated = DateTime.Now.ToString("o")
            });
        }

        reader.Close();

        await connection.CloseAsync();
        connection.Close();

        return new
        {
            previousPageCursor = (string)null,
            nextPageCursor = (string)null,
            data = ownedAssets.ToArray()
        };
    }

    /// <summary>
    /// Returns an ownership object when the user has a matching userassets row, or null otherwise.
    /// If several rows match, each loop pass overwrites data, so the last row read is returned.
    /// </summary>
    private static async Task<object> DoesUserOwnAsset004(long userId, long assetId)
    {
        var connection = DatabaseFramework.connection;
        await connection.OpenAsync();

        var command = connection.CreateCommand();

        command.Parameters.AddWithValue("userId", userId);
        command.Parameters.AddWithValue("assetId", assetId);

        command.CommandText = /*lang=sql*/ $@"SELECT * FROM userassets WHERE userid = :userId AND assetid = :assetId";

        var reader = command.ExecuteReader();

        if (!reader.HasRows)
        {
            reader.Close();
            await connection.CloseAsync();
            connection.Close();
            return null;
        }

        object data = null;

        while (reader.Read())
        {
            data = new
            {
                userAsset = new
                {
                    assetId = reader.GetInt64(2),
                    userAssetId = reader.GetInt64(1),
                    serialNumber = reader.GetInt32(5),
                    owner = new {
                        userId = reader.GetInt64(4)
                    }
                },
                isOwned = true
            };
        }

        reader.Close();

        await connection.CloseAsync();
        connection.Close();

        return data;
    }

    /// <summary>
    /// A new HttpClient is created for each call and disposed afterwards. GetByteArrayAsync throws
    /// on a non-success status, so callers get an exception rather than an empty array.
    /// </summary>
    public static async Task<byte[]> DownloadFileAsync(string url)
    {
        using (HttpClient webClient = new HttpClient())
        {
            return await webClient.GetByteArrayAsync(url);
        }
    }

    /// <summary>
    /// Reads asset-thumbnails/{assetId}.webp, the folder SaveAssetRender writes to, and returns its
    /// bytes as base64. When the file is absent it returns Assets.ErrorPng instead.
    /// </summary>
    public static string GetAssetThumbnailImage(long assetId)
    {
        var renderPath = Path.Combine(Settings.AssetsPath, $"asset-thumbnails/{assetId}.webp");
        if (!System.IO.File.Exists(renderPath))
            return Assets.ErrorPng;

        var assetImage = System.IO.File.ReadAllBytes(renderPath);
        return Convert.ToBase64String(assetImage);
    }

    /// <summary>
    /// Writes the decoded bytes as they are, with no re-encoding, and overwrites any existing place
    /// thumbnail. Convert.FromBase64String throws FormatException on malformed input.
    /// </summary>
    public static async Task SavePlaceRender(long assetId, string base64)
    {
        await System.IO.File.WriteAllBytesAsync($"{Settings.AssetsPath}/place-thumbnails/{assetId}.webp", Convert.FromBase64String(base64));
    }

    /// <summary>
    /// Decodes the base64 data, loads it with ImageSharp in any format the library recognises and
    /// re-encodes it as WebP. FileMode.Create replaces any existing thumbnail. Image.Load throws
    /// when the bytes are not a supported image.
    /// </summary>
    public static async Task SaveAssetRender(long assetId, string base64)
    {
        byte[] bytes = Convert.FromBase64String(base64);

        SixLabors.ImageSharp.Image image = SixLabors.ImageSharp.Image.Load(bytes);

        var fs = new FileStream($"{Settings.AssetsPath}/asset-thumbnails/{assetId}.webp", FileMode.Create);

        await image.SaveAsWebpAsync(fs);

        fs.Close();
        image.Dispose();
    }

    /// <summary>
    /// Returns -1 when the creator is over quota, and otherwise the new asset id. The steps are:
    /// check for badge "1", count the creator's assets, pick the next id, write the file to disk,
    /// then insert the row.
    /// </summary>
    public static async Task<long> CreateAsset(IFormFile file, string name, string description, int assettype, long creatorid, long? robuxprice, string creatortype, bool isforSale, bool isLimited, bool isLimitedUnique, int? remaining)
    {
        var connection = DatabaseFramework.connection;

        var command = connection.CreateCommand();

        command.Parameters.AddWithValue("creatorid", creatorid);

        // The query matches only users whose badges JSON array contains "1". ExecuteScalar returns
        // null when no row matches. If the row matches but bloxyalert is NULL, it returns DBNull,
        // which still counts as having the badge.
        command.CommandText = /*lang=sql*/ $@"SELECT bloxyalert FROM users WHERE userid = :creatorid AND badges @> '[""1""]'";

        var result = command.ExecuteScalar();

        command.CommandText = /*lang=sql*/ $@"SELECT COUNT(*) FROM assets WHERE creatorid = :creatorid";

        var assetCount = command.ExecuteScalar();

        // COUNT(*) comes back as a bigint, hence the long cast. A creator without the badge and
        // with 3 existing assets gets -1; with 2 assets the upload continues.
        if (result is null && (long)assetCount >= 3)
        {
            connection.Close();
            return -1;
        }

        command.CommandText = /*lang=sql*/ $@"SELECT MAX(assetid) FROM assets;";

        var maxAssetId = command.ExecuteScalar();

        // On an empty table MAX returns DBNull, so the first asset gets id 0. Otherwise the next
        // id is one above the highest: a max of 41 gives 42.
        var newAssetId = maxAssetId is DBNull ? 0 : (long)maxAssetId + 1;

        byte[] fileBytes;

        using(var ms = new MemoryStream())
        {
            file.CopyTo(ms);
            fileBytes = ms.ToArray();
        }

        // The file is written before the insert and is named only by the id, with no extension,
        // under the assets folder.
        await System.IO.File.WriteAllBytesAsync($"{Settings.AssetsPath}/assets/{newAssetId}", fileBytes);        

        using var dbcmd = connection.CreateCommand();

        dbcmd.CommandText = @"INSERT INTO assets 
            (
                assetid,
                name,
                description,
                hash,
                price,
                created,
                forsale,
                islimited,
                islimited_unique,
                creatortype, 
                assettype,
                creatorid,
                remaining
            )
                VALUES
            (
                @assetid,
                @name,
                @description,
                @hash,
                @price,
                @created,
                @forsale,
                @islimited,
                @islimited_unique,
                @creatortype,
                @assettype,
                @creatorid,
                @remaining
            )
            RETURNING assetid;";

        dbcmd.Parameters.AddWithValue("assetid", newAssetId);
        dbcmd.Parameters.AddWithValue("name", name);
        dbcmd.Parameters.AddWithValue("description", description);

        // SHA-256 of the uploaded bytes, stored as 64 uppercase hex characters.
        string fileHash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(fileBytes));
        
        dbcmd.Parameters.AddWithValue("hash", fileHash);

        // A NULL price is written only when the asset is not for sale and no price was given. In
        // every other case robuxprice is passed as given.
        dbcmd.Parameters.AddWithValue("price", (isforSale || robuxprice is not null) ? robuxprice : DBNull.Value);
        dbcmd.Parameters.AddWithValue("created", DateTime.Now);

        dbcmd.Parameters.AddWithValue("forsale", isforSale);
        dbcmd.Parameters.AddWithValue("islimited", isLimited);
        dbcmd.Parameters.AddWithValue("islimited_unique", isLimitedUnique);
        dbcmd.Parameters.AddWithValue("creatortype", creatortype);

        dbcmd.Parameters.AddWithValue("assettype", assettype);
        dbcmd.Parameters.AddWithValue("creatorid", creatorid);

        dbcmd.Parameters.AddWithValue("remaining", remaining is not null ? (int)remaining : DBNull.Value);

        // RETURNING assetid echoes the id that was inserted, so the result equals newAssetId.
        var insertedAssetId = dbcmd.ExecuteScalar();

        connection.Close();

        return (long)insertedAssetId;
    }

    /// <summary>
    /// Parameter precedence: version replaces Id, and serverplaceid replaces both Id and
    /// assetversionid. After that, assetversionid wins over Id. For example, ?id=5&amp;version=7
    /// calls AssetById("7"), and ?serverplaceid=9 serves asset version 9. With no parameters the
    /// method returns an empty 200.
    /// </summary>
    [HttpGet("asset")]
    public IActionResult AssetDelivery(long? Id, long? assetversionid, long? serverplaceid, long? version)
    {
        if (version is not null)
            Id = version;

        if (serverplaceid is not null)
        {
            Id = serverplaceid; // native wrap
            assetversionid = serverplaceid; // for purposes of this function
        }

        if (assetversionid is not null)
        {
            // The first place it looks is a file named by the bare id directly under AssetsPath.
            var renderPath = Path.Combine(Settings.AssetsPath, assetversionid.ToString());

            if (!System.IO.File.Exists(renderPath))
            {
                var connection = DatabaseFramework.connection;

                var command = connection.CreateCommand();

                command.Parameters.AddWithValue("assetId", assetversionid);

                command.CommandText = /*lang=sql*/ $@"SELECT type FROM assets WHERE id = :assetId";

                var queryResult = command.ExecuteScalar();

                connection.Close();

                // A null scalar means there is no assets row with this id, so the response is 404.
                if (queryResult is null)
                    return NotFound();

                #pragma warning disable
                var renderType = GetRenderTypeForAsset((AssetType)(int)queryResult);

                // This existence check uses a path relative to the working directory. A missing
                // render returns Problem, which has status 500.
                if (!System.IO.File.Exists($"renders/{renderType}/" + assetversionid + ".rbxm"))
                    return Problem("Not Found");

                return PhysicalFile(RenderTypeExtensions.GetRenderPath(renderType, assetversionid.ToString()), "application/octet-stream", $"{assetversionid}.rbxm");
                #pragma warning restore
            }

            // The file is sent as a binary download named {id}.rbxm, whatever its real content is.
            return PhysicalFile(renderPath, "application/octet-stream", $"{assetversionid}.rbxm");
        }
        else if (Id is not null)
        {
            // When no version id applies, the request is handed to AssetById with the id as a
            // string.
            return AssetById(Id.ToString());
        }
        else return Ok();
    }
}
