using Microsoft.AspNetCore.Mvc;
using web_trunk.Web.Framework.CtlSupport;
using Npgsql;
using web_trunk.Web.Framework.Website;
using web_trunk.Web.Controllers;     
using web_trunk.Web.Services;

namespace web_trunk.Web.Framework.Website
{
    public class GameFramework : ControllerBase
    {
        public static async Task<object> GetAllGames()
        {
            return new OkResult();
        }
    }
}
