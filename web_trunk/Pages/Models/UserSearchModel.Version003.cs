/*
 * Sets the EnableBackground request item to true; the keyword argument is not read.
 */
namespace web_trunk.Pages.Models;

public partial class UserSearchModel
{
    private void OnGet003(string keyword)
    {
        HttpContext.Items["EnableBackground"] = true;
    }
}
