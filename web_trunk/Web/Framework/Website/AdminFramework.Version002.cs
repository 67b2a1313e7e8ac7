/*
 * Staff check and asset upload for AdminFramework. IsStaff002 counts only the membership string
 * Administrator as staff. UploadAsset002 maps assettype to a file extension and creates the
 * database record through CreateAsset. It then writes the uploaded file under a fixed directory,
 * named after the new id.
 */
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Website;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Controllers;
using static web_trunk.Web.Framework.Roblox.AssetFramework;

namespace web_trunk.Web.Framework.Website
{
    public partial class AdminFramework
    {
        private static bool IsStaff002(long userId)
        {
            var membership = UserFramework.GetUserMembership(userId);
            // The comparison is exact and case-sensitive. Any other value, including a not-found
            // text, gives false.
            if(membership == "Administrator")
            {
                return true;
            } else
            {
                return false;
            }
        }
        
        [HttpPost("asset/create")]
        private async Task<IActionResult> UploadAsset002([FromForm] IFormFile file, [FromForm] string name, [FromForm] string description, [FromForm] int assettype, [FromForm] long? creatorid, [FromForm] long? robuxprice, [FromForm] string creatortype, [FromForm] bool isForSale, [FromForm] bool isLimited, [FromForm] bool isLimitedUnique, [FromForm] int? remaining)
        {
            string fileExtension;
            // Types 1, 3 and 4 are stored as .png and type 2 as .rbxm. Any other number returns
            // 400 before anything is written.
            switch(assettype) 
            {
              case 1:
                    fileExtension = ".png";
                    break;
                case 2:
                    fileExtension = ".rbxm";
                    break;
                case 3:
                    fileExtension = ".png";
                    break;
                case 4:
                    fileExtension = ".png";
                    break;
                default:
                    return BadRequest();
            }
            // Casting creatorid throws InvalidOperationException when the form omits it. The
            // database row exists before the file is written, so a failed copy leaves a row
            // without a file.
            var AssetId = await CreateAsset(file, name, description, assettype, (long)creatorid, robuxprice, creatortype, isForSale, isLimited, isLimitedUnique, remaining);
            var directory = Path.Combine("build/src/Sharedfiles/ClientConfig/ClientAssets", "velvotororiginal");
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(directory);
            // Example: id 500000003 with assettype 2 gives 500000003.rbxm.
            string Assetpath = Path.Combine(directory, AssetId+fileExtension);
            // FileMode.Create overwrites any existing file with the same name.
            using (var fileStream = new FileStream(Assetpath, FileMode.Create,FileAccess.ReadWrite,FileShare.ReadWrite))
                await file.CopyToAsync(fileStream);
            return Ok($"Asset created successfully. Your asset ID is: {AssetId}");

        }

        [HttpGet("asset/types")]
        private Dictionary<int, string> GetAssetTypes002()
        {
            return AssetTypes;
        }

    }
}
