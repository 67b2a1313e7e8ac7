/*
 * Colour helpers for BrickColorConversionFramework. ConvertRgbToHex002 turns a three-element RGB
 * array into a six-digit uppercase hex string.
 */
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Website;
using web_trunk.Web.Controllers;     
using web_trunk.Web.Services;

namespace web_trunk.Web.Framework.Roblox
{
    public partial class BrickColorConversionFramework
    {
        private static string ConvertRgbToHex002(int[] RGB)
        {
            // X2 pads each channel to two uppercase hex digits. Example: {255, 128, 0} gives
            // FF8000, with no leading #. An array with fewer than three elements throws.
            var red = string.Format("{0:X2}", Convert.ToInt32(RGB[0]));
            var green = string.Format("{0:X2}", Convert.ToInt32(RGB[1]));
            var blue = string.Format("{0:X2}", Convert.ToInt32(RGB[2]));
            return red+green+blue;
        }

        private static object ConvertBrickColorIdToRgb002(object brickColorId)
        {
            return new
            {
                Test = "test",
            };
        }
    }
}
