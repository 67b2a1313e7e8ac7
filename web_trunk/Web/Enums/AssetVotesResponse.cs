/*
 * Data holder for an asset's up-vote and down-vote counts, stored as longs.
 */
using System.Text.Json.Serialization;

namespace web_trunk.Web.Enums
{
    public class AssetVotesResponse
    {
        public long upVotes { get; set; }
        public long downVotes { get; set; }
    }


}
