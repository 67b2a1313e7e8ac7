namespace web_trunk.Web.Framework.Utilities;

public static class DateUtilities
{
    // a date as the pages show it
    public static string OnFormatDate(DateTime date) => date.ToString("MM/dd/yyyy");
}
