/*
 * Converts colour data for avatars. ConvertBrickColorIdToRgb looks up a brick colour id in a fixed
 * table and returns an object with r, g and b properties. ConvertRgbToHex turns a three-channel
 * array into a six-digit hex string with no leading '#'. ConvertRgbToHex formats each channel
 * through ConvertHexToString. The two public methods do not call each other, so a caller that
 * wants hex from an id has to move the values between them.
 */
namespace web_trunk.Web.Framework.Roblox;

public partial class BrickColorConversionFramework
{
    /// <summary>
    /// Takes channels 0, 1 and 2 in that order. The array needs at least three elements or indexing
    /// throws, and any extra elements are ignored. For example, { 163, 162, 165 } gives "A3A2A5".
    /// </summary>
    public static string ConvertRgbToHex(int[] RGB)
    {
        // "X2" pads to at least two uppercase digits, so 5 becomes "05". A value above 255
        // produces more digits: 256 becomes "100", which makes the string longer than six
        // characters.
        return $"{ConvertHexToString(RGB[0])}{ConvertHexToString(RGB[1])}{ConvertHexToString(RGB[2])}";
    }

    // one colour channel (0-255) as two hexadecimal digits
    private static string ConvertHexToString(int value)
    {
        return value.ToString("X2");
    }

    /// <summary>
    /// The id is typed as object and the cases are int constant patterns, so only a boxed int can
    /// match. A long, a string or null falls through to the default grey.
    /// </summary>
    public static object ConvertBrickColorIdToRgb(object brickColorId)
    {
        // This default is kept for any id the switch does not list. Id 194 lists the same three
        // values.
        int[] rgb = new int[] { 163, 162, 165 }; // grey

