using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Website;
using web_trunk.Web.Controllers;     
using web_trunk.Web.Services;

namespace web_trunk.Web.Framework.Website
{
    [ApiController]
    [Route("/")]
    public class CatalogFramework : Controller
    {
        public static async Task<object> GetAllCatalogAssets()
        {
            return new OkResult();
        }
        [HttpGet("catalog/meta-data")]
        public ActionResult<object> ReturnCatalogMetadata()
        {
            return Ok();
        }

        [HttpGet("catalog/search-options")]
        public ActionResult<object> ReturnCatalogSearchOptions()
        {
            return Ok();
        }

        [HttpGet("catalog/items")]
        public async Task<object> ReturnCatalogItems()
        {
            return Ok();
        }

        [HttpPost("api/item.ashx")]
        public async Task<object> BuyItem(string rqtype, long productID, long expectedCurrency, long expectedPrice, long expectedSellerID, string userAssetID)
        {
            return Ok();
        }
    }
    }
