/*
 * GET handler for the settings page, which sets no state.
 */
namespace web_trunk.Pages.Models;

public partial class SettingsModel
{
    private void OnGet003()
    {
    }
}
