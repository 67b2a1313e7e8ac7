using Microsoft.AspNetCore.Mvc;
using web_trunk.Web.Framework.CtlSupport;
using Npgsql;
using web_trunk.Web.Framework.Website;
using web_trunk.Web.Controllers;     
using web_trunk.Web.Services;

namespace web_trunk.Web.Framework.Roblox
{
    public class BrickColorConversionFramework
    {
        public static string ConvertRgbToHex(int[] RGB)
        {
            var red = string.Format("{0:X2}", Convert.ToInt32(RGB[0]));
            var green = string.Format("{0:X2}", Convert.ToInt32(RGB[1]));
            var blue = string.Format("{0:X2}", Convert.ToInt32(RGB[2]));
            return red+green+blue;
        }

        public static object ConvertBrickColorIdToRgb(object brickColorId)
        {
            return new
            {
                Test = "test",
            };
        }
    }
}
