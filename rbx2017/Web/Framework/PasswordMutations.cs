namespace rbx2017.Web.Framework;

public static class PasswordMutations
{
    private static readonly Dictionary<char, char> Leet = new()
    {
        { 'a', '4' }, { 'e', '3' }, { 'i', '1' }, { 'o', '0' }, { 's', '5' }, { 't', '7' }
    };

    // The password in leetspeak ("password" -> "p455w0rd").
    public static string BuildLeetStringPath(string password) =>
        new(password.ToLowerInvariant().Select(c => Leet.GetValueOrDefault(c, c)).ToArray());
}
