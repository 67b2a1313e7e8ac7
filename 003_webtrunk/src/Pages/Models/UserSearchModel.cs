namespace web_trunk.Pages.Models;

public class UserSearchModel : PageModel
{
    public AuthenticationModel AuthModel;
    public string word => Request.Query["Keyword"];
    public void OnGet(string keyword)
    {
        HttpContext.Items["EnableBackground"] = true;
    }
}
