using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Website;
using web_trunk.Pages.Models.APIs;

namespace web_trunk.Pages.Models;

public partial class AvatarModel
{
    // body colors
    public string HeadHexColor { get; private set; }
    public string LeftLegHexColor { get; private set; }
    public string LeftArmHexColor { get; private set; }
    public string RightLegHexColor { get; private set; }
    public string RightArmHexColor { get; private set; }
    public string TorsoHexColor { get; private set; }

    // assets
    public IEnumerable<dynamic> OwnedAssets { get; private set; }
    public long[] WearingAssets { get; private set; }
    public async Task<IActionResult> OnGet(int assetType = 8)
    {
        AuthReturn authReturn = await AuthModel.FetchUserData(UnifiedAuthType.OnlyWebsite);
        if (authReturn.IsRedirect)
        {
            return authReturn.ActionResult;
        }

        var userId = AuthModel.userInfo.id;
        OwnedAssets = await DatabaseConns.AssetOwnerships.FetchForUserBody(
            userId: userId,
            assetType: assetType
        );
        WearingAssets = await APIServices.FetchUserService.FetchBodyAssets(userId);
        var colors = await APIServices.FetchUserService.FetchBodyColors(userId);
        HeadHexColor = colors.headColor;
        LeftLegHexColor = colors.leftLegColor;
        LeftArmHexColor = colors.leftArmColor;
        RightLegHexColor = colors.rightLegColor;
        RightArmHexColor = colors.rightArmColor;
        TorsoHexColor = colors.torsoColor;
        return Page();
    }
}
