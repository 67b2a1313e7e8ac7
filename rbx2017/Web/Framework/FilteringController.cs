using CSharpSQL;
using CSharpSQL.Enums;
using CSharpSQL.SQL;
using Microsoft.AspNetCore.Mvc;
namespace rbx2017.Web.Framework;

public partial class FilteringController : ControllerBase
{
    #region InterNet ANGER
    public static bool IsFiltered(string Text, string Password = null!)
    {
        
        for (int i = 0; i < Redacted.Length; ++i) 
        {
            if (Text.Contains(Redacted[i])) return true;
            
            if (Password is null) continue;

            var mutatedFromPassword = PasswordMutations.BuildLeetStringPath(Password!);

            if (Text.Contains(mutatedFromPassword)) return true;
        }

        if (Text.Length > 25) return true;
        if (Text.Length < 3) return true;

        return false;
    }

    public static async Task<bool> IsTaken(string username)
    {
        using var database = DatabaseFramework.connection;

        var result = await Selecter.Build()
        .text(@"FROM ""{table}"" WHERE ""{src}"" = @username")
        .table("Users")
        .star()
        .compile("username")
        .QueryAsync(database, ("@username", username));

        return result.Count > 0;
    }
    #endregion
}
