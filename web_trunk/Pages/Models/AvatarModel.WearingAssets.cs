using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Roblox;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using web_trunk.Framework.Rendering;

namespace web_trunk.Pages.Models
{
    public partial class AvatarModel : PageModel
    {
        
        // the user's body colours (brick colour numbers) the hexadecimal strings below are made of
        private BodyColors bodyColorInfo;

        // Properties for body colors as hexadecimal strings
        private string HeadHexColor004 => BodyColorModel.Colors[bodyColorInfo.HeadColor].RGBValue.Select(i => i.ToString("X02")).Aggregate((a, b) => a + b);
        private string LeftLegHexColor004 => BodyColorModel.Colors[bodyColorInfo.LeftLegColor].RGBValue.Select(i => i.ToString("X02")).Aggregate((a, b) => a + b);
        private string LeftArmHexColor004 => BodyColorModel.Colors[bodyColorInfo.LeftArmColor].RGBValue.Select(i => i.ToString("X02")).Aggregate((a, b) => a + b);
        private string RightLegHexColor004 => BodyColorModel.Colors[bodyColorInfo.RightLegColor].RGBValue.Select(i => i.ToString("X02")).Aggregate((a, b) => a + b);
        private string RightArmHexColor004 => BodyColorModel.Colors[bodyColorInfo.RightArmColor].RGBValue.Select(i => i.ToString("X02")).Aggregate((a, b) => a + b);
        private string TorsoHexColor004 => BodyColorModel.Colors[bodyColorInfo.TorsoColor].RGBValue.Select(i => i.ToString("X02")).Aggregate((a, b) => a + b);

        // Available body colors and wearing assets
        private IEnumerable<object> OwnedAssets004 => DbFunctions.FetchAllOwnedAssets(AuthModel!.userId, 8);

        private async Task<IActionResult> OnGet004(int assetType = 8)
        {
            var userSession = SessionHandler.FetchSession(Request, Response);
            
            if (userSession == null) // no authentication ticket
                return new RedirectResult("/login");
            
            var userId = userSession.UserID;
            AuthModel = new AuthenticationModel();
            
            AuthModel.Setup(Request.Cookies[SessionHandler.IdentityName]);
            
            var wearingAssetIds = DbFunctions.FetchUserDataValue(userId, "wearingAssetIds");
            WearingAssets = wearingAssetIds as long[] ?? new long[] { };

            
            return Page();
        }

        private async void AnalyseWearingAssets(long userId)
        {
            WearingAssets = ((long[]?) DbFunctions.FetchUserDataValue(userId, "wearingAssetIds")) ?? new List<long>().ToArray();
        }
    }
}
