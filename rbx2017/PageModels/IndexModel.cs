/*
 * Backs the index page, copying the reCAPTCHA site and secret keys from SignatureFramework into
 * properties when the model is created.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using rbx2017.Web.Framework;

namespace rbx2017.PageModels
{
    public class IndexModel : PageModel
    {

        public string SiteKey { get; set; } = SignatureFramework.RecaptchaSiteKey;

        public string SecretKey { get; set; } = SignatureFramework.RecaptchaSecretKey;

        public void OnGet()
        {
        }
    }
}
