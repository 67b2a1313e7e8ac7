// Stand-in for the generated RCCService SOAP client: the job categories an RCC server runs jobs under.
namespace RCCServiceSoap;

public enum RCCJOBCategory
{
    AVATAR = 0,
    GAMESERVER = 1,
    RENDER_PLACE = 2,
    _3D_RENDER = 3
}
