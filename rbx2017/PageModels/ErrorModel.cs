using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
namespace rbx2017.PageModels;

public class ErrorModel : PageModel
    {
        public static readonly long[] whitelistedStatusCodes = 
        {
            404,
            403,
            401,
            500
        };
        
        public long error_code { get; set; }
        public string? error_title { get; set; }
        public string? error_message { get; set; }
        public string? error_image { get; set; }
        
        
        public void OnGet(long code)
        {
            if (whitelistedStatusCodes.Contains(code) || 
            HttpContext.Response.StatusCode == 999)
            {
                error_code = code;    
            }
            else
            {
                error_code = 404;    
            }

            switch (error_code)
            {
                case 999:
                    {
                        error_title = "Roblox has banned you :(";
                        error_message = "The page seems to be\nvery very old okay its the products section\nand its ancient in studio\nwe are retrofitting it also to be free";
                        error_image = "Moon.gif";
                        return;
                    }
                default:
                case 404:
                    {
                        error_title = "Not Found!";
                        error_message = "This page seems to be\nvery very old okay its the products section\nand its ancient in studio\nwe are retrofitting it also to be free";
                        error_image = "Moon.gif";
                        return;
                    }
                case 401:
                    {
                        error_title = "Unauthorized";
                        error_message = "You are unauthorized to view this page!"; 
                        error_image = "Moon.gif";
                        Response.Cookies.Delete(".ROBLOSECURITY");
                        return;
                    }
                case 500:
                    {
                        error_title = "A Error Occured!"; 
                        error_message = "The page seems to be\nvery very old okay its the products section\nand its ancient in studio\nwe are retrofitting it also to be free";
                        error_image = "Moon.gif";   
                        return;
                    }
            }
    }
}
