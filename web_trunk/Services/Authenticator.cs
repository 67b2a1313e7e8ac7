using web_trunk.Web;
using web_trunk.Web.Services;

namespace web_trunk.Services;

// the game auth ticket of a user: the same signed ticket game-auth/getauthticket hands out
public static class Authenticator
{
    public static string GenerateAuthticket(long userId, string ipAddress) => new JsonWebToken(Settings.JWTKey).CreateToken(userId);
}
