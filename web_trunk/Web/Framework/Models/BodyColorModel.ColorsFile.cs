using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace web_trunk.Web.Framework.Models;

public partial class BodyColorModel
{
    static BodyColorModel()
    {
        Colors = JsonConvert.DeserializeObject<BrickColorInfoModel[]>(File.ReadAllText("datastore/brickcolors.json"));
    }
}
