/*
 * Holds login credentials as two strings that default to empty rather than null.
 */
using Dapper;
using Microsoft.AspNetCore.Mvc;

namespace web_trunk.Web.Framework.Website.web_trunk.Web.Framework
{
    public partial class LoginRequest
    {
        public string username { get; set; } = "";
        public string password { get; set; } = "";
    }
}
