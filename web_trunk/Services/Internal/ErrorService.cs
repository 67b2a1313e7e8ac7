namespace web_trunk.Services.Internal;

// the texts and icons of the error page
public static class ErrorService
{
    public const string HeaderErrorCode404 = "Not Found";
    public const string HeroMessageErrorCode404 = "The content you are looking for cannot be found.";
    public const string IconErrorCode404 = "/assets/error/not_found.jpg";

    public const string HeaderErrorCodeNotFound = "An error occurred";
    public const string HeroMessageErrorCodeNotFound = "Please go back and try again.";
    public const string IconErrorCodeNotFound = "/assets/error/not_found.jpg";
}
