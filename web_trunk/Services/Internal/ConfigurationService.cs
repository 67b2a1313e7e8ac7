namespace web_trunk.Services.Internal;

public static class ConfigurationService
{
    // the country the site reports to devices (ISO 3166-1 alpha-2)
    public const string COUNTRY_ALPHA_2_CODE = "US";
}
