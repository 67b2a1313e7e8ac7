/*
 * Answers the HTTP endpoints that the game client, studio and game server processes call, and most
 * of them return fixed JSON or text. A few paths share state. PlaceLauncher.ashx validates the JWT
 * in the Authorization header and hands out the result of GenerateJoinScript as a joinTicket,
 * which Join.ashx later matches against the Username of an entry in the static currentJoinTickets
 * dictionary. The presence endpoints add and remove entries in
 * Website.GameFramework.CurrentPlayersInGame, and the datastore and friend endpoints query tables
 * through Website.DatabaseFramework.connection. The settings endpoint reads flag files under
 * Content/Configuration and can push flags to the last entry of RCCServiceController.rccs.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using web_trunk.Services;
using web_trunk.Web.Controllers;
using web_trunk.Web.Framework.Http;
using web_trunk.Web.Framework.Models;
using web_trunk.Web.Services;

namespace web_trunk.Web.Framework.Roblox;
public partial class RobloxApiFramework : ControllerBase {
    #region Setup
    // Our dictionary which contains all our join tickets.
    public static Dictionary<string, JoinTicket> currentJoinTickets = new Dictionary<string, JoinTicket>();    
    #endregion
    
    #region AssetApi
    /// <summary>
    /// Returns the user's body colours as XML. It calls PlayerStatus.GetBodyColoursAsync and writes
    /// that result's ToString output with a text/xml content type. Every avatar URL built by the
    /// character fetch below points its mock_ query parameter back at this route with the same
    /// userId, so the two endpoints must keep agreeing on the route path and the parameter name.
    /// </summary>
    [HttpGet("/Asset/BodyColors.ashx")]
    public async Task<IActionResult> RCC_GetBodyColours(long userId, string guid) {
        var bodyColors = await PlayerStatus.GetBodyColoursAsync(userId);
        return Content(bodyColors.ToString(), "text/xml");
    }

    /// <summary>
    /// Builds a pipe-separated list of asset URLs that describes a character. Three branches are
    /// checked in a fixed order: a fixed list for two specific place IDs, then a fixed list for
    /// staff users, then a default list that also carries the user's worn items. Because the place
    /// check runs first, a staff member joining one of those places gets the place list and not the
    /// staff list. This route is also the one that Join.ashx puts into CharacterAppearance.
    /// </summary>
    [HttpGet("/Asset/CharacterFetch.ashx")]
    [HttpGet("/v1.1/avatar-fetch")]
    private async Task<object> GetCharacterAppearance003(long userId, long placeId = 0) {
        // placeId defaults to 0 when the query omits it. Zero matches neither case, so the request
        // falls through to the staff and default branches.
        switch (placeId) {
            case 900213085:
            case 255015493:
                return
                    $"https://assetgame.roblox.com/Asset/?id=8613336301&mock_allabouteve={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|http://www.roblox.com/asset/?id=8612861335&mock_allabouteve={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|http://www.roblox.com/asset/?id=8613014821&mock_allabouteve={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|http://www.roblox.com/asset/?id=8613003986&mock_allabouteve={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|http://www.roblox.com/asset/?id=8613008665&mock_allabouteve={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|http://www.roblox.com/asset/?id=8612839392&mock_allabouteve={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|http://www.roblox.com/asset/?id=8613006598&mock_allabouteve={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}";
        }

        // Reached only when the place did not match. Membership in Settings.StaffUsers alone
        // decides this list, and the worn-item lookup below is skipped.
        if (Settings.StaffUsers.Contains(userId)) {
            return
                $"https://assetgame.roblox.com/Asset/?id=10631534201&mock_confident={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|http://www.roblox.com/asset/?id=10631498396&mock_confident={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|http://www.roblox.com/asset/?id=10631498968&mock_confident={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|http://www.roblox.com/asset/?id=10631501150&mock_confident={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|http://www.roblox.com/asset/?id=10631503480&mock_confident={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|http://www.roblox.com/asset/?id=10631510781&mock_confident={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|http://www.roblox.com/asset/?id=10631520978&mock_confident={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}";
        }

        // The worn asset IDs feed only the default list. They are fetched here, after both early
        // returns, so staff and special-place requests never touch PlayerStatus for them.
        var idList = await PlayerStatus.GetWornAssetIdsAsync(userId);


        // The last URL segment ends with '&' and not '|', so the accoutrement pairs attach to the
        // seventh URL's query string, numbered from 1 because of i + 1. For example, with userId 5
        // and worn IDs [11, 22] the string ends with "userId=5&accoutrement1=11&accoutrement2=22".
        // With no worn items the Join yields nothing and the string ends at that trailing '&'.
        return
            $"https://assetgame.roblox.com/Asset/?id=22327702129&mock_underscore={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|"+
            $"http://www.roblox.com/asset/?id=22332571094&mock_underscore={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|" +
            $"http://www.roblox.com/asset/?id=22332567630&mock_underscore={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|" +
            $"http://www.roblox.com/asset/?id=22332564582&mock_underscore={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|" +
            $"http://www.roblox.com/asset/?id=22332566640&mock_underscore={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|" +
            $"http://www.roblox.com/asset/?id=22332561605&mock_underscore={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}|" +
            $"http://www.roblox.com/asset/?id=22332569608&mock_underscore={Settings.BaseUrl}/Asset/BodyColors.ashx?userId={userId}&" +
            string.Join('&', idList.Select((id, i) => $"accoutrement{i + 1}={id}"));
    }
    
    #endregion

    /// <summary>
    /// Returns the same fixed JSON text for every universeId. The doubled braces in the
    /// interpolated string produce literal '{' and '}'.
    /// </summary>
    [HttpGet("/v1.1/game-start-info")]
    public ActionResult<object> ReturnGameStartInfo(long universeId) {
        return $"{{\"gameAvatarType\":\"PlayerChoice\", \"allowCustomAnimations\": \"True\", \"universeAvatarCollisionType\":\"OuterBox\"}}";
    }

    #region MD5 System
    /// <summary>
    /// Returns the list of allowed client version strings as {data: [...]}. A wrong key and a
    /// disabled ByfronSecurity setting both answer 404, so a caller cannot tell the two cases
    /// apart.
    /// </summary>
    [HttpGet("GetAllowedMD5Hashes")]
    public ActionResult<object> RCC_ReturnMD5Hashes(string apiKey) {
        // The key is compared as an exact, case-sensitive string match against
        // Settings.SecurityRCCApiKey. A missing apiKey query value binds as null and fails unless
        // the setting is also null.
        if (apiKey != Settings.SecurityRCCApiKey) {
            return StatusCode(404);
        }
        
        // The list is rebuilt on every request. The blank lines between groups do nothing in code,
        // and the entries are sent in the order they are added.
        if (Settings.ByfronSecurity) {
            List<string> MD5Hashes = new List<string>();
            MD5Hashes.Add("version-e540bad670474334");
            MD5Hashes.Add("version-d52b4fff84954c03");
            MD5Hashes.Add("version-342b225b31a9481e");

            MD5Hashes.Add("version-4dc3f31b07714b5d");
            MD5Hashes.Add("version-4f19decfe88841be");
            MD5Hashes.Add("version-db2c66f3e04e467d");
            MD5Hashes.Add("version-3a09b93dce26496f");
            MD5Hashes.Add("version-60323ab46fc64ad8");
            MD5Hashes.Add("version-ed1eb9a6f4b649e8");
            MD5Hashes.Add("version-3d62afa62357468c");
            MD5Hashes.Add("version-86262b7e6211447e");
            MD5Hashes.Add("version-daeaaad8018548c4");
            MD5Hashes.Add("version-eb4eb4c7f2294304");
            MD5Hashes.Add("version-4db21b69db57415e");
            MD5Hashes.Add("version-abe3a3eafaeb44f8");
            MD5Hashes.Add("version-588c907826564711");
            MD5Hashes.Add("version-8bf306eb97cc4570");
            MD5Hashes.Add("version-e0cda0622d9c4df9");
            MD5Hashes.Add("version-b92c38588bbb4f84");
            MD5Hashes.Add("version-b66bb99bd3274ce8");
            MD5Hashes.Add("version-aff955c450864035");
            MD5Hashes.Add("version-d10e29b9bc19490b");
            MD5Hashes.Add("version-cc73f334ea344948");
            MD5Hashes.Add("version-997b09484bec431f");
            MD5Hashes.Add("version-f4536e9ed6454726");
            MD5Hashes.Add("version-3c0b8915e13b468f");

            MD5Hashes.Add("version-ca69f1c4634e457b");
            MD5Hashes.Add("version-690b9e6ed08f494e");
            MD5Hashes.Add("version-e471172fad6d4b5d");
            MD5Hashes.Add("version-7f5e9e6519064731");
            MD5Hashes.Add("version-e867ab96c3ad4caf");
            MD5Hashes.Add("version-61af385a801c4fbb");
            MD5Hashes.Add("version-9547697005df44b4");
            MD5Hashes.Add("version-f92578f1d4b841a2");
            MD5Hashes.Add("version-7b203baa060543ec");
            MD5Hashes.Add("version-ac740b57528f4540");
            MD5Hashes.Add("version-5323124a80a04258");
            MD5Hashes.Add("version-582f5501f578432b");
            MD5Hashes.Add("version-db39358d93164213");
            MD5Hashes.Add("version-af551822f59c4f54");
            MD5Hashes.Add("version-8a143ec31b954fce");
            MD5Hashes.Add("version-066994a884f4493c");
            MD5Hashes.Add("version-3c267c9b96d940e1");
            MD5Hashes.Add("version-ee82c941a1ad41e1");
            MD5Hashes.Add("version-db0d183108f3455a");
            MD5Hashes.Add("version-29727191031b42f6");
            MD5Hashes.Add("version-830cc8e5a08648a7");
            MD5Hashes.Add("version-6500ccf9e9064b3e");
            MD5Hashes.Add("version-caa53b1b8cc34a10");

            // This is the same value that GetAllowedSecurityVersions returns as MinimumHash, so
            // changing one without the other makes the two endpoints disagree.
            MD5Hashes.Add("version-76464ec709b44c7f");
            MD5Hashes.Add("version-a10d529610974e4b");
            MD5Hashes.Add("version-aff47376ba0c43ef");
            MD5Hashes.Add("version-74f03cf5b6be4b14");
            MD5Hashes.Add("version-fa56d251ace84eaf");
            MD5Hashes.Add("version-6b1f419ec7424117");
            MD5Hashes.Add("version-79eaeaba047e4b94");
            MD5Hashes.Add("version-7630e081a1ef484f");
            MD5Hashes.Add("version-aa2e71edf71c412d");
            MD5Hashes.Add("version-bb940208d8d6434f");
            MD5Hashes.Add("version-db0d12aed95e470e");
            MD5Hashes.Add("version-5409292fb8ab46a2");
            MD5Hashes.Add("version-2ecd42f236a34715");
            MD5Hashes.Add("version-b92a90cd078d4c9e");
            MD5Hashes.Add("version-0f8cf8a143284934");
            MD5Hashes.Add("version-7a2ecf847e2a4bfa");
            MD5Hashes.Add("version-7206c9c6d97a4933");
            MD5Hashes.Add("version-f4be27d261be45dc");
            MD5Hashes.Add("version-6523ab7851f34c2b");
            MD5Hashes.Add("version-5daa2c6a4354448b");
            MD5Hashes.Add("version-ecd53c3170ab4cb3");
            MD5Hashes.Add("version-40e4c01e5d6346fe");
            MD5Hashes.Add("version-cfb21e10c37c4e93");
            MD5Hashes.Add("version-3ee42771633b402b");

            MD5Hashes.Add("version-86bb09cdbb4d4cbd");
            MD5Hashes.Add("version-6d84390f6eca4d19");
            MD5Hashes.Add("version-e5ae657978be400d");
            MD5Hashes.Add("version-e83ef8deeff826f0");

            MD5Hashes.Add("version-1d245516f51f4fc8");
            MD5Hashes.Add("version-500069bfa83e4506");
            MD5Hashes.Add("version-d0dfd28a795a4e5d");
            MD5Hashes.Add("version-fb8c312584bd4221");
            MD5Hashes.Add("version-0632d6aca1a0410d");
            MD5Hashes.Add("version-cfa57efe90e64e63");
            MD5Hashes.Add("version-7cd2a0d6e2564135");
            MD5Hashes.Add("version-60758b6b113f495a");
            MD5Hashes.Add("version-69e57a2511ad4bda");
            MD5Hashes.Add("version-6a34ce6f6ff94c51");
            MD5Hashes.Add("version-8d61a26005854eed");
            MD5Hashes.Add("version-d9a40712f27040b3");
            MD5Hashes.Add("version-5fd3ec9d19d5421a");
            MD5Hashes.Add("version-7437e523849c4c0a");



            MD5Hashes.Add("version-3689ba236ed4430e");
            MD5Hashes.Add("version-bea651404bc343ec");
            MD5Hashes.Add("version-f951ac498a374e95");
            MD5Hashes.Add("version-0038d3e4d62d41d2");
            MD5Hashes.Add("version-be6244f410ca4edc");
            MD5Hashes.Add("version-6f873203bc9c4e6e");
            MD5Hashes.Add("version-df0208d38a81433c");
            MD5Hashes.Add("version-8b03f06beb374441");
            MD5Hashes.Add("version-29cd24135dce47a0");
            MD5Hashes.Add("version-67c6c9e8189a411b");
            MD5Hashes.Add("version-8a757811527b4d86");
            MD5Hashes.Add("version-997f332f943e417d");
            MD5Hashes.Add("version-b6a396751a5b4760");
            MD5Hashes.Add("version-5b43d8b4852e41f3");

            MD5Hashes.Add("version-f62159f6330f4c49");
            MD5Hashes.Add("version-226a762486fb420d");

            MD5Hashes.Add("version-4697ad195f3d4d79");
            MD5Hashes.Add("version-606531d6515a4199");
            MD5Hashes.Add("version-22dfdfd8d99549c2");
            MD5Hashes.Add("version-b5608e8391b24e01");
            MD5Hashes.Add("version-b9e45d160e06431e");
            MD5Hashes.Add("version-afd0fa21ef694b8e");
            MD5Hashes.Add("version-5b3f92598be84dc7");
            MD5Hashes.Add("version-007f6a0d55374015");
            MD5Hashes.Add("version-6be168f5e201499d");
            MD5Hashes.Add("version-640c304044c6439f");
            MD5Hashes.Add("version-5c3a50fc7bf94881");

            MD5Hashes.Add("version-62273504d75b4ba5");
            MD5Hashes.Add("version-4117cd6b6c3c46dd");
            MD5Hashes.Add("version-ef8d0e3f473243e1");
            MD5Hashes.Add("version-429229fe7c144f90");
            MD5Hashes.Add("version-d5d2c24b3ba6466a");
            MD5Hashes.Add("version-dfe5463ae1f642f3");
            MD5Hashes.Add("version-6ffffb8844c241dc");
            MD5Hashes.Add("version-78e72125357f45db");
            MD5Hashes.Add("version-6bdacee5afda47b8");
            MD5Hashes.Add("version-4b84d8152cb64079");
            MD5Hashes.Add("version-6e8bbf6c3fed4ec8");
            MD5Hashes.Add("version-0a5f71f0c3eb4c9f");
            MD5Hashes.Add("version-cad2c92aba3b47bd");
            MD5Hashes.Add("version-269b35a8d2e04df4");
            MD5Hashes.Add("version-f83644db09bc44bd");
            MD5Hashes.Add("version-4c858909f8bc4fd8");
            MD5Hashes.Add("version-c2057f6796eb40e4");
            MD5Hashes.Add("version-fc2e2ed0184a4a90");
            MD5Hashes.Add("version-5d93b8bddb614888");
            MD5Hashes.Add("version-6b4e56d29cdc44dd");
            // This is the same version string that the setup download and
            // GetCurrentClientVersionUpload use.
            MD5Hashes.Add("version-b15e5d9f98bf4dbd");
            MD5Hashes.Add("version-acf2debe6a704190");

            MD5Hashes.Add("version-b0d261145b3349a3");
            MD5Hashes.Add("version-d7cc400fb4774059");
            MD5Hashes.Add("version-dc6a7c6080cb489d");
            MD5Hashes.Add("version-745b65925476475c");
            MD5Hashes.Add("version-d98d0720fa4644f0");
            MD5Hashes.Add("version-b50eae309d974439");
            MD5Hashes.Add("version-6b37edb8e4e94d3f");
            MD5Hashes.Add("version-9d3a10d726634f4e");
            MD5Hashes.Add("version-8c0a6133fa1249bb");

            MD5Hashes.Add("version-50fc699d7762422d");

            MD5Hashes.Add("version-7040de5916724ed7");
            MD5Hashes.Add("version-6c3989317c144d2e");
            MD5Hashes.Add("version-9e4c95129ec2403b");
            MD5Hashes.Add("version-75a76e9302704b06");
            MD5Hashes.Add("version-20f48cb714b3416c");
            MD5Hashes.Add("version-f95bee34438e4a6f");
            MD5Hashes.Add("version-89ad822f0da84ad4");
            MD5Hashes.Add("version-faddbde83cef4bc8");
            MD5Hashes.Add("version-c50c8cb889d147be");
            MD5Hashes.Add("version-4c89e243db5e4d70");
            MD5Hashes.Add("version-8c724b6aa07648b4");
            MD5Hashes.Add("version-ac679fee3abb4157");
            MD5Hashes.Add("version-2a1d0d57fff5451f");
            MD5Hashes.Add("version-adecf5da5aa64a30");
            MD5Hashes.Add("version-8803541c16cc4c2e");
            MD5Hashes.Add("version-809a22d5db634715");
            MD5Hashes.Add("version-577c6f62235d46ad");
            MD5Hashes.Add("version-15c0810677e04768");
            MD5Hashes.Add("version-87f7554b57204e20");
            MD5Hashes.Add("version-a6b0a27ad8384876");


            MD5Hashes.Add("version-fb7a0959c31e4ef4");
            MD5Hashes.Add("version-7e5a52af74514758");
            MD5Hashes.Add("version-77b5f1b0e9754f3c");
            MD5Hashes.Add("version-3bc6d95df00c48cf");
            MD5Hashes.Add("version-7d801c83e9a14333");
            MD5Hashes.Add("version-17e9b9fea0cf4fb6");
            MD5Hashes.Add("version-ae9e2de8b6b94e2e");
            MD5Hashes.Add("version-c8d2b6af991347a6");
            MD5Hashes.Add("version-33c0f6550e454e1e");

            MD5Hashes.Add("version-f18716aa4c5a42a7");


            MD5Hashes.Add("version-0e8c4cef3cd940fe");
            MD5Hashes.Add("version-a69f3c7137654e2b");
            MD5Hashes.Add("version-34a8b2d71df84aa0");
            MD5Hashes.Add("version-dcaa78473efb445b");
            MD5Hashes.Add("version-23f8586c93b74243");
            MD5Hashes.Add("version-39f2c860680f4e9f");
            MD5Hashes.Add("version-510da22d491948bd");
            MD5Hashes.Add("version-c19efa865b26443d");
            MD5Hashes.Add("version-424e5d74876e47f5");

            MD5Hashes.Add("version-84441ab732cb4b31");
            MD5Hashes.Add("version-a3ab8e0c65b74ed8");
            MD5Hashes.Add("version-a871d232eea14959");

            MD5Hashes.Add("version-2d58ad9e8de5458d");
            MD5Hashes.Add("version-b5d12c20ba53446a");
            MD5Hashes.Add("version-5831ded4f06b43f1");
            MD5Hashes.Add("version-600bdd5e35a64dc0");
            MD5Hashes.Add("version-bce914377c334817");
            MD5Hashes.Add("version-4150ea927e2f4dc6");
            MD5Hashes.Add("version-a03a7ed3f42547ee");
            MD5Hashes.Add("version-55dae6b01daf40b2");
            MD5Hashes.Add("version-a2a335bee75a4f59");
            MD5Hashes.Add("version-1aafc6395448410c");
            MD5Hashes.Add("version-ffa5b27c07c84688");
            MD5Hashes.Add("version-595b5068f86f4c57");


            MD5Hashes.Add("version-844b367ed31243c2");
            MD5Hashes.Add("version-97ae500c987b45e2");
            MD5Hashes.Add("version-76aeafb12e49470c");
            MD5Hashes.Add("version-f3fb0253bff24f65");
            MD5Hashes.Add("version-283b6761b2304795");
            MD5Hashes.Add("version-3a5ac41817334252");
            MD5Hashes.Add("version-c40a28ecd7244602");
            MD5Hashes.Add("version-a47347b4c317464e");
            MD5Hashes.Add("version-8e504980037e47d4");
            MD5Hashes.Add("version-10b82309d159447e");
            MD5Hashes.Add("version-29ddcbf00fff4f0f");
            MD5Hashes.Add("version-e412ed845d0a4395");


            MD5Hashes.Add("version-38e9fd877406410a");
            MD5Hashes.Add("version-f1243e861c8248b8");

            MD5Hashes.Add("version-e8c82e4e6ee84ea7");
            MD5Hashes.Add("version-603f8cd5ab7948fc");
            MD5Hashes.Add("version-c7d2b6aa14cb4eaa");
            MD5Hashes.Add("version-6d1825e66f544f36");
            MD5Hashes.Add("version-9c113336b06a4df6");
            MD5Hashes.Add("version-46ae90f1fb4147d2");
            MD5Hashes.Add("version-d16d6b169e834f50");
            MD5Hashes.Add("version-e9a810092dd94d0f");
            MD5Hashes.Add("version-a1c92df3fc964e82");

            MD5Hashes.Add("version-37161ca7f6d74276");
            MD5Hashes.Add("version-0832ca5bc8714da8");
            MD5Hashes.Add("version-f402e3dc44d9460c");
            MD5Hashes.Add("version-6d78c90207d34c49");
            MD5Hashes.Add("version-c58270fc467c465c");
            MD5Hashes.Add("version-4372bdc3601c43cb");
            MD5Hashes.Add("version-6aa2d688d57e4ff2");
            MD5Hashes.Add("version-3e97c49c15694049");
            MD5Hashes.Add("version-aa37ee248f694389");


            MD5Hashes.Add("version-e7e3874dd60d432b");
            MD5Hashes.Add("version-37fb85388dac4e7d");
            MD5Hashes.Add("version-acddb89b23c54b98");
            MD5Hashes.Add("version-7b0b471b454b4ac5");
            MD5Hashes.Add("version-307391eb1e5045d8");
            MD5Hashes.Add("version-7cb2a68978b64135");
            MD5Hashes.Add("version-4b54359608114f2f");


            MD5Hashes.Add("version-0c0673c41e5b40d8");

            MD5Hashes.Add("version-90d37f2e25a34f93");
            MD5Hashes.Add("version-b43d383d204c4cc5");
            MD5Hashes.Add("version-55076f2ae289437d");
            MD5Hashes.Add("version-c28b732474d04b41");
            MD5Hashes.Add("version-0ab5d63b27474fbf");
            MD5Hashes.Add("version-2b8993813d4449c6");
            MD5Hashes.Add("version-b0786bd348c94d7b");

            MD5Hashes.Add("version-96e3257a46774998");
            MD5Hashes.Add("version-d6c32d81c8ad4306");

            MD5Hashes.Add("version-26d5b95d0f154eb6");
            MD5Hashes.Add("version-fdc22c1103f647a6");
            MD5Hashes.Add("version-e1ad4c43c2244dd9");
            MD5Hashes.Add("version-e5140f07f77a45ee");
            MD5Hashes.Add("version-5f3af717016a4975");
            MD5Hashes.Add("version-0827b5e508794fa6");
            MD5Hashes.Add("version-0283dfe21d0942d0");
            MD5Hashes.Add("version-3fd37f797bc94df2");
            MD5Hashes.Add("version-0ea869429d5044ac");
            MD5Hashes.Add("version-7211c0c889c84dcd");
            MD5Hashes.Add("version-9ff93bf98e374c79");
            MD5Hashes.Add("version-7c8cb364533340e9");
            MD5Hashes.Add("version-ee53b4c7dc6d4e45");
            MD5Hashes.Add("version-63c1d465ffa748b3");
            MD5Hashes.Add("version-b5bcfd7105ce4cd2");
            MD5Hashes.Add("version-c584a51e42924204");
            MD5Hashes.Add("version-e288a61df9c74f6b");

            MD5Hashes.Add("version-6a5dd144180e41dc");
            MD5Hashes.Add("version-f22a3242858847c2");
            MD5Hashes.Add("version-6a483a55ccd34cf8");
            MD5Hashes.Add("version-cc2edb4dfbf744ec");
            MD5Hashes.Add("version-91385703cda54538");
            MD5Hashes.Add("version-638b7104332f459a");
            MD5Hashes.Add("version-2c2904d730994f8d");
            MD5Hashes.Add("version-f3c33a977e4d48df");
            MD5Hashes.Add("version-c7fd880639dc42c8");
            MD5Hashes.Add("version-4e70ace4767f4a31");
            MD5Hashes.Add("version-9ad286e07a2b4baa");
            MD5Hashes.Add("version-deebc71bd9fb4940");
            MD5Hashes.Add("version-20e9972251a34840");
            MD5Hashes.Add("version-0ed4c8b05e3d41d4");
            MD5Hashes.Add("version-2ecf0d49774d49f6");
            MD5Hashes.Add("version-04523f38681d44af");
            MD5Hashes.Add("version-935402dbbf7848df");
            MD5Hashes.Add("version-0e5aa905664445c3");
            MD5Hashes.Add("version-c4b2f61ab236406a");
            MD5Hashes.Add("version-077cab35d4af473d");

            MD5Hashes.Add("version-c6954a7312a84845");
            MD5Hashes.Add("version-4cd5371d6ede4e9d");
            MD5Hashes.Add("version-cceb038f4889418b");

            MD5Hashes.Add("version-a622d1160dba4efb");
            MD5Hashes.Add("version-54178a02da774951");
            MD5Hashes.Add("version-c0111fe4bfdf42d4");
            MD5Hashes.Add("version-43a37c46f3394559");
            MD5Hashes.Add("version-73deb6e8a4384b22");
            MD5Hashes.Add("version-65205261f3b54eb3");
            MD5Hashes.Add("version-f2ad22c758de4d15");

            MD5Hashes.Add("version-8282185a38c9496e");
            MD5Hashes.Add("version-e956ef4df72b43ae");
            MD5Hashes.Add("version-c12281ce7df94759");
            MD5Hashes.Add("version-868ce9c7f9f945dc");
            MD5Hashes.Add("version-82560a2987f84d1f");
            MD5Hashes.Add("version-4bb9f452a4e04e7e");
            MD5Hashes.Add("version-b85412238bc9409c");
            MD5Hashes.Add("version-9e808980fc194e2b");
            MD5Hashes.Add("version-063bea91e6b245f7");
            MD5Hashes.Add("version-2b9b893078d24d71");
            MD5Hashes.Add("version-78f3378712974e7f");
            // The anonymous object is serialized by the MVC JSON formatter as {"data": [
            // ...strings... ]}.
            return new { data = MD5Hashes };
        }
        else {
            return NotFound();
        }
    }

    /// <summary>
    /// Works like GetAllowedMD5Hashes, but a wrong key answers 403 where that endpoint answers 404.
    /// When ByfronSecurity is on, it returns a single-element array of range objects. When it is
    /// off, it answers 404.
    /// </summary>
    [HttpGet("GetAllowedSecurityVersions")]
    public object RCC_ReturnAllowedSecurityVersions(string apiKey) {
        if (apiKey != Settings.SecurityRCCApiKey) {
            return StatusCode(403);
        }
        if (Settings.ByfronSecurity) {
            return new {
                data = new[] {
                    new {
                        // MinimumHash matches one of the entries in the MD5 list above.
                        MinimumHash = "76464ec709b44c7f",
                        MaximumHash = "0",
                        Description = "Byfron / Pid Block"
                    },
                }
            };
        }
        return NotFound();
    }


    #endregion
    
    #region TelemetryFunctions
    /// <summary>
    /// Gives one shared handler to every telemetry, counter, refresh and negotiate route. It
    /// returns 200 with an empty body and never reads the request body or query, so adding a route
    /// here silently accepts anything posted to it.
    /// </summary>
    [HttpPost("/v1.0/SequenceStatistics/AddToSequence")]
    [HttpPost("/v1.1/Counters/Increment")]
    [HttpPost("/v1.0/SequenceStatistics/BatchAddToSequencesV2")]
    [HttpPost("v1.0/MultiIncrement")]
    [HttpPost("/game/report-stats")]
    [HttpGet("usercheck/show-tos")]
    [HttpGet("notifications/signalr/negotiate")]
    [HttpGet("notifications/negotiate")]
    [HttpPost("v1.0/Refresh")]
    [HttpPost("v2.0/Refresh")]
    [HttpPost("v1/CreateOrUpdate")]
    [HttpPost("v2/CreateOrUpdate")]
    public OkResult TelemetryFunctions() => Ok();

    /// <summary>
    /// Both GET and POST answer 403 while Settings.Closed is true and 200 otherwise, with no body
    /// in either case.
    /// </summary>
    [HttpGet("pe")]
    [HttpPost("pe")]
    public StatusCodeResult PeTelemtry() {
        return StatusCode(Settings.Closed ? 403 : 200);
    }
    #endregion



    #region FollowingAlgorithmAPI
    /// <summary>
    /// Returns the same JSON for every request. It reports one fixed user ID as not followed and
    /// ignores whatever the request asks about.
    /// </summary>
    [HttpPost("user/multi-following-exists")]
    private ActionResult<object> ReturnMultiFollowing003() {
        return "{" +
               "\"userFollowings\": [" +
               "{" +
               "\"userId\": 68450068,"+
               "\"isFollowing\": false"+
               "}"+
               "]"+
               "}";
    }
    #endregion

    #region PersistenceApi
    /// <summary>
    /// Builds a fixed asset URL and appends the userid query value to it. placeid does not affect
    /// the result.
    /// </summary>
    [HttpGet("Persistence/GetBlobUrl.ashx")]
    private string GetBlobUrl003(long placeid, long userid) {
        return $"https://assetgame.roblox.com/asset/?id=824402819087469&userId={userid}";
    }
    #endregion

    #region LatencyMeasurementAPI
    /// <summary>
    /// Returns one fixed address string, whatever the caller sends.
    /// </summary>
    [HttpGet("latency-measurements/get-servers-to-ping")]
    private string ReturnServersToPing003()
    {
        return "203.0.113.18";
    }
    #endregion

    #region ChatApi
    /// <summary>
    /// Returns the text "true" for every request.
    /// </summary>
    [HttpGet("/Game/ChatFilter.ashx")]
    private string RCC_GetChatFilter003() {
        return "true";
    }
    #endregion

    #region PresenceApi
    /// <summary>
    /// Keeps CurrentPlayersInGame in step with client connects and disconnects. "connect" stores or
    /// overwrites the user's place, so each user maps to at most one place. "disconnect" removes
    /// the user. Any other action value changes nothing, and the void return gives an empty 200.
    /// </summary>
    [HttpGet("Game/ClientPresence.ashx")]
    public void ClientPresence(string action, long placeId, long userId) {
        if (action == "connect") Website.GameFramework.CurrentPlayersInGame[userId] = placeId;
        if (action == "disconnect") Website.GameFramework.CurrentPlayersInGame.Remove(userId);
        return;
    }
    
    /// <summary>
    /// Does the same write as a "connect" in ClientPresence, keyed by visitorId. Only visitorId and
    /// placeId reach the map.
    /// </summary>
    [HttpPost("/presence/register-game-presence")]
    public void RegisterGamePresence(long visitorId, long placeId, string gameId, string locationType) {
        Website.GameFramework.CurrentPlayersInGame[visitorId] = placeId;
        return;
    }
    
    /// <summary>
    /// Does the same removal as a "disconnect" in ClientPresence, keyed by visitorId.
    /// </summary>
    [HttpPost("/presence/register-absence")]
    public void RegisterGamePresenceAbsence(long visitorId) {
        Website.GameFramework.CurrentPlayersInGame.Remove(visitorId);
        return;
    }
    #endregion

    #region CurrencyApi
   
    /// <summary>
    /// Returns the same fixed balance JSON for every caller.
    /// </summary>
    [HttpGet("currency/balance")]
    private ActionResult<object> GetUserBalanceClient003() {
        return "{\"robux\": 1000000}";
    }
    #endregion

    #region DataStore2API

    /// <summary>
    /// Returns every key/value row in datastore_table whose datastore column equals scope. The
    /// lookup never uses placeId, so places that share a scope name read the same rows. The type
    /// value picks how the stored text is decoded, and any other type answers 500 before the
    /// database is touched.
    /// </summary>
    [HttpPost("persistence/getV2")]
    private async Task<object> GetDataStore003(long placeId, string type, string scope) {
        // Declared as dynamic so the final Select can read Key and Value by late binding,
        // whichever branch filled it.
        IEnumerable<dynamic> values;
        switch (type) {
            case "LevelDB.1.GlobalDataStore":
                using (var cmd = Website.DatabaseFramework.connection.CreateCommand()) {
                    cmd.CommandText = "SELECT key_name, value FROM datastore_table WHERE datastore = @scope";
                    cmd.Parameters.AddWithValue("scope", scope);
                    // Global data store rows pass key and value through Uri.UnescapeDataString on
                    // the way out. Ordinal 0 is key_name and ordinal 1 is value, following the
                    // SELECT column order. A NULL in either column makes GetString throw.
                    values = await cmd.ExecuteReaderListAsync(reader =>
                        new {
                            Key = Uri.UnescapeDataString(reader.GetString(0)),
                            Value = Uri.UnescapeDataString(reader.GetString(1))
                        });
                }
                break;
            // The ordered store runs the same query but returns the stored text unchanged.
            case "LevelDB.2.OrderedDataStore":
                using (var cmd = Website.DatabaseFramework.connection.CreateCommand()) {
                    cmd.CommandText = "SELECT key_name, value FROM datastore_table WHERE datastore = @scope";
                    cmd.Parameters.AddWithValue("scope", scope);
                    values = await cmd.ExecuteReaderListAsync(reader =>
                        new {
                            Key = reader.GetString(0),
                            Value = reader.GetString(1)
                        });
                }
                break;
            default:
                return StatusCode(500);
        }
        // Wraps each row with fixed metadata: Scope echoes the request, Target is always "global",
        // and LastUpdated and ValueLength are always 0. For example, scope "Coins" and the row
        // ("k", "5") become {Key:"k", Value:"5", Scope:"Coins", Target:"global", LastUpdated:0,
        // ValueLength:0}.
        return new {
            data = values.Select(value => new {
                Key = value.Key,
                Value = value.Value,
                Scope = scope,
                Target = "global",
                LastUpdated = 0,
                ValueLength = 0
            })
        };
    }

    /// <summary>
    /// Stores the request body as the value for key under scope. Inside one transaction it reads
    /// the current value, skips the write when the value is unchanged, and otherwise runs an UPDATE
    /// for an existing row or an INSERT for a new one. The global store unescapes both key and body
    /// before storing. The ordered store keeps them raw and also returns the bare value where the
    /// global store returns {data = value}. Any other type answers 500.
    /// </summary>
    [HttpPost("persistence/set")]
    private async Task<object> SetDataStore003(long placeId, string key, string type, string scope,
        string target, int? valueLength) {
        // The value is taken from the raw request body, not from a form field or a query
        // parameter.
        Stream file = Request.Body;
        switch (type) {
            case "LevelDB.1.GlobalDataStore": {
                var name = Uri.UnescapeDataString(key);
                string value;
                using (var reader = new StreamReader(file))
                    value = Uri.UnescapeDataString(reader.ReadToEnd());
                // The transaction is opened on the shared Website.DatabaseFramework.connection.
                // Both commands pass tran so that the read and the write belong to it.
                using (var tran = Website.DatabaseFramework.connection.BeginTransaction()) {
                    using (var cmd = new NpgsqlCommand("", tran.Connection, tran)) {
                        cmd.CommandText = "SELECT value FROM datastore_table WHERE datastore = @scope AND key_name = @name";
                        cmd.Parameters.AddWithValue("scope", scope);
                        cmd.Parameters.AddWithValue("name", name);
                        // A null result is treated as "no row yet" and leads to the INSERT branch
                        // below.
                        var currentValue = await cmd.ExecuteScalarAsync(r => r.GetString(0));
                        // Returning here leaves the using blocks without Commit, so the
                        // transaction is disposed uncommitted. Nothing has been written at this
                        // point, so no data is lost.
                        if (currentValue == value) return new { data = value };
                        using var cmd2 = new NpgsqlCommand("", tran.Connection, tran);
                        // For example, with scope "S", name "a" and an incoming value "2": a
                        // stored "1" gives an UPDATE, no stored row gives an INSERT, and a stored
                        // "2" already returned above.
                        if (currentValue != null) {
                            cmd2.CommandText = "UPDATE datastore_table SET value = @value WHERE datastore = @scope AND key_name = @name";
                        } else {
                            cmd2.CommandText = "INSERT INTO datastore_table (datastore, key_name, value) VALUES (@scope, @name, @value)";
                        }
                        cmd2.Parameters.AddWithValue("scope", scope);
                        cmd2.Parameters.AddWithValue("name", name);
                        cmd2.Parameters.AddWithValue("value", value);
                        await cmd2.ExecuteNonQueryAsync();
                    }
                    // Commit runs only after the write has completed. If an exception is thrown
                    // earlier, the transaction is disposed without committing.
                    tran.Commit();
                }
                return new { data = value };
            }
            // Follows the same read, compare, then UPDATE or INSERT steps as the global case, but
            // keeps key and body exactly as received.
            case "LevelDB.2.OrderedDataStore": {
                var name = key;
                string value;
                using (var reader = new StreamReader(file))
                    value = reader.ReadToEnd();
                using (var tran = Website.DatabaseFramework.connection.BeginTransaction()) {
                    using (var cmd = new NpgsqlCommand("", tran.Connection, tran)) {
                        cmd.CommandText = "SELECT value FROM datastore_table WHERE datastore = @scope AND key_name = @name";
                        cmd.Parameters.AddWithValue("scope", scope);
                        cmd.Parameters.AddWithValue("name", name);
                        var currentValue = await cmd.ExecuteScalarAsync(r => r.GetString(0));
                        // Unlike the global case, this returns the bare string and not a {data =
                        // ...} wrapper.
                        if (currentValue == value) return value;
                        using var cmd2 = new NpgsqlCommand("", tran.Connection, tran);
                        if (currentValue != null) {
                            cmd2.CommandText =
                                "UPDATE datastore_table SET value = @value WHERE datastore = @scope AND key_name = @name";
                        } else {
                            cmd2.CommandText =
                                "INSERT INTO datastore_table (datastore, key_name, value) VALUES (@scope, @name, @value)";
                        }

                        cmd2.Parameters.AddWithValue("scope", scope);
                        cmd2.Parameters.AddWithValue("name", name);
                        cmd2.Parameters.AddWithValue("value", value);
                        await cmd2.ExecuteNonQueryAsync();
                    }
                    tran.Commit();
                }
                return value;
            }
            default:
                return StatusCode(500);
        }
    }
    #endregion

    #region FriendApi
    /// <summary>
    /// Counts the friendships of userId and returns {success: true, count}.
    /// </summary>
    [HttpGet("user/get-friendship-count")]
    private async Task<object> GetFriendshipCount003(long userId) {
        using var cmd = Website.DatabaseFramework.connection.CreateCommand();
        // The user may sit in either column, so each pair is found whichever side recorded it.
        // Only rows whose type equals FriendStatus.Friends are counted.
        cmd.CommandText = "SELECT COUNT(*) FROM friendship_table WHERE (userid = @userid OR fuserid = @userid) AND type = @type";
        cmd.Parameters.AddWithValue("userid", userId);
        cmd.Parameters.AddWithValue("type", FriendshipPair.FriendStatus.Friends);
        return new {
            success = true,
            count = await cmd.ExecuteScalarAsync(reader => reader.GetInt32(0))
        };
    }
    #endregion
    
    #region SocialApi
    /// <summary>
    /// Dispatches on an exact, case-sensitive match of method. IsInGroup wraps its result in
    /// {Success, data: {IsInGroup}}. IsFriendsWith and GetFriendCount return the service result as
    /// it is. Any other method, including a missing one, gets {success: true, data: {}}.
    /// </summary>
    [HttpGet("Game/LuaWebService/HandleSocialRequest.ashx")]
    public async Task<IActionResult> HandleSocialRequest(string method, long playerId, long groupId, long userId) {
        if (method == "IsInGroup") {
            var relationCheck = await GameRelationService.IsInGroup(userId, groupId);
            return Ok(new { Success = true, data = new { IsInGroup = relationCheck } });
        }
        if (method == "IsFriendsWith") {
            // Checks friendship between userId and playerId, whereas GetFriendCount below counts
            // for playerId only.
            return Ok(await GameRelationService.AreFriends(userId, playerId));
        }
        if (method == "GetFriendCount") {
            return Ok(await Website.FriendFramework.GetUserFriendCount(playerId));
        }

        
        return new JsonResult(new { success = true, data = new object() });
    }
    
    #endregion

    /// <summary>
    /// Returns an empty anonymous object, which serializes as {}.
    /// </summary>
    [HttpPost("/game/load-place-info")]
    private object LoadPlaceInfo003() {
        return new {
        };
    }

    #region GetJoinScript

    /// <summary>
    /// Builds the join script JSON for a ticket that PlaceLauncher.ashx issued. It finds the ticket
    /// by comparing each stored ticket's Username with the joinTicket query value, so the
    /// dictionary key plays no part. An unknown ticket answers 500.
    /// </summary>
    [HttpGet("/game/Join.ashx")]
    private ActionResult<object> RetrieveJoinScript003(string joinTicket) {
        // The search scans every value in turn. If two tickets share a Username, the first one met
        // in enumeration order wins.
        var workingTicket = currentJoinTickets.Values.FirstOrDefault(joinTicketClient => joinTicketClient.Username == joinTicket);
        if (workingTicket == null) return StatusCode(500);

        var baseUrl = Settings.BaseUrl;
		
        // The reply is assembled by string concatenation. MachineAddress and BaseUrl both come
        // from Settings.BaseUrl, and UserName and DisplayName both come from ClientName.
        // CharacterAppearance points at the avatar-fetch route above, and because query binding
        // ignores case, UserId and PlaceId bind to that method's userId and placeId. For example,
        // ClientId 7 and PlaceId 3 give "<BaseUrl>/v1.1/avatar-fetch?UserId=7&PlaceId=3".
        return "{\"ClientPort\":0,\"MachineAddress\":\"" + baseUrl + "\",\"ServerPort\":53640,\"PingUrl\":\"\",\"PingInterval\":120,\"ClientTicket\":\"" + joinTicket + "\",\"GameId\":\"" + workingTicket.CurrentJobId + "\",\"PlaceId\":" + workingTicket.PlaceId + ",\"BaseUrl\":\"" + baseUrl + "\",\"UserName\":\"" + workingTicket.ClientName + "\",\"DisplayName\":\"" + workingTicket.ClientName + "\",\"SeleniumTestMode\": false, \"UserId\":" + workingTicket.ClientId + ",\"RobloxLocale\":\"en_us\",\"GameLocale\":\"en_us\",\"SuperSafeChat\":false,\"CharacterAppearance\":\"" + baseUrl + "/v1.1/avatar-fetch?UserId=" + workingTicket.ClientId + "&PlaceId=" + workingTicket.PlaceId + "\",\"ChatStyle\":\"ClassicAndBubble\",\"VendorId\":0,\"ScreenShotInfo\":\"\",\"VideoInfo\":\"\", \"GameChatType\":1, \"MembershipType\":0, \"AccountAge\":0, \"Characters\":[], \"FollowUserId\": 0,\"CreatorId\":" + workingTicket.soldBy + "}";
    }

    #endregion


    #region PurchaseApi


    /// <summary>
    /// Answers 200 with no body for any place and player.
    /// </summary>
    [HttpGet("gametransactions/getpendingtransactions")]
    private ActionResult<object> ReturnPendingTransactions003(long PlaceId, long PlayerId) {
        return StatusCode(200);
    }

    #endregion

    #region FriendsApi

    /// <summary>
    /// Answers 200 with an empty JSON object, whatever the user or page.
    /// </summary>
    [HttpGet("userblock/getblockedusers")]
    private ActionResult<object> ReturnBlockedUsers003(long userId, int page) {
        return Ok(new object());
    }


    #endregion

    #region ClientScripts

    /// <summary>
    /// Uses the same matching rule as Join.ashx: some stored ticket's Username must equal the given
    /// string. It scans every ticket on each call.
    /// </summary>
    private static bool DoesAuthTicketExist003(string ticket) {
        return currentJoinTickets.Any(t => t.Value.Username == ticket);
    }

    /// <summary>
    /// Answers the client's launch request with a numbered status object. When machineType is RSM
    /// or FMI, it generates a join script with no user ID. Otherwise the caller must hold a valid
    /// JWT and must not be banned. On success it returns status 2 with a Join.ashx URL that carries
    /// the generated ticket, the Negotiate.ashx URL, and the caller's token text.
    /// </summary>
    [HttpGet("/game/PlaceLauncher.ashx")]
    [HttpPost("/game/PlaceLauncher.ashx")]
    public async Task<object> GetPlaceLauncherForClient(long placeId) {
        string machineType = Request.Query["machineType"];
        long ticketUserId;
        // The token is validated before the machine-type switch, so both paths share it. The code
        // treats a null result as "no valid token".
        var authenticationTicket = new JsonWebToken(Settings.JWTKey).ValidateToken(Request.Headers.Authorization);
        // A missing machineType is null and matches no case, so it continues to the cookie check
        // below.
        switch (machineType) {
            case "RSM":
            case "FMI":
                try
                {
                    string? generationResult = await GenerateJoinScript();
                    // The generated string becomes the joinTicket query value that Join.ashx
                    // matches against ticket Usernames. A null result is reported as status 6 "You
                    // are banned".
                    return generationResult != null ? new {
                        status = 2,
                        joinScriptUrl = Settings.BaseUrl + "/game/Join.ashx?joinTicket=" + generationResult,
                        authenticationUrl = Settings.BaseUrl + "/Login/Negotiate.ashx",
                        authenticationTicket = authenticationTicket!.ToString()!
                    } : new {
                        status = 6,
                        message = "You are banned"
                    };
                }
                catch (Exception e) {
                    // Any exception thrown while generating or building the reply ends here with
                    // status 6 and a message to reset the password.
                    return new {
                        status = 6,
                        message = "Reset your password on the website or please delete your cookies opt/rbx-versions/robloxGameData/content/..."
                    };
                }
        }

        // A request that carries the .ROBLOSECURITY cookie but no valid token stops with status 4.
        // Without the cookie, a missing token yields user ID 0, which the check below rejects.
        if (Request.Cookies[".ROBLOSECURITY"] != null) {
            if (authenticationTicket == null) return new {
                status = 4,
                message = "Reset your password on the website or please delete your cookies opt/rbx-versions/robloxGameData/content/...."
            };
            
            ticketUserId = authenticationTicket.UserId;
        }
        else {
            ticketUserId = authenticationTicket?.UserId ?? 0;
        }

        // After this check, a non-zero ticketUserId means authenticationTicket was non-null on
        // both branches above, so the ! used in the success reply holds.
        if (ticketUserId == 0) {
            return new {
                status = 7,
                errorDetail = 266
            };
        }

        // The ban check runs before any join script is generated. A null result from the generator
        // is reported with the same banned message.
        if (PlayerStatus.IsUserBanned(ticketUserId)) {
            return new {
                status = 6,
                message = "You are banned"
            };
        }
        try
        {
            // This overload carries the authenticated user ID, unlike the machine path above.
            string? generationResult = await GenerateJoinScript(ticketUserId);
            return generationResult != null ? new {
                status = 2,
                joinScriptUrl = Settings.BaseUrl + "/game/Join.ashx?joinTicket=" + generationResult,
                authenticationUrl = Settings.BaseUrl + "/Login/Negotiate.ashx",
                authenticationTicket = authenticationTicket!.ToString()!
            } :  new {
                status = 6,
                message = "You are banned"
            };
        }
        catch (Exception e) {
            // Generation failures on the user path share status 6 but carry the GC0004 message,
            // which tells them apart from the machine path's reply.
            return new {
                status = 6,
                message = "Unkown Error (GC0004). Please try again later."
            };
        }
    }

    #region login.ashx

    /// <summary>
    /// Echoes the suggest query value back unchanged, or null when it is missing.
    /// </summary>
    [HttpGet("/Login/Negotiate.ashx")]
    [HttpPost("/Login/Negotiate.ashx")]
    private ActionResult<string> NegotiateAuthentication003(string suggest) {
        return suggest;
    }
    #endregion
    #endregion

    #region ClientSettingsApi

    /// <summary>
    /// Always returns true and does not read the posted status.
    /// </summary>
    [HttpPost("client-status/set")]
    public bool SetClientStatusJoinJs() {
        return true;
    }

    /// <summary>
    /// Looks up the studio ticket for the caller's address, taken from the X-Real-IP header. When
    /// that header is missing or unparsable, it returns a fixed literal string. Otherwise it
    /// returns the Key of the ticket that StudioAuthenticationService holds for that address.
    /// </summary>
    [HttpGet("login/RequestAuth.ashx")]
    private string RequestAuthForStudio003() {
        var ip = Request.Headers.TryGetAndParse("X-Real-IP");
        if (ip == null) return "abc123abc123 ";
        var ticket = StudioAuthenticationService.GetTicketForIP((IPAddress)ip);
        return ticket.Key;
    }
    #endregion

    #region Proxy

    /// <summary>
    /// Returns the user ID from a valid Authorization token as text. When the token is invalid,
    /// interpolating null produces an empty string.
    /// </summary>
    [HttpGet("game/GetCurrentUser.ashx")]
    public ActionResult<object> ReturnCurrentUserId() {
        return $"{new JsonWebToken(Settings.JWTKey).ValidateToken(Request.Headers.Authorization)?.UserId}";
    }
    #endregion

    #region PlatformLinkApi
    /// <summary>
    /// Returns the same platform setting for every caller.
    /// </summary>
    [HttpGet("my/settings/json")]
    public object ReturnSettingsJson() {
        return new { PlatformType = @"Pc" };
    }
    #endregion
    
    #region ValidateMachine

    /// <summary>
    /// Always reports success, whatever the posted body contains.
    /// </summary>
    [HttpPost("/game/validate-machine")]
    private string ValidateMachine003() {
        return "{\"success\":true}";
    }
    /// <summary>
    /// Allows every teleport: it returns "true" for any pair of origin and destination places.
    /// </summary>
    [HttpGet("game/validate-place-join")]
    [HttpGet("universes/validate-place-join")]
    public string ValidatePlaceJoin(long originPlaceId, long destinationPlaceId) {
        return "true";
    }

    #endregion

    #region ModerationApi
    /// <summary>
    /// Masks swear words in the posted message and returns {success, data: {result}}. The word list
    /// is read from Content/Configuration/swearWords.json on every request, so edits to that file
    /// take effect without a restart.
    /// </summary>
    [HttpPost("moderation/filtertext")]
        public ActionResult<object> FilterText_Old() {
        string message;
        using (StreamReader sr = new StreamReader(Request.Body))
            message = sr.ReadToEndAsync().Result;
        
        using (StreamReader sr2 = new StreamReader("Content/Configuration/swearWords.json")) {
            string swearWordsJson = sr2.ReadToEnd();
            var words = JsonConvert.DeserializeObject<string[]>(swearWordsJson);

            // string.Replace is ordinal and case-sensitive, and each match becomes a single '#'.
            // For example, with the words ["bad"] the message "bad badge" becomes "# #ge". Words
            // run in list order, so an earlier replacement can change what a later word matches.
            // An empty entry in the list makes Replace throw.
            foreach (string word in words) {
                message = message.Replace(word, "#");
            }
            
            return new {
                success = true,
                data = new {
                    result = message
                }
            };
        }
        
    }
    #endregion
    
    
    #region Asset Ownership
    /// <summary>
    /// Reports whether the caller owns assetId. A header that matches a stored join ticket through
    /// DoesAuthTicketExist returns true at once. Otherwise a valid JWT is required, so a missing or
    /// invalid token returns false, and a valid one defers to GameOwnershipService.OwnsAsset for
    /// that token's user.
    /// </summary>
    [HttpGet("ownership/hasasset")]
    private async Task<bool> ReturnIfUserHasAsset003(long assetId)
    {
        if (DoesAuthTicketExist(Request.Headers.Authorization))
        {
            return true;
        }

        var token = new JsonWebToken(Settings.JWTKey).ValidateToken(Request.Headers.Authorization);
        if (token is null) return false;

        return await GameOwnershipService.OwnsAsset(assetId, token.UserId);

    }
    #endregion
    
    #region ProductApi
    /// <summary>
    /// Returns null, which the MVC output pipeline sends as 204 No Content.
    /// </summary>
    [HttpGet("marketplace/productinfo")]
    private object GetProductInfoMPS003(long assetId) {
        return null;
    }
    #endregion
    
    #region MobileApi
    /// <summary>
    /// Answers both GET and POST with status 4.
    /// </summary>
    [HttpGet("device/initialize")]
    [HttpPost("device/initialize")]
    private object InitializeForMobile003() {
        return new {
            status = 4 // not supported
        };
    }
    /// <summary>
    /// Returns an empty 200. The placeid value is not used.
    /// </summary>
    [HttpGet("games/start")]
    [HttpPost("games/start")]
    public void GameStartMobile(long placeid) {
    }
    #endregion
    
    /// <summary>
    /// Passes the posted message to ChatFilter.FilterString and puts its result directly in data,
    /// where the older endpoint above wraps the text in {result}.
    /// </summary>
    [HttpPost("moderation/v2/filtertext")]
    public ActionResult<object> FilterText_ChatFilterFunction() {
        string message;
        using (StreamReader sr = new StreamReader(Request.Body))
            message = sr.ReadToEndAsync().Result;
        
        return new {
            success = true,
            data = ChatFilter.FilterString(message)
        };
    }


    #region InstallerApi

    /// <summary>
    /// Returns a JSON array of CDN host names as a plain string.
    /// </summary>
    [HttpGet("install/GetInstallerCdns.ashx")]
    private string ReturnInstallerCdns003() {
        return  "[\n  \"c0.rbxcdn.com\",\n  \"c1.rbxcdn.com\",\n  \"c2.rbxcdn.com\",\n  \"c3.rbxcdn.com\",\n  \"c4.rbxcdn.com\",\n  \"c5.rbxcdn.com\",\n  \"c6.rbxcdn.com\",\n  \"c7.rbxcdn.com\"\n]";
    }
    /// <summary>
    /// Answers true for every request.
    /// </summary>
    [HttpGet("/install/unsupported.aspx")]
    public bool IsSupported() {
        return true;
    }


    /// <summary>
    /// Downloads the launcher executable from the CDN on every request and returns it as an
    /// attachment named RobloxPlayerLauncher.exe. If the download fails, the exception from
    /// GetByteArrayAsync propagates out of the action. The version in the URL matches the one in
    /// GetCurrentClientVersionUpload and the MD5 list.
    /// </summary>
    [HttpGet("/install/setup.ashx")]
    private async Task<IActionResult> ReturnSetup003() {
        var httpClient = new HttpClient();
        var launcherBytes = await httpClient.GetByteArrayAsync("https://setup.rbxcdn.com/version-b15e5d9f98bf4dbd-RobloxPlayerLauncher.exe");
        return File(launcherBytes, "application/octet-stream", "RobloxPlayerLauncher.exe");
    }


    #endregion
    
    
    #region Api Framework
    /// <summary>
    /// Returns the fixed version string with the binaryType query value inserted. For example,
    /// "WindowsPlayer" gives "Roblox WindowsPlayer Version-b15e5d9f98bf4dbd".
    /// </summary>
    [HttpGet("GetCurrentClientVersionUpload")]
    private ActionResult<object> ReturnCurrentClientVersion003(string binaryType) {
        return $"Roblox {binaryType} Version-b15e5d9f98bf4dbd";
    }
    #endregion

    #region ClientSettings
    /// <summary>
    /// Serves fast-flag JSON. "client" and "Studio64" read FastFlags/{version}.json. If a matching
    /// "{version}globaloverwrite.json" file exists, every key from it is appended to the reply. For
    /// "client", it also registers the version as an RCC entry when it differs from the last one
    /// and pushes flags to that RCC. "ClientAppSettings" reads Clientfastflags/{AppName}.json and
    /// builds a small game-info object. Any other type returns an empty string.
    /// </summary>
    [HttpGet("/Setting/Get/{type}")]
    [HttpGet("/Setting/QuietGet/{type}")]
    public ActionResult<object> RetrieveFFlags(string type) {
        string section;
        string? fName = null;
 
        switch (type)
        {
            case "client": {
                // Path.GetFileName keeps only the last path segment of the query value, so the
                // file is always looked up directly inside the FastFlags folder. For example,
                // "a/b" becomes "b".
                section = Path.GetFileName(Request.Query["version"].ToString());
                break;
            }
            case "Studio64": {
                section = Path.GetFileName(Request.Query["version"].ToString());
                fName = section;
                fName += "globaloverwrite.json";
                break;
            }
            case "ClientAppSettings":{
                section = Path.GetFileName(Request.Query["AppName"].ToString());
                break;
            }
            default:
            return "";
        }
        if(type == "client" || type == "Studio64")
        {
            using StreamReader sr2 = new StreamReader(string.Format("Content/Configuration/FastFlags/{0}.json", section));
            string result = sr2.ReadToEnd();
            
            // client reaches this line with fName still null, so both types end up using the same
            // "{section}globaloverwrite.json" name.
            fName ??= section + "globaloverwrite.json";
            if (type == "Studio64" || type == "client") {
                if (System.IO.File.Exists(string.Format("Content/Configuration/FastFlags/{0}", fName))) {
                    // A client version that differs from the last registered RCC entry appends a
                    // new RCC for it. This is what lets the ClientVersion == section checks below
                    // match on the same request.
                    if (type is "client" && RCCServiceController.rccs.Last().ClientVersion != section) {
                        RCCServiceController.rccs.Add(new RCC(section));
                    }
                    using StreamReader sr3 = new StreamReader(string.Format("Content/Configuration/FastFlags/{0}", fName));
                    string result2 = sr3.ReadToEnd();
                    JObject global = JObject.Parse(result2);
                    IDictionary<string, JToken> globalProperties = global;
                    // Sets every property of the overwrite object to null through the dictionary
                    // view, keeping the property names. Those names are all that the appended
                    // reply text uses.
                    foreach (JProperty property in global.Properties()) {
                        globalProperties[property.Name] = null;
                    }

                    // The base file's applicationSettings object is serialized on its own. Keys
                    // set to null are left out because of NullValueHandling.Ignore.
                    var resultString = JsonConvert.SerializeObject(JObject.Parse(result).Value<JObject>("applicationSettings"), new JsonSerializerSettings {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                    if (type == "client") {
                        if (RCCServiceController.rccs.Last().ClientVersion == section) {
                            // Flags are pushed only when the serialized overwrite object differs
                            // from an empty object's serialization.
                            if (JsonConvert.SerializeObject(global, new JsonSerializerSettings {
                                    NullValueHandling = NullValueHandling.Ignore
                                }) != JsonConvert.SerializeObject(new JObject(),
                                    new JsonSerializerSettings {
                                        NullValueHandling = NullValueHandling.Ignore
                                    })) {
                                IDictionary<string, JToken> globalDict = global;
                                // The flags are sent to the last RCC entry together with the
                                // configured RCC version and API key, and then an order is
                                // executed.
                                RCCServiceController.rccs.Last().SendData(new {
                                    Mode = "SetFastFlags",
                                    Flags = globalDict,
                                    Version = Settings.RCCVersion,
                                    ApiKey = Settings.SecurityRCCApiKey
                                });
                                // The job ID is the RCC's ClientVersion, a dash and seven random
                                // digits, since Next(1000000, 9999999) gives 1000000 to 9999998.
                                // For example, section "v1" might give "v1-4821937". The order
                                // expires after 7200 seconds.
                                RCCServiceController.ExecuteOrder(new Order {
                                    jobID = $"{RCCServiceController.rccs.Last().ClientVersion}-{new Random().Next(1000000, 9999999)}",
                                    expirationInSeconds = 7200,
                                    category = 0,
                                    cores = 1,
                                    script = $"printidentity(\"SetFastVariables-{section}\")"
                                }); 
                            }
                        }
                    }
                    // Strips the closing braces from the base JSON and appends one entry per
                    // overwrite key, whose value is true when the key starts with "F" and false
                    // otherwise. For example, a base of {"A":"1"} with overwrite keys FFlagX and
                    // DFIntY gives {"A":"1", "FFlagX":true, "DFIntY":false}.
                    resultString = resultString.TrimEnd('}') + String.Join("", global.Children().Select(p =>
                        $", \"{p.Path.Split('.')[0]}\":{p.Path.Split('.')[0].StartsWith("F").ToString().ToLower()}").ToArray());
                    return resultString + "}";

                }
            }
            // With no overwrite file, the reply is just the base applicationSettings, and no new
            // RCC entry is registered on this path.
            JObject jsonAppSettings = JObject.Parse(result);
            var resultString2 = JsonConvert.SerializeObject(jsonAppSettings.Value<JObject>("applicationSettings"), new JsonSerializerSettings {
                NullValueHandling = NullValueHandling.Ignore
            });
            
            if (type == "client") {
                if (RCCServiceController.rccs.Last().ClientVersion == section) {
                    // Here the whole base applicationSettings object is pushed as the flags, and
                    // the same job order follows as in the overwrite branch.
                    RCCServiceController.rccs.Last().SendData(new {
                        Mode = "SetFastFlags",
                        Flags = jsonAppSettings.Value<JObject>("applicationSettings"),
                        Version = Settings.RCCVersion,
                        ApiKey = Settings.SecurityRCCApiKey
                    });
                    RCCServiceController.ExecuteOrder(new Order {
                        jobID = $"{RCCServiceController.rccs.Last().ClientVersion}-{new Random().Next(1000000, 9999999)}",
                        expirationInSeconds = 7200,
                        category = 0,
                        cores = 1,
                        script = $"printidentity(\"SetFastVariables-{section}\")"
                    });
                }
            }
            
            return resultString2;
        }
        
        // Only the ClientAppSettings type reaches this point. section is the file-name part of
        // AppName.
        JObject clientAppSettings;
        using (StreamReader sr = new StreamReader(string.Format("Content/Configuration/Clientfastflags/{0}.json", section))) {
            string result = sr.ReadToEnd();
            clientAppSettings = JObject.Parse(result);
        }
        JToken gameName;
        JToken gameVersion;
        clientAppSettings.TryGetValue("gameName", out gameName);
        clientAppSettings.TryGetValue("gameVersion", out gameVersion);
        // A missing key yields a null JToken, whose string conversion is also null. Missing and
        // empty names both get the fixed default reply.
        if ((string)gameName == "" || gameName  == null) {
            return "{\"gameName\":\"default.json\",\"gameVersion\":\"0\",\"locale\":\"default\",\"visible\":true}";
        }
        // The reply uses the raw AppName query text as gameName, not the value from the file or
        // the trimmed section. gameVersion comes from the file.
        gameName = Request.Query["AppName"].ToString();
        gameVersion = clientAppSettings["gameVersion"];
        // httpsEnabled is true only when the query value is exactly "true", so any other value or
        // a missing one gives false.
        return "{\"gameName\":\"" + gameName + "\",\"gameVersion\":\"" + gameVersion +
               "\",\"locale\":\"default\",\"visible\":true, \"httpsEnabled\": " + (Request.Query["httpsEnabled"] == "true").ToString().ToLower() + "}";
    }

    /// <summary>
    /// Returns a file result for the path "FileName" with filename as the download name. The posted
    /// body is not read.
    /// </summary>
    [HttpPost("/Error/Grid.ashx")]
    private ActionResult UploadErrorFileToGrid003(string filename) {
        return File("FileName", "application/octet-stream", filename);
    }

    #endregion

    #region FilteringApi
    /// <summary>
    /// Reports ChatFilter true only when the caller's valid token belongs to the player in the
    /// route. For example, a token for user 5 requesting /game/players/5 gives true, and
    /// /game/players/6 gives false. A missing or invalid token also gives false.
    /// </summary>
    [HttpGet("/game/players/{id:long}")]
    private ActionResult<object> RetrieveChatFilterStatusForPlayer003(long id) {
        var userId = new JsonWebToken(Settings.JWTKey).ValidateToken(Request.Headers.Authorization)?.UserId;
        return @$"{{""ChatFilter"": {(userId == id).ToString().ToLower()} }}";
    }
    #endregion

    #region ProxyApi

    /// <summary>
    /// Returns canManage false for every user and place.
    /// </summary>
    [HttpGet("/users/{id:long}/canmanage/{placeId:long}")]
    private ActionResult<object> ReturnCanManage003(long id, long placeId) {

        return "{\"success\": true,\"canManage\": false}";
    }

    #endregion
}
