/*
 * Holds a fixed, process-wide table of named colours, each pairing a display name and an integer
 * number with a three-element RGB array. BrickColorInfoModel is the shape of one record, and
 * BodyColorModel.Colors is a static array of those records built once, when the class's static
 * members are first used. Callers read the table to map between names, numbers and RGB triples.
 * The property is static with a public setter, and both the outer array and each inner RGB array
 * are mutable, so any change made through it is seen by every caller in the process.
 */
namespace web_trunk.Web.Framework.Models;

/// <summary>
/// One entry of the colour table with no logic of its own. All three properties are settable, so
/// nothing keeps Name, Number and RGBValue consistent with each other.
/// </summary>
public class BrickColorInfoModel
{
    /// <summary>
    /// Human-readable label. One table entry has the literal text "null" as its name, which is a
    /// string and not a null reference, so null checks on Name will not skip it.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Identifier for the colour, but it is not unique in the table. 43 appears both as the literal
    /// 43 and as 0x2B, and 45 both as 45 and as 0x2D. A lookup by Number that stops at the first
    /// match therefore returns the earlier entry of each pair.
    /// </summary>
    public int Number { get; set; }

    /// <summary>
    /// Red, green and blue components, in that order. Every entry in the table has exactly three
    /// values, each between 0 and 255. The getter returns the same array instance, so writing into
    /// it changes the shared entry for all readers.
    /// </summary>
    public int[] RGBValue { get; set; }
}

