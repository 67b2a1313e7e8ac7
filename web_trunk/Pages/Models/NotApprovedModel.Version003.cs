/*
 * GET handler for the not-approved page, which sets no state.
 */
namespace web_trunk.Pages.Models;

public partial class NotApprovedModel
{
    private void OnGet003()
    {
    }
}
