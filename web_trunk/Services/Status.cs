using web_trunk.Objects;

namespace web_trunk.Services;

// the jobs sent to RCC servers whose results are awaited (SoapFramework's thumbnail jobs), by job id
public static class Status
{
    // when the job expires (unix milliseconds)
    public static Dictionary<string, long> JobExpiration = new();

    // until when a report of the job is expected (unix milliseconds)
    public static Dictionary<string, long> ExpectReport = new();

    // the result the RCC server reported for the job
    public static Dictionary<string, rbx_asset_cache> JobResults = new();

    // the job's baton: "thumbnailbaton" while a thumbnail is awaited
    public static Dictionary<string, string> Batons = new();

    // the character appearance URL the job renders
    public static Dictionary<string, string> GUIDToCharacterApp = new();
}
