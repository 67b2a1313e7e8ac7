using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace web_trunk.Web.Services;

// HS256-signed tokens that carry a user id (the game's auth tickets): made for a user, read back only when
// the signature checks with the key
public class JsonWebToken
{
    private readonly byte[] key;

    public JsonWebToken(string key) => this.key = Encoding.UTF8.GetBytes(key ?? "");

    public record Token(long UserId, string Value)
    {
        public override string ToString() => Value;
    }

    public string CreateToken(long userId)
    {
        var unsigned = Base64Url(JsonSerializer.SerializeToUtf8Bytes(new { alg = "HS256", typ = "JWT" })) + "." +
                       Base64Url(JsonSerializer.SerializeToUtf8Bytes(new { UserId = userId, iat = DateTimeOffset.UtcNow.ToUnixTimeSeconds() }));
        return unsigned + "." + Sign(unsigned);
    }

    // the token's user, or null when the token is missing, malformed or not signed with the key
    public Token ValidateToken(string token)
    {
        if (string.IsNullOrEmpty(token)) return null;
        if (token.StartsWith("Bearer ")) token = token["Bearer ".Length..];
        var parts = token.Split('.');
        if (parts.Length != 3 || !CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(Sign(parts[0] + "." + parts[1])), Encoding.ASCII.GetBytes(parts[2])))
            return null;
        try
        {
            using var payload = JsonDocument.Parse(Convert.FromBase64String(parts[1].Replace('-', '+').Replace('_', '/').PadRight((parts[1].Length + 3) / 4 * 4, '=')));
            return payload.RootElement.TryGetProperty("UserId", out var userId) ? new Token(userId.GetInt64(), token) : null;
        }
        catch (Exception e) when (e is FormatException or JsonException or InvalidOperationException)
        {
            return null;
        }
    }

    private string Sign(string unsigned) => Base64Url(HMACSHA256.HashData(key, Encoding.ASCII.GetBytes(unsigned)));

    private static string Base64Url(byte[] bytes) => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
