using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace web_trunk.Web.Framework.Models;

public class BrickColorInfoModel
{
    public string Name { get; set; }
    
    public int Number { get; set; }
    
    public int[] RGBValue { get; set; }
}

public class BodyColorModel
{
    public static BrickColorInfoModel[] Colors { get; set; }

    static BodyColorModel()
    {
        Colors = JsonConvert.DeserializeObject<BrickColorInfoModel[]>(File.ReadAllText("datastore/brickcolors.json"));
    }
}
