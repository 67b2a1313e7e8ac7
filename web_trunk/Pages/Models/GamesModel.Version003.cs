/*
 * GET handler for the games page, which sets no state.
 */
namespace web_trunk.Pages.Models;

public partial class GamesModel
{
    private void OnGet003()
    {
    }
}
