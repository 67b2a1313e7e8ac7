using Microsoft.AspNetCore.Mvc.RazorPages;

using web_trunk.Web.Framework.Website;
using Microsoft.AspNetCore.Mvc;

namespace web_trunk.Pages.Models
{
    public partial class InventoryModel : PageModel
    {
        public AuthenticationModel AuthModel;
        public string username { get; set; }
        public long? UserId {  get; set; }

        public void OnGet(long userId)
        {
            AuthModel = new AuthenticationModel();
            AuthModel.Setup(Request.Cookies[".ROBLOSECURITY"] ?? "");
            UserId = userId;
            username = UserFramework.GetUsernameByUserId(userId);
        }
    }
}
