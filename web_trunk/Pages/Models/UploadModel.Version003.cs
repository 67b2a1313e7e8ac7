/*
 * GET handler for the upload page, which sets no state.
 */
using web_trunk.Web.Framework.Website;

namespace web_trunk.Pages.Models;

public partial class UploadModel
{
    private void OnGet003()
    {
    }
}
