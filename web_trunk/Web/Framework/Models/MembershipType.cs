namespace web_trunk.Web.Framework.Models;

public enum MembershipType
{
    None = 0,
    BuildersClub = 1,
    TurboBuildersClub = 2,
    OutrageousBuildersClub = 3
}
