using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Framework.Roblox;
using web_trunk.Web.Framework.DraraRel;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using web_trunk.Framework.Rendering;

namespace web_trunk.Pages.Models
{
    public partial class AvatarModel : PageModel
    {
        public AuthenticationModel AuthModel;
        
        // Properties for body colors as hexadecimal strings
        public string HeadHexColor => BodyColorModel.Colors[bodyColorInfo.HeadColor].RGBValue.Select(i => i.ToString("X02")).Aggregate((a, b) => a + b);
        public string LeftLegHexColor => BodyColorModel.Colors[bodyColorInfo.LeftLegColor].RGBValue.Select(i => i.ToString("X02")).Aggregate((a, b) => a + b);
        public string LeftArmHexColor => BodyColorModel.Colors[bodyColorInfo.LeftArmColor].RGBValue.Select(i => i.ToString("X02")).Aggregate((a, b) => a + b);
        public string RightLegHexColor => BodyColorModel.Colors[bodyColorInfo.RightLegColor].RGBValue.Select(i => i.ToString("X02")).Aggregate((a, b) => a + b);
        public string RightArmHexColor => BodyColorModel.Colors[bodyColorInfo.RightArmColor].RGBValue.Select(i => i.ToString("X02")).Aggregate((a, b) => a + b);
        public string TorsoHexColor => BodyColorModel.Colors[bodyColorInfo.TorsoColor].RGBValue.Select(i => i.ToString("X02")).Aggregate((a, b) => a + b);

        // Available body colors and wearing assets
        public IEnumerable<object> OwnedAssets => Database.FetchAllOwnedAssets(AuthModel!.userId, 8);
        public long[] WearingAssets { get; private set; }

        public async Task<IActionResult> OnGet(int assetType = 8)
        {
            var userSession = SessionHandler.FetchSession(Request, Response);
            
            if (userSession == null) // no authentication ticket
                return new RedirectResult("/login");
            
            var userId = userSession.UserID;
            AuthModel = new AuthenticationModel();
            
            AuthModel.Setup(Request.Cookies[SessionHandler.IdentityName]);
            
            var wearingUrl = DbFunctions.FetchUserDataValue(userId, "wearingAssetIds");
            WearingAssets = wearingUrl as long[] ?? new long[] { };

            
            return Page();
        }

        private async void AnalyseWearingAssets(long userId)
        {
            WearingAssets = ((long[]?) DbFunctions.FetchUserDataValue(userId, "wearingAssetIds")) ?? new List<long>().ToArray();
        }
    }
}
