/*
 * Reads and writes a user's avatar row in the avatars table and stores rendered avatar PNGs in the
 * S3 bucket "assets". That row holds the avatar type, the worn asset ids and one color id per body
 * part. All SQL runs on the shared DatabaseFramework.connection. SetPlayerAvatarType and
 * GetPlayerAvatarType insert a default row through InsertAvatarRowInDatabaseForUser when none
 * exists, then call themselves again. Character/Equip toggles one asset in the worn list, with
 * asset types 18 and 19 routed through ClassicAssetSingleEquip. Character.aspx answers at once and
 * saves the posted type and body colors in a background task that ends by rendering the avatar.
 */
using System.Data;
using System.Runtime.CompilerServices;
using System.Web;
using Amazon.S3;
using Amazon.S3.Model;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using NpgsqlTypes;
using web_trunk.Framework.Rendering;
using web_trunk.Web.Framework.Models;

namespace web_trunk.Web.Framework.Website;

[ApiController]
[Route("/My/")]
public partial class AvatarFramework : Controller
{
    /// <summary>
    /// Makes sure the user has an avatars row, then sets its avatartype column. With no row, a
    /// default row is inserted and the method calls itself again, so the second pass finds the row
    /// and runs the update.
    /// </summary>
    public static async Task SetPlayerAvatarType(long userId, string avatarType)
    {
        using var avatarTypeCmd = new NpgsqlCommand("select * from avatars where userid=@uid", DatabaseFramework.connection);
        avatarTypeCmd.Parameters.AddWithValue("uid", userId);
        using var avatarTypeReader = avatarTypeCmd.ExecuteReader();

        // HasRows only reports whether the select matched, so no Read is needed before it.
        if (!avatarTypeReader.HasRows)
        {
            await InsertAvatarRowInDatabaseForUser(userId);
            
            // The return after the recursive call keeps this call from running the update a second
            // time. The inserted default "R15" is overwritten by avatarType in the inner call.
            await SetPlayerAvatarType(userId, avatarType);
            
            return;
        }

        using var updateTypeCmd = new NpgsqlCommand("update avatars set avatartype=@avt where userid=@uid", DatabaseFramework.connection);
        updateTypeCmd.Parameters.AddWithValue("avt", avatarType);
        updateTypeCmd.Parameters.AddWithValue("uid", userId);
        updateTypeCmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Read's result is not checked, so GetValue expects the user to already have an avatars row.
    /// Rows made by InsertAvatarRowInDatabaseForUser start with an empty array.
    /// </summary>
    public static async Task<long[]> GetUserWearingAssets(long userId)
    {
        using var assetsCmd = new NpgsqlCommand("select wearingassetids from avatars where userid=@uid", DatabaseFramework.connection);
        assetsCmd.Parameters.AddWithValue("uid", userId);
        using var assetsReader = assetsCmd.ExecuteReader();
        
        assetsReader.Read();

        return (long[])assetsReader.GetValue(0);
    }

    /// <summary>
    /// The select's column order fixes the GetInt32 indexes: 0 head, 1 left arm, 2 right arm, 3
    /// right leg, 4 left leg, 5 torso. Reordering one means reordering the other.
    /// </summary>
    public static async Task<BodyColors> GetPlayerBodyColors(long userId)
    {
        using var bodyCmd = new NpgsqlCommand(
            "select header,leftarm,rightarm,rightleg,leftleg,torso from avatars where userid=@uid",
            DatabaseFramework.connection);
        bodyCmd.Parameters.AddWithValue("uid", userId);
        using var bodyReader = bodyCmd.ExecuteReader();
        bodyReader.Read();

        // With no row every color id comes back as 0, unlike the 1 that a newly inserted row
        // stores for each part.
        if (!bodyReader.HasRows)
        {
            return new BodyColors()
            {
                headColorId = 0,
                leftArmColorId = 0,
                rightArmColorId = 0,
                leftLegColorId = 0,
                rightLegColorId = 0,
                torsoColorId = 0
            };
        }

        return new BodyColors()
        {
            headColorId = bodyReader.GetInt32(0),
            leftArmColorId = bodyReader.GetInt32(1),
            rightArmColorId = bodyReader.GetInt32(2),
            rightLegColorId = bodyReader.GetInt32(3),
            leftLegColorId = bodyReader.GetInt32(4),
            torsoColorId = bodyReader.GetInt32(5)
        };
    }

    public static async Task SetPlayerBodyColor(long userId, string bodyType, int bodyColor)
    {
        // Any name outside this list returns without changing anything. The name that passes is
        // later written into the SQL text as a column name.
        if (!new[] { "header", "head", "leftarm", "rightarm", "leftleg", "rightleg", "torso", "feetcolorid", "lefthandcolorid" }.Contains(bodyType))
            return;

        using var bodyTypeCmd = new NpgsqlCommand($"select * from avatars where userid=@uid", DatabaseFramework.connection);
        bodyTypeCmd.Parameters.AddWithValue("uid", userId);
        using var bodyTypeReader = bodyTypeCmd.ExecuteReader();

        // Unlike SetPlayerAvatarType, a missing row is not created here, so a user without a row
        // gets no update.
        if (!bodyTypeReader.HasRows)
        {
            await Task.CompletedTask;
            return;
        }

        // Column names can't be bound as parameters, which is why bodyType is interpolated. The
        // list check above limits which names reach this text. The color id and user id still go
        // in as parameters.
        using var updateBodyColorCmd = new NpgsqlCommand($"update avatars set {bodyType}=@bcid where userid=@uid", DatabaseFramework.connection);
        updateBodyColorCmd.Parameters.AddWithValue("bcid", bodyColor);
        updateBodyColorCmd.Parameters.AddWithValue("uid", userId);
        updateBodyColorCmd.ExecuteNonQuery();
        
        updateBodyColorCmd.Dispose();
    }

    /// <summary>
    /// Synchronous form of the type lookup. A missing row is inserted by blocking on the task and
    /// the method retries, so a new user gets the insert default "R15".
    /// </summary>
    public static string GetPlayerAvatarType(long userId)
    {
        using var avatarTypeCmd = new NpgsqlCommand("select * from avatars where userid=@uid", DatabaseFramework.connection);
        avatarTypeCmd.Parameters.AddWithValue("uid", userId);
       
        using var avatarTypeReader = avatarTypeCmd.ExecuteReader();

        if (!avatarTypeReader.HasRows)
        {
            InsertAvatarRowInDatabaseForUser(userId).Wait();
            return GetPlayerAvatarType(userId);
        }
        avatarTypeReader.Read();

        // Index 11 of select * is read, so this depends on the table's column order rather than on
        // the column name.
        return avatarTypeReader.GetString(11);
    }

    // Implemented since resetting character would essentially delete the avatar type 
    // of the player and makes the avatar r6.
    public static async Task InsertAvatarRowInDatabaseForUser(long userId, string avatarType = "R15")
    {
        // Inserts one row of defaults: an empty worn-asset array, feet and left-hand color ids 22,
        // color 1 for the other six parts, the given avatar type, and an animations object.
        using var insertAvatarTypeCmd = new NpgsqlCommand($"insert into avatars(userid, wearingassetids, feetcolorid, lefthandcolorid, wearinganimations, header, leftarm, leftleg, rightleg, torso, rightarm, avatartype) values(@uid, @wa, @fci, @lhci, @wat, @hd,@l,@lg,@rlg,@tr,@ri,@at)", DatabaseFramework.connection);
        insertAvatarTypeCmd.Parameters.AddWithValue("uid", userId);
        insertAvatarTypeCmd.Parameters.AddWithValue("wa", new long[]{});
        insertAvatarTypeCmd.Parameters.AddWithValue("fci", 22);
        insertAvatarTypeCmd.Parameters.AddWithValue("lhci", 22);
        // The five animation names map to asset ids and are serialized to a JSON string.
        // NpgsqlDbType.Jsonb makes the server receive that string as jsonb rather than text.
        insertAvatarTypeCmd.Parameters.AddWithValue("wat", NpgsqlDbType.Jsonb, JsonConvert.SerializeObject(new Dictionary<string, dynamic>{ {"walkAnimation", 10921269}, {"idleAnimation",10921300}, {"runAnimation", 10921262}, {"fallAnimation", 10921241},{"jumpAnimation", 10921266}}));
        insertAvatarTypeCmd.Parameters.AddWithValue("hd", 1);
        insertAvatarTypeCmd.Parameters.AddWithValue("l",1);
        insertAvatarTypeCmd.Parameters.AddWithValue("lg", 1);
        insertAvatarTypeCmd.Parameters.AddWithValue("rlg",1 );
        insertAvatarTypeCmd.Parameters.AddWithValue("tr", 1);
        insertAvatarTypeCmd.Parameters.AddWithValue("ri", 1);
        insertAvatarTypeCmd.Parameters.AddWithValue("at", avatarType);

        await insertAvatarTypeCmd.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// "ectoplasm" becomes "R6"; any other value, null included, becomes "R15".
    /// </summary>
    public string Convertctl100ToNormalAvatarType(string ctl100AvatarType)
        => ctl100AvatarType == "ectoplasm" ? "R6" : "R15";

    /// <summary>
    /// Maps posted body-color keys to avatars column names. An unknown key falls back to "header",
    /// so in ChangeUserAvatar its value lands on the head color. Only these six names can reach the
    /// SQL text built from this result.
    /// </summary>
    public string Convertctl100ToNormalBodyTypeColor(string ctl100BodyType)
    {
        return ctl100BodyType switch
        {
            "headColor3" => "header",
            "leftArmColor3" => "leftarm",
            "torsoColor3" => "torso",
            "rightArmColor3" => "rightarm",
            "leftLegColor3" => "leftleg",
            "rightLegColor3" => "rightleg",
            _ => "header"
        };
    }


    /// <summary>
    /// Blocks on an S3 metadata lookup for avatar/{userId}.png. It returns that public path when
    /// metadata comes back, otherwise the placeholder "/checkmark.png".
    /// </summary>
    public static string GetUserAvatarImage(long userId)
    {
        var info = AmazonS3.GetObjectMetadataAsync("assets", $"avatar/{userId}.png").Result;
        
        if (info != null)
            return $"/avatar/{userId}.png";
        
        return "/checkmark.png";
    }

    /// <summary>
    /// Same lookup and result as GetUserAvatarImage, since headshots use the same stored PNG key.
    /// </summary>
    public static string GetUserHeadshotImage(long userId)
    {
        var info = AmazonS3.GetObjectMetadataAsync("assets", $"avatar/{userId}.png").Result;
        
        if (info != null)
            return $"/avatar/{userId}.png";
        
        return "/checkmark.png";

    }

    /// <summary>
    /// Decodes the base64 PNG and uploads it to avatar/{userId}.png. Any exception, such as
    /// malformed base64 or an S3 error, is written to the console and gives false. True means the
    /// put call returned.
    /// </summary>
    public static async Task<bool> SaveUserAvatarStatic(string Base64, string RenderType, long userId, string username)
    {
        try
        {
            MemoryStream ms = new MemoryStream(Convert.FromBase64String(Base64));

            var request = new PutObjectRequest()
            {
                BucketName = "assets",
                Key = $"avatar/{userId}.png",
                ContentType = "image/png",
                InputStream = ms
            };

            // An existing object under the key is deleted before the put writes the new image to
            // the same key.
            var info = await AmazonS3.GetObjectMetadataAsync("assets", $"avatar/{userId}.png");
            
            if (info != null)
                await AmazonS3.DeleteObjectAsync("assets", $"avatar/{userId}.png");

            await AmazonS3.PutObjectAsync(request);
            
            return true;
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }

        return false;
    }
    
    /// <summary>
    /// Instance copy of SaveUserAvatarStatic with the same steps, key and true/false result.
    /// </summary>
    public async Task<bool> SaveUserAvatar(string Base64, string RenderType, long userId, string username)
    {
        try
        {
            MemoryStream ms = new MemoryStream(Convert.FromBase64String(Base64));

            var request = new PutObjectRequest()
            {
                BucketName = "assets",
                Key = $"avatar/{userId}.png",
                ContentType = "image/png",
                InputStream = ms
            };
            
            var info = await AmazonS3.GetObjectMetadataAsync("assets", $"avatar/{userId}.png");
            
            if (info != null)
                await AmazonS3.DeleteObjectAsync("assets", $"avatar/{userId}.png");

            await AmazonS3.PutObjectAsync(request);
            
            return true;
           
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
        }

        return false;
    }
    
    /// <summary>
    /// Toggles assetId in the caller's worn-asset list and writes the whole array back. A worn
    /// asset is removed, except types 18 and 19, which are passed to
    /// ClassicAssetSingleEquip.Replace. An unworn asset is appended; for types 18 and 19 the list
    /// is first trimmed by Limit and then reordered by Sort. The asset's sales count goes up on
    /// every call, whether it is added or removed.
    /// </summary>
    [HttpPost("Character/Equip")]
    public async Task<IActionResult> EquipItemOnAvatar([FromForm] long assetId)
    {
        // Without a session the id falls back to 0, which then needs an avatars row to get past
        // the check below.
        var uid = SessionHandler.GetUserIdFromSession(HttpContext.Request.Cookies[".ROBLOSECURITY"]) ?? 0L;
        
        using var sql = new NpgsqlCommand("select wearingassetids from avatars where userid=@uid", DatabaseFramework.connection);
        sql.Parameters.AddWithValue("uid", uid);
        using var reader = sql.ExecuteReader();
        reader.Read();
        
        // No avatars row for this id answers 401 before anything is changed.
        if (!reader.HasRows)
            return Unauthorized();

        var arr = (long[])reader.GetValue(0);

        var asset = Assets.Asset.GetAssetById(assetId);
        await asset.IncreaseSalesCount();

        if (arr.Contains(assetId))
        {
            // For a worn asset only the default "hat" kind is filtered out; "head" and "gear" call
            // Replace with type id 18 or 19.
            var kind = asset.AssetTypeId switch
            {
                18 => "head",
                19 => "gear",
                _ => "hat"
            };
            
            if (kind != "head" && kind != "gear")
                arr = arr.Where((_, i) => arr[i] != assetId).ToArray();
            else if (kind == "head")
                arr = ClassicAssetSingleEquip.Replace(arr, 18);
            else if (kind == "gear")
                arr = ClassicAssetSingleEquip.Replace(arr, 19);
        }
        else
        {
            // Limits(kind) is looked up for every kind, but it is applied only when the type is 18
            // or 19.
            var kind = asset.AssetTypeId switch
            {
                18 => "face",
                19 => "classichead",
                _ => "hats"
            };
            
            var isLimitedKind = asset.AssetTypeId is 18 or 19;
            
            var classicLimited = ClassicAssetSingleEquip.Limits(kind);

            if (isLimitedKind)
                arr = ClassicAssetSingleEquip.Limit(classicLimited, arr);

            // The new id is appended after Limit, so Limit sees the list without it and Sort sees
            // it included. Sort's Result blocks until the reorder is done.
            arr = arr.Concat(new long[] { assetId }).ToArray();
            
            if (isLimitedKind)
                arr = ClassicAssetSingleEquip.Sort(new ClassicAssetsToMap(classicLimited, arr)).Result;

            // Distinct keeps the first occurrence of each id in order. Example: [3,9,3] gives
            // [3,9].
            arr = arr.Distinct().ToArray();
        }

        using var updateSql = new NpgsqlCommand("update avatars set wearingassetids=@ids where userid=@uid", DatabaseFramework.connection);
        updateSql.Parameters.AddWithValue("ids", arr);
        updateSql.Parameters.AddWithValue("uid", uid);
        updateSql.ExecuteNonQuery();

        GetUserWearingAssets(uid);
        return Ok();
    }

    /// <summary>
    /// Parses the raw request body as JSON and answers 401 when there is no positive session user
    /// id. It returns at once with the first avatarrender result for the user, or "Complete" when
    /// there is none. AvatarMode is fixed to "Merge", so the background task runs the body-color
    /// branch and never the Replace branch. AvatarType in the response echoes the request, since
    /// the writes happen after it is sent.
    /// </summary>
    [HttpPost("Character.aspx")]
    public async Task<dynamic> ChangeUserAvatar()
    {
        var r = new StreamReader(HttpContext.Request.Body);
        var requestBody = await r.ReadToEndAsync();
        var jsonBody = JsonConvert.DeserializeObject<dynamic>(requestBody);

        var uid = SessionHandler.GetUserIdFromSession(Request.Cookies[".ROBLOSECURITY"]) ?? 0L;

        if (!(uid > 0))
            return Unauthorized();

        using var renderCmd =
            new NpgsqlCommand("Select result from avatarrender where userid=@uid order by id limit 1",
                DatabaseFramework.connection);
        renderCmd.Parameters.AddWithValue("uid", uid);

        // ExecuteScalar gives null when no row matches, and only that case becomes "Complete".
        dynamic RenderResult = renderCmd.ExecuteScalar() ?? "Complete";
        dynamic AvatarMode = "Merge";
        dynamic avatarType = (string)jsonBody["playerAvatarType"];
        var username = UserFramework.GetUsernameByUserId(uid);

        // The task is discarded, not awaited. The type update, the color updates and the render
        // finish after this action has returned.
        _ = DatabaseFramework.RunInBackground(async delegate()
        {
            await SetPlayerAvatarType(uid, avatarType);

            if (AvatarMode == "Replace")
            {
                string wearingAssetsStr = "";

                for (var i = 0; i < jsonBody["wearingAssets"].Count; i++)
                {
                    var cur = jsonBody["wearingAssets"][i]["id"].ToString();
                    wearingAssetsStr += cur;
                        
                    if (i != jsonBody["wearingAssets"].Count - 1)
                        wearingAssetsStr += ",";
                }

                var assetIds = wearingAssetsStr.Trim().Split(',').Select(long.Parse).ToArray();

                using var sendAssetSql =
                    new NpgsqlCommand(
                        $"UPDATE avatars SET wearingassetids=@aid Where userid=@uid",
                        DatabaseFramework.connection);
                sendAssetSql.Parameters.AddWithValue("aid", assetIds);
                sendAssetSql.Parameters.AddWithValue("uid", uid);
                await sendAssetSql.ExecuteNonQueryAsync();

            }
            else if (AvatarMode == "Merge")
            {
                // Each bodyColors property becomes one UPDATE. The name picks the column and
                // body.First is the color id. Example: {"torsoColor3": 28} sets torso to 28.
                foreach (dynamic body in jsonBody["bodyColors"])
                {
                    var bodyPart = ((JProperty)body).Name;

                    using var bodyColorCmd = new NpgsqlCommand($"UPDATE avatars SET {Convertctl100ToNormalBodyTypeColor(bodyPart)} = @bcid WHERE userid = @uid",
                        DatabaseFramework.connection);

                    bodyColorCmd.Parameters.AddWithValue("bcid", Convert.ToInt32(body.First));
                    bodyColorCmd.Parameters.AddWithValue("uid", uid);

                    await bodyColorCmd.ExecuteNonQueryAsync();
                }
            }

            // Rendering is awaited after every color update, so it reads the new colors.
            await UserAvatar.Render(uid);
        });

        return new
        {
            HasError = false,
            AvatarType = avatarType,
            RenderResult,
            AvatarMode,
            username,
            userId = uid
        };
    }
}
