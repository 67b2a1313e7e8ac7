/*
 * Data holder that pairs an integer error code with its message text.
 */
namespace web_trunk.Web.Framework.Models;

public class ErrorResponse
{
    public int Code { get; set; }

    public string Message { get; set; }
}
