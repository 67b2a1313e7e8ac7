/*
 * Serves stored thumbnail data from the database as PNG files or small JSON objects, and resizes
 * base64 images. The image endpoints expect columns holding data URIs and decode the base64 after
 * the comma. The JSON endpoints return anonymous objects, or a BadRequest ErrorResponse with Code
 * 400 when no row matches. Each handler runs one LIMIT 1 query on DatabaseFramework.connection
 * inside a using declaration.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

using System.Net.Http.Json;
using Svg;

using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;
using System.IO;
using web_trunk.Web.Framework.Roblox;
using System.Net.Http;

using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;
using System;
using Npgsql;

using Dapper;

using Microsoft.AspNetCore.Mvc.RazorPages;

namespace web_trunk.Web.Framework.Roblox
{
    public partial class ThumbnailFramework
    {
        /// <summary>
        /// Resizes to exactly newX by newY, so a 200×100 image asked for 50×50 is stretched to a
        /// square. The image is re-encoded as PNG whatever the input format. The result is bare
        /// base64 with no data-URI prefix; invalid base64 throws FormatException.
        /// </summary>
        private static async Task<string> GetResizedImageFromBase64003(string base64, int newX, int newY)
        {
            byte[] imageBytes = Convert.FromBase64String(base64);
            MemoryStream ms = new MemoryStream(imageBytes, 0, imageBytes.Length);

            Image image = await Image.LoadAsync(ms);
            image.Mutate(x => x.Resize(newX, newY));

            MemoryStream output = new MemoryStream();
            await image.SaveAsPngAsync(output);
            return Convert.ToBase64String(output.ToArray());
        }

        // Thumbs/gameicon.ashx
        [HttpGet("Thumbs/gameicon.ashx")]
        private ActionResult<object> ReturnGameIcon003(long? placeId)
        {
            using var conn = DatabaseFramework.connection;
            // A null placeId binds as SQL NULL, and root_place_id = NULL never matches, so that
            // request gets the BadRequest.
            var result = conn.QueryFirstOrDefault(
                "SELECT game_icon FROM universes WHERE root_place_id = @Id LIMIT 1",
                new { Id = placeId }
            );

            return (result != null && result.game_icon != null)
                ? result.game_icon
                : BadRequest(new ErrorResponse { Code = 400, Message = "No game icon found" });
        }

        // Thumbs/Avatar.ashx
        [HttpGet("Thumbs/Avatar.ashx")]
        private IActionResult ReturnAvatarThumbnailForClient003(int? x, int? y, long userId)
        {
            using var conn = DatabaseFramework.connection;
            var result = conn.QueryFirstOrDefault(
                "SELECT thumbnail_image FROM users WHERE id = @Id LIMIT 1",
                new { Id = userId }
            );

            // For a stored "data:image/png;base64,iVBOR...", Split(',')[1] keeps "iVBOR..." and
            // decodes it to PNG bytes. A value with no comma makes the index throw, and a missing
            // user or null column gives 404. The asset endpoint below decodes thumbnail_final the
            // same way.
            return (result != null && result.thumbnail_image != null)
                ? File(Convert.FromBase64String(result.thumbnail_image.ToString().Split(',')[1]), "image/png")
                : NotFound();
        }

        // thumbs/asset.ashx
        [HttpGet("thumbs/asset.ashx")]
        private IActionResult ReturnAssetThumbnailForClient003(int? x, int? y, long assetid)
        {
            using var conn = DatabaseFramework.connection;
            var result = conn.QueryFirstOrDefault(
                "SELECT thumbnail_final FROM asset WHERE id = @Id LIMIT 1",
                new { Id = assetid }
            );

            return (result != null && result.thumbnail_final != null)
                ? File(Convert.FromBase64String(result.thumbnail_final.ToString().Split(',')[1]), "image/png")
                : NotFound();
        }

        // /asset-thumbnail/json
        [HttpGet("asset-thumbnail/json")]
        private ActionResult<object> ReturnJsonAssetThumbnailInfo003(long? assetId)
        {
            using var conn = DatabaseFramework.connection;
            var result = conn.QueryFirstOrDefault(
                "SELECT id, state FROM asset WHERE id = @Id LIMIT 1",
                new { Id = assetId }
            );

            // Final is true only for a state exactly equal to "Completed"; "completed", "Pending"
            // or NULL all give false.
            return (result != null)
                ? new
                {
                    Id = result.id,
                    Final = result.state == "Completed" ? true : false
                }
                : BadRequest(new ErrorResponse { Code = 400, Message = "No asset thumbnail found" });
        }

        [HttpGet("avatar-thumbnail-3d/json")]
        private ActionResult<object> Get3DBaseInfo003(long userId)
        {
            using var conn = DatabaseFramework.connection;
            var result = conn.QueryFirstOrDefault(
                "SELECT thumbnail_3d_render FROM users WHERE id = @Id LIMIT 1",
                new { Id = userId }
            );

            // A matching row with a null thumbnail_3d_render still takes this branch, and ToString
            // on the null value throws. The column is therefore expected to be set whenever the
            // row exists.
            return (result != null)
                ? new
                {
                    ObjPath = result.thumbnail_3d_render.ToString()
                }
                : BadRequest(new ErrorResponse { Code = 400, Message = "No 3D avatar thumbnail found" });
        }
    }
}