        // Each listed id replaces the whole array. No case falls through, and ids that repeat
        // colours (for example 331 and 1032) are separate entries.
        switch (brickColorId)
        {
            case 1: rgb = new int[] { 242, 243, 243 }; break;
            case 5: rgb = new int[] { 215, 197, 154 }; break;
            case 18: rgb = new int[] { 204, 142, 105 }; break;
            case 21: rgb = new int[] { 196, 40, 28 }; break;
            case 23: rgb = new int[] { 13, 105, 172 }; break;
            case 24: rgb = new int[] { 245, 205, 48 }; break;
            case 26: rgb = new int[] { 27, 42, 53 }; break;
            case 27: rgb = new int[] { 109, 110, 108 }; break;
            case 28: rgb = new int[] { 40, 127, 71 }; break;
            case 45: rgb = new int[] { 180, 210, 228 }; break;
            case 65: rgb = new int[] { 197, 155, 0 }; break;
            case 101: rgb = new int[] { 218, 134, 122 }; break;
            case 102: rgb = new int[] { 110, 153, 202 }; break;
            case 104: rgb = new int[] { 107, 50, 124 }; break;
            case 105: rgb = new int[] { 226, 155, 64 }; break;
            case 106: rgb = new int[] { 218, 133, 64 }; break;
            case 111: rgb = new int[] { 191, 183, 177 }; break;
            case 119: rgb = new int[] { 164, 189, 71 }; break;
            case 125: rgb = new int[] { 234, 184, 146 }; break;
            case 135: rgb = new int[] { 116, 134, 157 }; break;
            case 140: rgb = new int[] { 32, 58, 86 }; break;
            case 141: rgb = new int[] { 39, 70, 45 }; break;
            case 151: rgb = new int[] { 120, 144, 130 }; break;
            case 191: rgb = new int[] { 232, 171, 45 }; break;
            case 192: rgb = new int[] { 105, 64, 40 }; break;
            case 194: rgb = new int[] { 163, 162, 165 }; break;
            case 195: rgb = new int[] { 70, 103, 164 }; break;
            case 196: rgb = new int[] { 35, 71, 139 }; break;
            case 199: rgb = new int[] { 99, 95, 98 }; break;
            case 208: rgb = new int[] { 229, 228, 223 }; break;
            case 217: rgb = new int[] { 124, 92, 70 }; break;
            case 218: rgb = new int[] { 150, 112, 159 }; break;
            case 219: rgb = new int[] { 107, 98, 155 }; break;
            case 221: rgb = new int[] { 205, 84, 205 }; break;
            case 222: rgb = new int[] { 228, 173, 200 }; break;
            case 226: rgb = new int[] { 253, 234, 141 }; break;
            case 268: rgb = new int[] { 52, 42, 127 }; break;
            case 290: rgb = new int[] { 241, 231, 199 }; break;
            case 301: rgb = new int[] { 80, 109, 84 }; break;
            case 304: rgb = new int[] { 215, 148, 175 }; break;
            case 314: rgb = new int[] { 159, 161, 172 }; break;
            case 324: rgb = new int[] { 168, 189, 153 }; break;
            case 327: rgb = new int[] { 151, 0, 0 }; break;
            case 328: rgb = new int[] { 177, 229, 166 }; break;
            case 331: rgb = new int[] { 255, 0, 191 }; break;
            case 333: rgb = new int[] { 239, 184, 56 }; break;
            case 334: rgb = new int[] { 248, 217, 109 }; break;
            case 335: rgb = new int[] { 231, 231, 236 }; break;
            case 336: rgb = new int[] { 199, 212, 228 }; break;
            case 337: rgb = new int[] { 255, 148, 148 }; break;
            case 338: rgb = new int[] { 190, 104, 98 }; break;
            case 339: rgb = new int[] { 215, 169, 75 }; break;
            case 342: rgb = new int[] { 212, 144, 189 }; break;
            case 343: rgb = new int[] { 129, 126, 113 }; break;
            case 345: rgb = new int[] { 85, 87, 87 }; break;
            case 346: rgb = new int[] { 112, 116, 134 }; break;
            case 347: rgb = new int[] { 26, 184, 99 }; break;
            case 348: rgb = new int[] { 164, 189, 70 }; break;
            case 349: rgb = new int[] { 218, 232, 92 }; break;
            case 350: rgb = new int[] { 122, 188, 150 }; break;
            case 351: rgb = new int[] { 188, 227, 154 }; break;
            case 352: rgb = new int[] { 199, 210, 60 }; break;
            case 353: rgb = new int[] { 132, 182, 142 }; break;
            case 354: rgb = new int[] { 217, 134, 55 }; break;
            case 355: rgb = new int[] { 112, 149, 120 }; break;
            case 356: rgb = new int[] { 130, 138, 93 }; break;
            case 357: rgb = new int[] { 175, 121, 53 }; break;
            case 358: rgb = new int[] { 227, 199, 134 }; break;
            case 359: rgb = new int[] { 175, 148, 131 }; break;
            case 360: rgb = new int[] { 150, 103, 102 }; break;
            case 361: rgb = new int[] { 99, 95, 97 }; break;
            case 362: rgb = new int[] { 249, 233, 204 }; break;
            case 363: rgb = new int[] { 157, 154, 147 }; break;
            case 364: rgb = new int[] { 90, 58, 34 }; break;
            case 365: rgb = new int[] { 234, 184, 145 }; break;
            case 366: rgb = new int[] { 210, 145, 57 }; break;
            case 367: rgb = new int[] { 149, 138, 114 }; break;
            case 368: rgb = new int[] { 13, 69, 26 }; break;
            case 369: rgb = new int[] { 196, 40, 27 }; break;
            case 370: rgb = new int[] { 214, 162, 87 }; break;
            case 371: rgb = new int[] { 215, 197, 154 }; break;
            case 373: rgb = new int[] { 235, 184, 127 }; break;
            case 374: rgb = new int[] { 107, 159, 119 }; break;
            case 375: rgb = new int[] { 199, 210, 60 }; break;
            case 376: rgb = new int[] { 162, 190, 156 }; break;
            // C# has no octal literals, so 038 is the decimal int 38.
            case 038: rgb = new int[] { 160, 187, 220 }; break;
            // The 1001 to 1032 block is a second run of ids that continues past the 3xx range.
            // Lookup does not depend on ordering, because a switch matches on value.
            case 1001: rgb = new int[] { 248, 248, 248 }; break;
            case 1002: rgb = new int[] { 205, 205, 205 }; break;
            case 1003: rgb = new int[] { 17, 17, 17 }; break;
            case 1004: rgb = new int[] { 255, 0, 0 }; break;
            case 1005: rgb = new int[] { 255, 176, 0 }; break;
            case 1006: rgb = new int[] { 180, 128, 255 }; break;
            case 1007: rgb = new int[] { 164, 28, 34 }; break;
            case 1008: rgb = new int[] { 193, 190, 66 }; break;
            case 1009: rgb = new int[] { 255, 255, 0 }; break;
            case 1010: rgb = new int[] { 0, 0, 255 }; break;
            case 1011: rgb = new int[] { 2, 20, 180 }; break;
            case 1012: rgb = new int[] { 33, 84, 185 }; break;
            case 1013: rgb = new int[] { 4, 175, 236 }; break;
            case 1014: rgb = new int[] { 170, 85, 0 }; break;
            case 1015: rgb = new int[] { 170, 0, 170 }; break;
            case 1016: rgb = new int[] { 255, 102, 204 }; break;
            case 1017: rgb = new int[] { 255, 175, 0 }; break;
            case 1018: rgb = new int[] { 18, 238, 212 }; break;
            case 1019: rgb = new int[] { 0, 255, 255 }; break;
            case 1020: rgb = new int[] { 0, 255, 0 }; break;
            case 1021: rgb = new int[] { 58, 125, 21 }; break;
            case 1022: rgb = new int[] { 127, 142, 100 }; break;
            case 1023: rgb = new int[] { 140, 91, 159 }; break;
            case 1024: rgb = new int[] { 175, 221, 255 }; break;
            case 1025: rgb = new int[] { 255, 201, 201 }; break;
            case 1026: rgb = new int[] { 177, 167, 255 }; break;
            case 1027: rgb = new int[] { 159, 243, 233 }; break;
            case 1028: rgb = new int[] { 204, 255, 204 }; break;
            case 1029: rgb = new int[] { 255, 255, 204 }; break;
            case 1030: rgb = new int[] { 255, 204, 153 }; break;
            case 1031: rgb = new int[] { 98, 37, 209 }; break;
            case 1032: rgb = new int[] { 255, 0, 191 }; break;
        }

        // Returns a fresh anonymous object with lowercase r, g and b integer properties. Callers
        // that serialise it get those names as JSON keys.
        return new {
            r = rgb[0],
            g = rgb[1],
            b = rgb[2]
        };
    }
}