public partial class BodyColorModel
{
    /// <summary>
    /// An index into this array is not the colour's Number. For example, Colors[4] has Number 5,
    /// because 4 is absent from the table. The entries are also not sorted by Number, since the
    /// hexadecimal ones restart at 43 after 45. A search over the whole array is therefore the only
    /// way to find a colour by number. The entry at index 0 has Number 0 and RGB 0, 0, 0.
    /// </summary>
    public static BrickColorInfoModel[] Colors { get; set; } =
    {
    new BrickColorInfoModel { Name = "null", Number = 0, RGBValue = new int[] { 0, 0, 0 } },
    new BrickColorInfoModel { Name = "White", Number = 1, RGBValue = new int[] { 242, 243, 243 } },
    new BrickColorInfoModel { Name = "Grey", Number = 2, RGBValue = new int[] { 161, 165, 162 } },
    new BrickColorInfoModel { Name = "Light yellow", Number = 3, RGBValue = new int[] { 249, 233, 153 } },
    new BrickColorInfoModel { Name = "Brick yellow", Number = 5, RGBValue = new int[] { 215, 197, 154 } },
    new BrickColorInfoModel { Name = "Light green (Mint)", Number = 6, RGBValue = new int[] { 194, 218, 184 } },
    new BrickColorInfoModel { Name = "Light reddish violet", Number = 9, RGBValue = new int[] { 232, 186, 200 } },
    new BrickColorInfoModel { Name = "Pastel Blue", Number = 11, RGBValue = new int[] { 128, 187, 219 } },
    new BrickColorInfoModel { Name = "Light orange brown", Number = 12, RGBValue = new int[] { 203, 132, 66 } },
    new BrickColorInfoModel { Name = "Nougat", Number = 18, RGBValue = new int[] { 204, 142, 105 } },
    new BrickColorInfoModel { Name = "Bright red", Number = 21, RGBValue = new int[] { 196, 40, 28 } },
    new BrickColorInfoModel { Name = "Med. reddish violet", Number = 22, RGBValue = new int[] { 196, 112, 160 } },
    new BrickColorInfoModel { Name = "Bright blue", Number = 23, RGBValue = new int[] { 13, 105, 172 } },
    new BrickColorInfoModel { Name = "Bright yellow", Number = 24, RGBValue = new int[] { 245, 205, 48 } },
    new BrickColorInfoModel { Name = "Earth orange", Number = 25, RGBValue = new int[] { 98, 71, 50 } },
    new BrickColorInfoModel { Name = "Black", Number = 26, RGBValue = new int[] { 27, 42, 53 } },
    new BrickColorInfoModel { Name = "Dark grey metallic", Number = 27, RGBValue = new int[] { 109, 110, 108 } },
    new BrickColorInfoModel { Name = "Black metallic", Number = 28, RGBValue = new int[] { 40, 40, 40 } },
    new BrickColorInfoModel { Name = "Light grey metallic", Number = 29, RGBValue = new int[] { 160, 160, 160 } },
    new BrickColorInfoModel { Name = "Sand blue metallic", Number = 36, RGBValue = new int[] { 112, 149, 206 } },
    new BrickColorInfoModel { Name = "Sand red metallic", Number = 37, RGBValue = new int[] { 150, 112, 159 } },
    new BrickColorInfoModel { Name = "Dark red", Number = 38, RGBValue = new int[] { 123, 0, 11 } },
    new BrickColorInfoModel { Name = "Medium blue", Number = 39, RGBValue = new int[] { 128, 194, 235 } },
    new BrickColorInfoModel { Name = "Toothpaste", Number = 40, RGBValue = new int[] { 159, 243, 233 } },
    new BrickColorInfoModel { Name = "Warm yellowish orange", Number = 42, RGBValue = new int[] { 226, 154, 43 } },
    new BrickColorInfoModel { Name = "Cool yellow", Number = 43, RGBValue = new int[] { 253, 234, 141 } },
    new BrickColorInfoModel { Name = "Smoky grey", Number = 45, RGBValue = new int[] { 125, 134, 142 } },
    new BrickColorInfoModel { Name = "Lime green", Number = 0x2B, RGBValue = new int[] { 185, 196, 177 } },
    new BrickColorInfoModel { Name = "Sea green", Number = 0x2D, RGBValue = new int[] { 155, 169, 157 } },
    new BrickColorInfoModel { Name = "Royal purple", Number = 0x30, RGBValue = new int[] { 109, 147, 187 } },
    new BrickColorInfoModel { Name = "Hot pink", Number = 0x34, RGBValue = new int[] { 151, 191, 196 } },
    new BrickColorInfoModel { Name = "Burgundy", Number = 0x35, RGBValue = new int[] { 121, 191, 163 } },
    new BrickColorInfoModel { Name = "Magenta", Number = 0x7B, RGBValue = new int[] { 220, 188, 129 } },
    new BrickColorInfoModel { Name = "Light orange", Number = 0x7C, RGBValue = new int[] { 230, 173, 111 } },
    new BrickColorInfoModel { Name = "Bright bluish green", Number = 0x83, RGBValue = new int[] { 15, 152, 168 } },
    new BrickColorInfoModel { Name = "Bright yellowish green", Number = 0x85, RGBValue = new int[] { 22, 115, 211 } },
    new BrickColorInfoModel { Name = "Baby blue", Number = 0xA2, RGBValue = new int[] { 90, 123, 165 } },
    new BrickColorInfoModel { Name = "Silver metallic", Number = 0xC2, RGBValue = new int[] { 114, 117, 128 } },
    new BrickColorInfoModel { Name = "Yellow flip/flop", Number = 0xC7, RGBValue = new int[] { 229, 228, 223 } },
    new BrickColorInfoModel { Name = "Maroon", Number = 0xC8, RGBValue = new int[] { 174, 122, 89 } },
    new BrickColorInfoModel { Name = "Army green", Number = 0xD3, RGBValue = new int[] { 126, 135, 120 } },
    new BrickColorInfoModel { Name = "Pearl", Number = 0xD4, RGBValue = new int[] { 224, 224, 224 } },
    new BrickColorInfoModel { Name = "Med. bright orange", Number = 0xD9, RGBValue = new int[] { 160, 188, 172 } },
    new BrickColorInfoModel { Name = "Fossil", Number = 0xDA, RGBValue = new int[] { 161, 164, 148 } },
    new BrickColorInfoModel { Name = "Lavender", Number = 0xDB, RGBValue = new int[] { 205, 205, 235 } },
    new BrickColorInfoModel { Name = "Alder", Number = 0x1B6, RGBValue = new int[] { 180, 132, 85 } },
    new BrickColorInfoModel { Name = "Reddish lilac", Number = 0x1C0, RGBValue = new int[] { 140, 91, 159 } },
    new BrickColorInfoModel { Name = "Sand blue", Number = 0x1C4, RGBValue = new int[] { 116, 134, 157 } },
    new BrickColorInfoModel { Name = "Sand red", Number = 0x1C7, RGBValue = new int[] { 163, 133, 126 } },
    new BrickColorInfoModel { Name = "Tr. Yellow", Number = 0x307, RGBValue = new int[] { 211, 190, 150 } },
    new BrickColorInfoModel { Name = "Tr. Blue", Number = 0x3E7, RGBValue = new int[] { 166, 215, 181 } },
    new BrickColorInfoModel { Name = "Tr. Flu. Reddish orange", Number = 0x3F0, RGBValue = new int[] { 213, 115, 61 } },
    new BrickColorInfoModel { Name = "Tr. Flu. Green", Number = 0x3FF, RGBValue = new int[] { 216, 221, 86 } },
    new BrickColorInfoModel { Name = "Phosph. White", Number = 0x5C1, RGBValue = new int[] { 231, 231, 236 } }
    };
}
