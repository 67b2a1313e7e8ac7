/*
 * Converts a fixed set of BrickColorId values to RGB triples and formats such triples as #RRGGBB
 * strings. ConvertBrickColorIdToRgb003 returns the triple typed as object, so a caller casts it to
 * int[] before passing it to ConvertRgbToHex003. For an id outside the table, it logs and returns
 * null.
 */
using web_trunk.Web.Framework.Models;

namespace web_trunk.Web.Framework.Roblox
{
    public partial class BrickColorConversionFramework
    {
        /// <summary>
        /// Each channel is written as uppercase hex padded to two digits, so {0, 32, 96} gives
        /// "#002060" and {255, 255, 255} gives "#FFFFFF". Only the first three entries are read,
        /// and an array with fewer than three throws IndexOutOfRangeException. A value above 255
        /// widens the string, and a negative value prints as eight hex digits.
        /// </summary>
        private static string ConvertRgbToHex003(int[] RGB)
        {
            return "#" + RGB[0].ToString("X2") + RGB[1].ToString("X2") + RGB[2].ToString("X2");
        }

        /// <summary>
        /// Each case matches only a boxed BrickColorId of that value, so a plain int with the same
        /// number, or null, falls to the default branch. A new array is built on every call, so a
        /// caller may change the result without affecting later calls.
        /// </summary>
        private static Object? ConvertBrickColorIdToRgb003(Object brickColorId)
        {
            switch (brickColorId)
            {
                case BrickColorId.White:
                    int[] white = { 255, 255, 255 };
                    return white;
                case BrickColorId.Grey:
                    int[] grey = { 161, 165, 162 };
                    return grey;
                case BrickColorId.LightYellow:
                    int[] lightYellow = { 249, 233, 153 };
                    return lightYellow;
                case BrickColorId.BrickYellow:
                    int[] brickYellow = { 215, 197, 154 };
                    return brickYellow;
                case BrickColorId.LightGreen:
                    int[] lightGreen = { 194, 218, 184 };
                    return lightGreen;
                case BrickColorId.LightReddishViolet:
                    int[] lightReddishViolet = { 232, 186, 200 };
                    return lightReddishViolet;
                case BrickColorId.LightOrange:
                    int[] lightOrange = { 243, 207, 155 };
                    return lightOrange;
                case BrickColorId.Brick:
                    int[] brick = { 215, 94, 109 };
                    return brick;
                case BrickColorId.SandRed:
                    int[] sandRed = { 214, 121, 112 };
                    return sandRed;
                case BrickColorId.Medium: // Medium stone grey
                    int[] medium = { 163, 162, 164 };
                    return medium;
                case BrickColorId.Camo:
                    int[] camo = { 58, 125, 21 };
                    return camo;
                case BrickColorId.Sand:
                    int[] sand = { 217, 184, 163 };
                    return sand;
                case BrickColorId.LightGray: // Light stone grey
                    int[] lightGray = { 229, 228, 223 };
                    return lightGray;
                case BrickColorId.LightBlue:
                    int[] lightBlue = { 180, 210, 228 };
                    return lightBlue;
                case BrickColorId.LightViolet:
                    int[] lightViolet = { 205, 164, 222 };
                    return lightViolet;
                case BrickColorId.SandBlue:
                    int[] sandBlue = { 116, 134, 157 };
                    return sandBlue;
                case BrickColorId.ReallyRed:
                    int[] reallyRed = { 200, 41, 23 };
                    return reallyRed;
                case BrickColorId.MediumBlue:
                    int[] mediumBlue = { 127, 142, 206 };
                    return mediumBlue;
                case BrickColorId.SandGreen:
                    int[] sandGreen = { 160, 190, 168 };
                    return sandGreen;
                case BrickColorId.BrightYellow:
                    int[] brightYellow = { 254, 204, 0 };
                    return brightYellow;
                case BrickColorId.OliveGreen:
                    int[] oliveGreen = { 155, 161, 56 };
                    return oliveGreen;
                case BrickColorId.SandYellow:
                    int[] sandYellow = { 201, 173, 134 };
                    return sandYellow;
                case BrickColorId.NavyBlue:
                    int[] navyBlue = { 0, 32, 96 };
                    return navyBlue;
                case BrickColorId.DarkOrange:
                    int[] darkOrange = { 201, 144, 57 };
                    return darkOrange;
                case BrickColorId.BrightViolet:
                    int[] brightViolet = { 129, 58, 149 };
                    return brightViolet;
                // The unmatched id is only logged to the console; callers must handle the null
                // result.
                default: 
                    Console.WriteLine("Unknown BrickColorId");
                    return null;
            }   
        }
    }
}
