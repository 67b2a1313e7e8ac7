/*
 * Serves asset records and files: it reads Assets rows into response objects, answers existence
 * and ownership queries, and returns stored asset XML with asset references rewritten. It also
 * turns base64 renders into JPEG thumbnails and inserts new assets after resizing the uploaded
 * image. The AssetType number drives most choices: the display name, the file extension (.rbxlx
 * for places, .rbxmx otherwise), the resize rule on upload and the defaults for the for-sale and
 * part-size fields. Database work goes through DatabaseFramework.connection and the UserFramework
 * query helpers, and files live under Settings.AssetsPath and Settings.ThumbnailsPath.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Models;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Jpeg;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Framework.Roblox
{
    public partial class AssetFramework : ControllerBase
    {
        /// <summary>
        /// Maps a numeric asset type to the display name used in asset info responses. Only the
        /// four listed types are accepted and any other number throws InvalidOperationException, so
        /// GetAssetInfoById003 throws for a row of any other type.
        /// </summary>
        public static string GetAssetTypeFromId(long assetType)
        {
            switch (assetType)
            {
                case (long)AssetType.image:
                    return "Image";
                case (long)AssetType.Model:
                    return "Model";
                case (long)AssetType.Audio:
                    return "Audio";
                case (long)AssetType.Place:
                    return "Place";
                default:
                    throw new InvalidOperationException("Unsupported asset type.");
            }
        }


        /// <summary>
        /// Chooses the stored format for an asset type: places use rbxlx, and images, models and
        /// audio use rbxmx. AssetDelivery003 splits file extensions the same way. Other types
        /// throw.
        /// </summary>
        private static string GetRenderTypeForAsset003(AssetType assetType)
        {
            switch (assetType)
            {
                case AssetType.image:
                    return "rbxmx";
                case AssetType.Model:
                    return "rbxmx";
                case AssetType.Audio:
                    return "rbxmx";
                case AssetType.Place:
                    return "rbxlx";
                default:
                    throw new InvalidOperationException("Unsupported asset type.");
            }
        }

        /// <summary>
        /// Builds the info object for one asset id, or returns null when no row matches. Columns
        /// are read by their position in the SELECT list, and nullable columns fall back to
        /// defaults, so a found asset always yields every field.
        /// </summary>
        private static object GetAssetInfoById003(long assetId) 
        {
            using var conn = DatabaseFramework.connection;
            using var cmd = new NpgsqlCommand("SELECT \"Name\", \"AssetType\", \"CreatorId\", \"CreatorType\", \"AmountOfFavorites\", \"LatestAvatarVersion\", \"Description\", \"IsForSale\", \"IsLimited\", \"IsLimitedUnique\", \"SerialNumber\", \"PartSize\" FROM \"Assets\" WHERE \"AssetId\" = @AssetId", conn)
            {
                Parameters = { new NpgsqlParameter("@AssetId", assetId) }
            };
            using var reader = cmd.ExecuteReader();
            if (reader.HasRows) {
                reader.Read();
                var Name = reader.GetString(0);
                // AssetType and AmountOfFavorites are read with GetInt16, so those columns must
                // hold values Npgsql can return as 16-bit integers.
                int AssetTypeId = reader.GetInt16(1);
                long CreatorId = reader.GetInt64(2);
                string CreatorType = reader.GetString(3);
                int AmountOfFavorites = reader.GetInt16(4);

                // The creator name comes from a separate query. When that yields nothing or an
                // empty string, the response carries "-1" as CreatorName.
                var UserNameResult = UserFramework.fetchUserInfo("SELECT \"Username\" FROM \"Users\" WHERE \"UserId\" = @UserId", "UserId", CreatorId);
                string Username = "-1";
                if (UserNameResult == null || UserNameResult.Result == null || UserNameResult.Result == string.Empty) { } else {
                    Username = UserNameResult.Result;
                }

                string LatestAvatarVersion = String.Empty;
                if (!reader.IsDBNull(5)) {
                    LatestAvatarVersion = reader.GetString(5);
                }

                string Description = String.Empty;
                if (!reader.IsDBNull(6)) {
                    Description = reader.GetString(6);
                }

                string AssetTypeResult = AssetFramework.GetAssetTypeFromId(AssetTypeId);

                // IsForSaleOnUserProduct starts as true for every non-image type, and a non-null
                // IsForSale column overrides it below. Example: a Model with IsForSale NULL
                // reports IsForSale false but IsForSaleOnUserProduct true, while an image with
                // NULL reports false for both.
                bool isForSaleOnUserProduct = AssetTypeId != (int)AssetType.image;

                bool IsForSale = false;
                if (!reader.IsDBNull(7)) {
                    IsForSale = reader.GetBoolean(7);
                    isForSaleOnUserProduct = reader.GetBoolean(7);
                }

                bool IsLimited = false;
                if (!reader.IsDBNull(8)) {
                    IsLimited = reader.GetBoolean(8);
                }

                bool IsLimitedUnique = false;
                if (!reader.IsDBNull(9)) {
                    IsLimitedUnique = reader.GetBoolean(9);
                }

                // The SerialNumber column is returned to callers as Remaining; NULL becomes 0.
                int SerialNumber = 0;
                if (!reader.IsDBNull(10)) {
                    SerialNumber = reader.GetInt32(10);
                }

                // Models default to a part size of 1.0 and other types to 0.0, unless the PartSize
                // column holds a value.
                double PartSize = (AssetTypeId == (long)AssetType.Model) ? 1.0 : 0.0;
                if (!reader.IsDBNull(11)) {
                    PartSize = reader.GetDouble(11);
                }

                // Created and Updated are fixed strings rather than columns. TargetId and
                // ProductId both repeat the asset id.
                return new {
                    TargetId = assetId,
                    ProductType = "User Product",
                    ProductId = assetId,
                    AssetId = assetId,
                    Name,
                    AssetTypeId = AssetTypeId,
                    AssetType = AssetTypeResult,
                    CreatorType,
                    Description,
                    CreatorTargetId = CreatorId,
                    CreatorName = Username,
                    Created = "0001-01-01T00:00:00Z",
                    Updated = "0001-01-01T00:00:00Z",
                    AmountOfFavorites,
                    LatestAvatarVersion,
                    Remaining = SerialNumber,
                    IsForSale,
                    IsLimited,
                    IsLimitedUnique,
                    PartSize,
                    IsForSaleOnUserProduct = isForSaleOnUserProduct
                };
            }
            // Reached only when no row matched the id.
            reader.Close();
            return null;
        }

        /// <summary>
        /// Looks up the asset's ImageId and hands it to WebsiteFramework.GetAssetImage. A missing
        /// asset makes ExecuteScalar return null, so the method throws. A NULL ImageId comes back
        /// as DBNull, whose empty text makes long.Parse throw FormatException.
        /// </summary>
        private static string GetAssetThumbnailImage003(long assetId) 
        {
            using var conn = DatabaseFramework.connection;
            using var cmd = new NpgsqlCommand("SELECT \"ImageId\" FROM \"Assets\" WHERE \"AssetId\" = @AssetId;", conn)
            {
                Parameters = { new NpgsqlParameter("@AssetId", assetId) }
            };
            var result = cmd.ExecuteScalar();
            if (result == null) {
                throw new Exception();
            }
            return WebsiteFramework.GetAssetImage(long.Parse(result.ToString()!));
        }

        /// <summary>
        /// Checks the id column of the assets table and returns true when at least one row comes
        /// back.
        /// </summary>
        public static async Task<bool> DoesAssetExist(long assetId)
        {
            var results = await UserFramework.FetchAll("SELECT 1 FROM assets WHERE id = @AssetId;", "AssetId", assetId);
            return results.Count() > 0;
        }

        /// <summary>
        /// Returns null when the user owns no rows in assets. When at least one row exists, it
        /// returns one fixed object with AssetId -1 and a null serial number, whatever rows were
        /// found.
        /// </summary>
        public static async Task<object?> GetUserOwnedAssets(long userId) {
            var UserOwnedAssests = await UserFramework.FetchAll("SELECT id, name, type FROM assets WHERE owneruserid = @UserId;", "UserId", userId);
            if (UserOwnedAssests.Count() > 0) {
                var FixedUserOwnedAssets = new {
                    AssetId = -1,
                    SerialNumber = (string?)null,
                    Created = "0001-01-01T00:00:00Z",
                    Updated = "0001-01-01T00:00:00Z"
                };
                return FixedUserOwnedAssets;
            }
            return null;
        }

        /// <summary>
        /// Matches either the numeric id or a name equal to the id's text, so an asset named "42"
        /// counts as asset 42. Returns the raw result rows when any match and null otherwise, so
        /// callers test for null rather than false.
        /// </summary>
        public static async Task<object?> DoesUserOwnAsset(long userId, long assetId) {
            var results = await UserFramework.FetchAll("SELECT 1 FROM assets WHERE owneruserid = @UserId AND (id = @AssetId OR name = @AssetId::text);", "UserId", userId, "AssetId", assetId);
            return results.Count() != 0 ? results : null;
        }

        /// <summary>
        /// Serves an asset's stored file as text/xml. It returns 500 when Id is missing and 404
        /// when no row exists; otherwise it reads the file from AssetsPath and rewrites asset
        /// references. The other query parameters are accepted but not read.
        /// </summary>
        [HttpGet("asset")]
        private IActionResult AssetDelivery003(
            long? Id,
            long? assetversionid,
            long? serverplaceid,
            long? version)
        {
            // Return error if Id is not provided
            if (Id is null)
                return StatusCode(500);

            // Find the asset in the database
            using var conn = DatabaseFramework.connection;
            using var cmd = new NpgsqlCommand("SELECT * FROM \"Assets\" WHERE \"AssetId\" = @AssetId;", conn);
            cmd.Parameters.AddWithValue("@AssetId", Id);
            using var reader = cmd.ExecuteReader();

            // If the asset exists, serve the file as a byte array
            if (reader.HasRows)
            {
                // The row comes from SELECT *, so the code depends on the table's column order.
                // Position 2 is treated as the asset type (as a long), and position 8 as a string
                // used in the rewrites below.
                var results = UserFramework.ExtractAllResults(reader);
                var result = results[0]!.ToArray();

                string extension = string.Empty;
                string filePath = Settings.AssetsPath + "/" + Id;
                byte[] FileBytes;
                // An asset type outside these four leaves the extension empty, so the lookup tries
                // the bare id as the file name.
                switch ((long)result[2]!) {
                    case (long)AssetType.Place:
                        extension = ".rbxlx";
                        break;
                    case (long)AssetType.image:
                        extension = ".rbxmx";
                        break;
                    case (long)AssetType.Audio:
                        extension = ".rbxmx";
                        break;
                    case (long)AssetType.Model:
                        extension = ".rbxmx";
                        break;
                }
                // Any missing file, including one for an unlisted type, is replaced by the bundled
                // SolidModel.rbxmx, so the endpoint still answers with XML.
                if (System.IO.File.Exists(filePath + extension) != true) {
                    // fall back to a default model
                    FileBytes = System.IO.File.ReadAllBytes("./RFD/Roblox/BabyJail/SolidModel.rbxmx");
                } else {
                    FileBytes = System.IO.File.ReadAllBytes(filePath + extension);
                }

                // For images, every occurrence of the storefront path built from column 8 is
                // replaced with the fixed IMG_0159.jpg path. The text is decoded with the default
                // encoding and re-encoded as ASCII, so any non-ASCII character becomes '?'.
                if (result[2] is (long)AssetType.image) {
                    string fileContents = System.Text.Encoding.Default.GetString(FileBytes);
                    string path1 = Settings.WebPath + "/Roblox/BabyJail/Storefront/" + (string)result[8]!;
                    string path2 = Settings.WebPath + "/Roblox/BabyJail/Storefront/IMG_0159.jpg";
                    fileContents = fileContents.Replace(path1, path2);
                    FileBytes = System.Text.Encoding.ASCII.GetBytes(fileContents);
                }
                else if ((string)result[8]! != string.Empty) { // Replace the asset
                    string fileContents = System.Text.Encoding.Default.GetString(FileBytes);
                    fileContents = fileContents.Replace("rbxassetid://0", "rbxassetid://" + (string)result[8]!);
                    FileBytes = System.Text.Encoding.ASCII.GetBytes(fileContents);
                }

                // Return the file
                return File(FileBytes, "text/xml"); 
            }
            // Reached when no asset row matches Id.
            return StatusCode(404);
        }

        /// <summary>
        /// Downloads the body at url as bytes, using a new HttpClient for each call. Any
        /// non-success status throws, with the status code in the message.
        /// </summary>
        private static async Task<byte[]> DownloadFileAsync003(string url)
        {
            using HttpClient httpClient = new HttpClient();
            HttpResponseMessage response = await httpClient.GetAsync(url);

            if (response.IsSuccessStatusCode)
            {
                return await response.Content.ReadAsByteArrayAsync();
            }

            throw new Exception($"Failed to download file. Status code: {response.StatusCode}");
        }

        /// <summary>
        /// Turns a base64 image into a JPEG thumbnail at ThumbnailsPath + assetId + ".jpeg"; the
        /// path is joined without a separator, so ThumbnailsPath must end in one. The decoded bytes
        /// are written as a .png, loaded, re-saved as PNG, loaded again and saved as JPEG. The .png
        /// is then deleted, leaving only the .jpeg.
        /// </summary>
        private static async Task SaveAssetRender003(long assetId, string base64)
        {

            string filePath = Settings.ThumbnailsPath + assetId + ".png";
            // Invalid base64 throws FormatException here, before any file is touched.
            byte[] data = Convert.FromBase64String(base64);
            try
            {
                using (var fileStream = System.IO.File.Open(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    await fileStream.WriteAsync(data, 0, data.Length);
                    fileStream.Dispose();
                }
            }
            catch (Exception e)
            {
                // Write failures are only logged. The load below then reads whatever file is at
                // that path, and throws if none exists or it is not an image.
                Console.WriteLine("error:" + e.Message);
            }

            filePath = Settings.ThumbnailsPath + assetId;
            using (var image = SixLabors.ImageSharp.Image.Load(filePath + ".png"))
            {
                var pngFile = filePath + ".png";
                var jpgFile = filePath + ".jpeg";
                image.Save(pngFile, new PngEncoder());
                using (var pngImage = SixLabors.ImageSharp.Image.Load(pngFile))
                using (var output = new FileStream(jpgFile, FileMode.Create))
                {
                    pngImage.SaveAsJpeg(output);
                }
                System.IO.File.Delete(pngFile);
            }
        }
        
        /// <summary>
        /// Takes the same steps as SaveAssetRender003: base64 goes to a temporary .png under
        /// ThumbnailsPath, which is converted to a .jpeg and then deleted.
        /// </summary>
        private static async Task SavePlaceRender003(long assetId, string base64)
        {

            string filePath = Settings.ThumbnailsPath + assetId + ".png";
            byte[] data = Convert.FromBase64String(base64);
            try
            {
                using (var fileStream = System.IO.File.Open(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    await fileStream.WriteAsync(data, 0, data.Length);
                    fileStream.Dispose();

                }
            }
            catch (Exception e)
            {
                Console.WriteLine("error:" + e.Message);
            }

            filePath = Settings.ThumbnailsPath + assetId;
            using (var image = SixLabors.ImageSharp.Image.Load(filePath + ".png"))
            {
                var pngFile = filePath + ".png";
                var jpgFile = filePath + ".jpeg";
                image.Save(pngFile, new PngEncoder());
                using (var pngImage = SixLabors.ImageSharp.Image.Load(pngFile))
                using (var output = new FileStream(jpgFile, FileMode.Create))
                {
                    pngImage.SaveAsJpeg(output);
                }
                System.IO.File.Delete(pngFile);
            }
        }

        /// <summary>
        /// Stores an uploaded image as a new asset row and returns the new asset id. Images are
        /// shrunk to at most 180 by 180, saved under AssetsPath by a random image id and sent to
        /// SaveAssetRender. Other types are scaled to 400 wide or 300 tall and written as PNG data
        /// to AssetsPath/&lt;assetId&gt;.rbxmx. An upload ImageSharp cannot decode throws before
        /// anything is stored.
        /// </summary>
        private static async Task<long> CreateAsset003(IFormFile file, string name, string description, int assettype, long creatorid, long? robuxprice, string creatortype, bool isforSale, bool isLimited, bool isLimitedUnique, int? remaining)
        {
            long resultUploadAsset = -1;
            var image = SixLabors.ImageSharp.Image.Load<SixLabors.ImageSharp.PixelFormats.Rgba32>(file.OpenReadStream()); // only images can go through
            
            if (assettype is (int)AssetType.image) {
                // The loop ends once resultUploadAsset is set after the insert. Random.Next never
                // returns a negative number, so one pass completes it, and a failing step throws
                // out of the loop rather than retrying.
                while (resultUploadAsset == -1) {

                    // Resize(180, 180) sets both sides exactly, so the aspect ratio is not kept: a
                    // 360 by 200 upload becomes 180 by 180, while a 120 by 90 one is left
                    // unchanged.
                    if (image.Height > 180 || image.Width > 180)
                    {
                        image.Mutate(context => context.Resize(180, 180));
                    }

                    using var conn = DatabaseFramework.connection;
                    conn.Open();
                    // Asset and image ids are drawn separately from Random.Next, giving two
                    // independent non-negative ints.
                    var assetId = new Random().Next();
                    var fileName = file.FileName.Split('.');
                    var imageId = new Random().Next();
                    byte[] bArray;
                    // The base64 text is built from the original upload bytes, not from the
                    // resized image.
                    using (var stream = file.OpenReadStream()) {
                        bArray = new byte[(int)stream.Length];
                        stream.Read(bArray, 0, bArray.Length);
                        stream.Dispose();
                        stream.Close();
                    }
                    var base64 = Convert.ToBase64String(bArray);
                    // The saved file takes the text after the upload name's last dot as its
                    // extension, or the whole name when there is no dot. ImageSharp picks the
                    // encoder from that extension, and an extension it does not know makes Save
                    // throw.
                    var path = Settings.AssetsPath + "/" + imageId + '.' + fileName[fileName.Length-1];
                    image.Save(path);

                    if (base64.Length <= 0) {
                        throw new Exception("missing file");
                    }
                    // The render is keyed by imageId, which is also stored in the row's ImageId
                    // column; GetAssetThumbnailImage003 later reads that column.
                    await AssetFramework.SaveAssetRender(imageId, base64);
                    using var cmd = new NpgsqlCommand("INSERT INTO \"Assets\"(\"AssetId\", \"Name\", \"Description\", \"AssetType\", \"CreatorId\", \"IsForSale\", \"IsLimited\", \"IsLimitedUnique\", \"SerialNumber\", \"CreatorType\", \"ImageId\") VALUES (@AssetId, @Name, @Description, @AssetType, @CreatorId, @IsForSale, @IsLimited, @IsLimitedUnique, @SerialNumber, @CreatorType, @ImageId);", conn);
                    cmd.Parameters.AddWithValue("@AssetId", assetId);
                    cmd.Parameters.AddWithValue("@Name", name);
                    cmd.Parameters.AddWithValue("@Description", description);
                    cmd.Parameters.AddWithValue("@AssetType", (int)AssetType.image);
                    cmd.Parameters.AddWithValue("@CreatorId", creatorid);
                    cmd.Parameters.AddWithValue("@IsForSale", isforSale);
                    cmd.Parameters.AddWithValue("@IsLimited", isLimited); 
                    cmd.Parameters.AddWithValue("@IsLimitedUnique", isLimitedUnique);
                    // A null remaining count is stored as SerialNumber 0.
                    cmd.Parameters.AddWithValue("@SerialNumber", remaining ?? default(int));
                    cmd.Parameters.AddWithValue("@CreatorType", creatortype);
                    cmd.Parameters.AddWithValue("@ImageId", imageId);
                    cmd.ExecuteNonQuery();
                    resultUploadAsset = assetId;
                    // The price is written by a second UPDATE after the insert, so an upload
                    // without a price leaves RobuxPrice untouched.
                    if (robuxprice is not null) {
                        using var priceCmd = new NpgsqlCommand("UPDATE \"Assets\" SET \"RobuxPrice\" = @RobuxPrice WHERE \"AssetId\" = @AssetId;", conn);
                        priceCmd.Parameters.AddWithValue("AssetId", resultUploadAsset);
                        priceCmd.Parameters.AddWithValue("RobuxPrice", robuxprice);
                        priceCmd.ExecuteNonQuery();
                    }
                }
            }
            else
            {
                int width = image.Width;
                int height = image.Height;
                // Passing 0 for one side keeps the aspect ratio. Wider images become 400 wide and
                // others 300 tall: 800 by 400 becomes 400 by 200, and 300 by 600 becomes 150 by
                // 300. Smaller images are scaled up.
                if (width > height)
                {
                    image.Mutate(context => context.Resize(400, 0));
                }
                else
                {
                    image.Mutate(context => context.Resize(0, 300));
                }

                while (resultUploadAsset == -1) {
                    using var conn = DatabaseFramework.connection;
                    conn.Open();
                    var assetId = new Random().Next();
                    var fileName = file.FileName.Split('.');
                    byte[] bArray;
                    using (var stream = file.OpenReadStream()) {
                        bArray = new byte[(int)stream.Length];
                        stream.Read(bArray, 0, bArray.Length);
                        stream.Dispose();
                        stream.Close();
                    }
                    var base64 = Convert.ToBase64String(bArray);
                    // The resized image is written as PNG data under the .rbxmx name that
                    // AssetDelivery003 looks for, keyed by the asset id rather than an image id.
                    var path = Settings.AssetsPath + "/" + assetId + ".rbxmx";
                    image.SaveAsPng(path);

                    if (base64.Length <= 0) {
                        throw new Exception("Corrupt File.");
                    }
                    using var cmd = new NpgsqlCommand("INSERT INTO \"Assets\"(\"AssetId\", \"Name\", \"Description\", \"AssetType\", \"CreatorId\", \"IsForSale\", \"IsLimited\", \"IsLimitedUnique\", \"SerialNumber\", \"CreatorType\") VALUES (@AssetId, @Name, @Description, @AssetType, @CreatorId, @IsForSale, @IsLimited, @IsLimitedUnique, @SerialNumber, @CreatorType);", conn);
                    cmd.Parameters.AddWithValue("@AssetId", assetId);
                    cmd.Parameters.AddWithValue("@Name", name);
                    cmd.Parameters.AddWithValue("@Description", description);
                    // Unlike the image branch, the caller's assettype is stored as given, and no
                    // ImageId is set.
                    cmd.Parameters.AddWithValue("@AssetType", assettype);
                    cmd.Parameters.AddWithValue("@CreatorId", creatorid);
                    cmd.Parameters.AddWithValue("@IsForSale", isforSale);
                    cmd.Parameters.AddWithValue("@IsLimited", isLimited); 
                    cmd.Parameters.AddWithValue("@IsLimitedUnique", isLimitedUnique);
                    cmd.Parameters.AddWithValue("@SerialNumber", remaining ?? default(int));
                    cmd.Parameters.AddWithValue("@CreatorType", creatortype);
                    cmd.ExecuteNonQuery();
                    resultUploadAsset = assetId;
                    if (robuxprice is not null) {
                        using var priceCmd = new NpgsqlCommand("UPDATE \"Assets\" SET \"RobuxPrice\" = @RobuxPrice WHERE \"AssetId\" = @AssetId;", conn);
                        priceCmd.Parameters.AddWithValue("AssetId", resultUploadAsset);
                        priceCmd.Parameters.AddWithValue("RobuxPrice", robuxprice);
                        priceCmd.ExecuteNonQuery();
                    }
                }
            }
            return resultUploadAsset;
        }
    }
}
