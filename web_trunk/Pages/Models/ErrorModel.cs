using System.Net;

namespace web_trunk.Pages.Models;

public partial class ErrorModel
{
    public static readonly long[] whitelistedStatusCodes =
    {
        (long)HttpStatusCode.NotFound,
        (long)HttpStatusCode.Forbidden,
        (long)HttpStatusCode.Unauthorized,
        (long)HttpStatusCode.BadRequest,
        (long)HttpStatusCode.BadGateway,
        (long)HttpStatusCode.GatewayTimeout,
        (long)HttpStatusCode.InternalServerError
    };

    public void OnGet(long code)
    {
        this.error_code = code;
        switch (code)
        {
            case (long)HttpStatusCode.NotFound:
                this.error_title = "Not Found";
                this.error_message = "The content you are looking for cannot be found.";
                this.error_image = "/assets/error/not_found.jpg";
                break;
            case (long)HttpStatusCode.Unauthorized:
                this.error_title = "You are not logged in.";
                this.error_message = "You need to log in to do that.";
                this.error_image = "/assets/error/not_found.jpg";
                break;
            case (long)HttpStatusCode.Forbidden:
                this.error_title = "You are forbidden to access " + HttpContext.Request.Path;
                this.error_message = string.Empty; 
                this.error_image = "/assets/error/not_found.jpg";
                break;
            case (long)HttpStatusCode.BadRequest:
                this.error_title = "Bad Request";
                this.error_message = "Please check your inputs and try again.";
                this.error_image = "/assets/error/not_found.jpg";
                break;
            case (long)HttpStatusCode.BadGateway:
                this.error_title = "Bad Gateway";
                this.error_message = "Please check that the server is up and running.";
                this.error_image = "/assets/error/not_found.jpg";
                break;
            case (long)HttpStatusCode.GatewayTimeout:
                this.error_title = "Gateway Timeout";
                this.error_message = "Please check that the server is up and running.";
                this.error_image = "/assets/error/not_found.jpg";
                break;
            case (long)HttpStatusCode.InternalServerError:
                this.error_title = "Internal Server Error";
                this.error_message = "An internal server issue occurred. Please go back and try again.";
                this.error_image = "/assets/error/not_found.jpg";
                break;
        }
    }
}
