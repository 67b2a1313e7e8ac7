namespace web_trunk.Web.Framework.Models
{
    public class AssetInfo
    {
        public long id {  get; set; }
    }
}

namespace web_trunk.Web.Framework.Models
{
    public class BrickColorInfoModel
    {
        public string Name { get; set; }
        public int Number { get; set; }
        public int[] RGBValue { get; set; }
    }
}

namespace web_trunk.Web.Framework.Models
{
    public class BodyColorModel
    {
        public static BrickColorInfoModel[] Colors { get; set; }
    }
}

namespace web_trunk.Web.Framework.Models
{
    public class ErrorResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
    }
}

namespace web_trunk.Web.Framework.Models
{
    public class JoinTicket
    {
        public string jobId { get; set; }
        public long userId { get; set; }
    }
}

namespace web_trunk.Web.Framework.Models
{
    public class GameAuthTicket
    {
        public long userId { get; set; }
        public string ticket { get; set; }
    }
}

namespace web_trunk.Web.Framework.Models
{
    public class BodyColors
    {
        public int HeadColor { get; set; }
        public int LeftArmColor { get; set; }
        public int LeftLegColor { get; set; }
        public int RightArmColor { get; set; }
        public int RightLegColor { get; set; }
        public int TorsoColor { get; set; } 
}
}
