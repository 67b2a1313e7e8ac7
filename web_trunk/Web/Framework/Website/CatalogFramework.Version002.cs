/*
 * Catalog routes for metadata, search options, items and item purchase.
 */
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Website;

namespace web_trunk.Web.Framework.Website
{
    public partial class CatalogFramework
    {
        /// <summary>
        /// Returns an OkResult typed as object, so a caller that returns it sends a 200 with no
        /// body.
        /// </summary>
        public static async Task<object> GetAllCatalogAssets()
        {
            return new OkResult();
        }
        [HttpGet("catalog/meta-data")]
        private ActionResult<object> ReturnCatalogMetadata002()
        {
            return Ok();
        }

        [HttpGet("catalog/search-options")]
        private ActionResult<object> ReturnCatalogSearchOptions002()
        {
            return Ok();
        }

        [HttpGet("catalog/items")]
        private async Task<object> ReturnCatalogItems002()
        {
            return Ok();
        }

        /// <summary>
        /// Each route method here answers with an empty 200 from Ok().
        /// </summary>
        [HttpPost("api/item.ashx")]
        private async Task<object> BuyItem002(string rqtype, long productID, long expectedCurrency, long expectedPrice, long expectedSellerID, string userAssetID)
        {
            return Ok();
        }
    }
    }
