/*
 * Game listing for GameFramework; GetAllGames002 returns an empty OkResult as an object.
 */
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Website;
using web_trunk.Web.Controllers;     
using web_trunk.Web.Services;

namespace web_trunk.Web.Framework.Website
{
    public partial class GameFramework
    {
        private static async Task<object> GetAllGames002()
        {
            return new OkResult();
        }
    }
}
