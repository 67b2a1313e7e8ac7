using Microsoft.AspNetCore.Mvc;
using Npgsql;
using System.Timers;
using System.Text.Json;
using System.Data;
using Models = web_trunk.Web.Framework.Website.Models;
using web_trunk.Web.Framework.Models;
using System.Diagnostics;
using System.Net.Sockets;
using System.Net.Security;
using RobloxWebBlox.Web.Framework;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http;
namespace web_trunk.Web.Framework.Website
{
    public class RequestFramework : ControllerBase {
    } 
    [ApiController]
    [Route("/")]
    public class GameFramework : ControllerBase
    {
        public static Dictionary<string, int> CurrentGameServerPorts = [];
        public static Dictionary<long, string> CurrentPlaceIdsInUse = [];
        public static Dictionary<string, Process> CurrentRCCInstancesInUse = [];
        public static Dictionary<long, long> CurrentPlayersInGame = [];
        public static Dictionary<long, GameAuthTicket> GameAuthTickets = [];

        public static async Task<IEnumerable<object>> GetAllGames()
        {
            var games = new List<dynamic>();
            using var database = Configuration.Database.DataSource.OpenConnection();
            await using var command = new NpgsqlCommand("SELECT Asset.CreatorType, Asset.Name, Asset.IsForSale, Asset.CreatedAt, Asset.Hits, Asset.Sales, Asset.Description, Asset.ID, Asset.Genre, Users.ID AS GroupCreator, Users.Username, Asset.IsPublicDomain, Asset.IsVIP, Asset.MaxPlayers FROM Asset INNER JOIN Users ON Users.ID = Asset.CreatorID WHERE Asset.AssetTypeID = 9", database);
            await using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                games.Add(new { 
                    creatorId = (long)reader["GroupCreator"],
                    gameActivity = new
                    {
                        totalUpVotes = (long)reader["Hits"],
                        totalDownVotes = (long)reader["Sales"],
                        playerCount = (!CurrentPlayersInGame.ContainsValue((long)reader["ID"])) ? 0 : GameFramework.GetGamePlayerCount((long)reader["ID"]),
                    },
                    creatorType = (string)reader["CreatorType"],
                    creatorName = (string)reader["Username"],
                    name = (string)reader["Name"],
                    placeId = (long)reader["ID"],
                    isOwnedByUser = true
                });
            }
            return games;
        }

        public static object GetUserGames(long userId)
        {
            using var database = Configuration.Database.DataSource.OpenConnection();
            using var command = new NpgsqlCommand("SELECT Asset.ID, Asset.Name, Asset.Description, CreatedAt, Users.Username FROM Asset INNER JOIN Users ON Users.ID = Asset.CreatorID WHERE Asset.CreatorID = @userId AND Asset.AssetTypeID = 9", database);
            command.Parameters.AddWithValue("userId", userId);
            using var reader = command.ExecuteReader();
            var creations = new List<dynamic>();
            while (reader.Read()) creations.Add(new { PlaceId = (long)reader["ID"], Name = (string)reader["Name"], Description = (string)reader["Description"], ExecutedNum = 0, IsSubmitted = true, CreatedAt = (DateTime)reader["CreatedAt"], Username = (string)reader["Username"] });
            return creations;
        }

        public static void RemoveAllPlayersFromPlaceId(long placeId) => CurrentPlayersInGame.Where(kvp => kvp.Value == placeId).ToList().ForEach(kvp => CurrentPlayersInGame.Remove(kvp.Key));

        public static void KillGameServer(long placeId)
        {
            try
            {
                if (CurrentPlaceIdsInUse.ContainsKey(placeId))
                {
                    CurrentGameServerPorts.Remove(CurrentPlaceIdsInUse[placeId]);
                    if (CurrentRCCInstancesInUse.ContainsKey(CurrentPlaceIdsInUse[placeId]))
                    {
                        var instance = CurrentRCCInstancesInUse[CurrentPlaceIdsInUse[placeId]];
                        instance.CloseMainWindow();
                        instance.Kill(true);
                        instance.Dispose();
                        CurrentRCCInstancesInUse.Remove(CurrentPlaceIdsInUse[placeId]);
                    }
                    CurrentPlaceIdsInUse.Remove(placeId);
                }
                RemoveAllPlayersFromPlaceId(placeId);

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Console.WriteLine(ex.StackTrace);
            }
        }

        public static long GetPlaceIdByJobId(string jobId)
        {
            foreach (var key in GameFramework.CurrentRCCInstancesInUse.Keys)
            {
                if (jobId.Contains(key, StringComparison.OrdinalIgnoreCase))
                    return GameFramework.CurrentPlaceIdsInUse.Where(kvp => kvp.Value == key).FirstOrDefault().Key;
            }
            return 0;
        }

        public static bool IsUserInAGame(long userId)
        {
            return GameFramework.CurrentPlayersInGame.ContainsKey(userId);
        }

        public static long GetUserPlaceId(long userId)
        {
            GameFramework.CurrentPlayersInGame.TryGetValue(userId, out long value);
            return value;
        }

        public static string GetPlaceName(long placeId)
        {
            using var database = Configuration.Database.DataSource.OpenConnection();
            using var command = new NpgsqlCommand("SELECT Name From Asset WHERE ID = @placeId", database);
            command.Parameters.AddWithValue("placeId", placeId);
            using var reader = command.ExecuteReader();
            while (reader.Read()) return (string)reader["Name"];
            return null;
        }

        public static long GetGamePlayerCount(long placeId) => CurrentPlayersInGame.Values.Count(value => value == placeId);

        [HttpPost("uploadplace")]
        public async Task<IActionResult> UploadPlace([FromForm] IFormFile file, [FromForm] string name, [FromForm] string description)
        {
            if (HttpContext.User.Claims == null || !HttpContext.User.Claims.FirstOrDefault().Value.Equals("authorized", StringComparison.OrdinalIgnoreCase)) return new JsonResult(new Dictionary<string, dynamic>()
            {
                {"success", false }
            });
            using var database = Configuration.Database.DataSource.OpenConnection();
            var inventoryItemId = await AssetHandler.CreateAssetFramework(long.Parse(HttpContext.User.Claims.FirstOrDefault().Subject.Name), AssetFramework.AssetType9.Place);
            using var newFileStream = System.IO.File.Create($"{Configuration.DataHostPath}/places/{System.IO.Path.GetFileName(name)}.rbxlx");
            using var newDataStream = System.IO.File.Create($"{Configuration.DataHostPath}/places/data/{inventoryItemId}.rbxlx");
            file.CopyTo(newFileStream);
            file.CopyTo(newDataStream);
            newFileStream.Close();
            newDataStream.Close();
            using var command = new NpgsqlCommand("UPDATE Asset SET Description = @description WHERE ID = @inventoryItemId", database);
            command.Parameters.AddWithValue("description", description);
            command.Parameters.AddWithValue("inventoryItemId", inventoryItemId);
            command.ExecuteNonQuery();
            var response = new Dictionary<string, dynamic>()
            {
                {
                    "assetId", inventoryItemId
                }
            };
            return new OkObjectResult(JsonSerializer.Serialize(response));
        }
    }
}
