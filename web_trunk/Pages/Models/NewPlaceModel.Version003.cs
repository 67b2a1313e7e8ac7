/*
 * GET handler for the new-place page, which sets no state.
 */
namespace web_trunk.Pages.Models;

public partial class NewPlaceModel
{
    private void OnGet003()
    {
    }
}
