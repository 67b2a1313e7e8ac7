namespace web_trunk.Web.Framework.Roblox;

// this.JSON(value): a controller's answer of a value as JSON
public static class ControllerJsonExtensions
{
    public static ActionResult JSON(this ControllerBase controller, object value) => new JsonResult(value);
}
