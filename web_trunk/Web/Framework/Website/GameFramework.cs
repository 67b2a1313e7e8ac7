/*
 * Serves game data read from assets rows of Type 9 and tracks running game servers in static
 * in-memory maps. CurrentPlayersInGame maps a user id to a place id. CurrentPlaceIdsInUse maps a
 * place id to a server key, and that key also indexes CurrentGameServerPorts and
 * CurrentRCCInstancesInUse, which holds the server process. Killing a server removes the key's
 * entries from these maps and drops its players, while player counts and place lookups just read
 * the maps. UploadPlace creates a place asset, writes the uploaded file under two names, and then
 * sets the asset's name and description.
 */
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using System.Timers;
using System.Text.Json;
using System.Data;
using web_trunk.Web.Framework.Models;
using System.Diagnostics;
using System.Net.Sockets;
using System.Net.Security;
using RobloxWebBlox.Web.Framework;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http;
namespace web_trunk.Web.Framework.Website
{
    public partial class RequestFramework {
    } 
    [ApiController]
    [Route("/")]
    public partial class GameFramework : ControllerBase
    {

        /// <summary>
        /// Lists every Type 9 asset with its owner's name. Hits is reported as totalUpVotes and
        /// Sales as totalDownVotes. playerCount is 0 unless some tracked player is in that place,
        /// and isOwnedByUser is always true.
        /// </summary>
        public static async Task<IEnumerable<object>> GetAllGames()
        {
            var games = new List<dynamic>();
            using var database = DatabaseFramework.connection;
            await using var command = new NpgsqlCommand("SELECT Asset.CreatorType, Asset.Name, Asset.IsForSale, Asset.Created AS CreatedAt, Asset.Hits, Asset.Sales, Asset.Description, Asset.ID, Asset.Genre, Users.ID AS GroupCreator, Users.Username, Asset.IsPublicDomain, Asset.IsVIP, Asset.MaxPlayers FROM assets Asset INNER JOIN Users ON Users.ID = Asset.OwnerUserId WHERE Asset.Type = 9", database);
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
            using var database = DatabaseFramework.connection;
            using var command = new NpgsqlCommand("SELECT Asset.ID, Asset.Name, Asset.Description, Created AS CreatedAt, Users.Username FROM assets Asset INNER JOIN Users ON Users.ID = Asset.OwnerUserId WHERE Asset.OwnerUserId = @userId AND Asset.Type = 9", database);
            command.Parameters.AddWithValue("userId", userId);
            using var reader = command.ExecuteReader();
            var creations = new List<dynamic>();
            while (reader.Read()) creations.Add(new { PlaceId = (long)reader["ID"], Name = (string)reader["Name"], Description = (string)reader["Description"], ExecutedNum = 0, IsSubmitted = true, CreatedAt = (DateTime)reader["CreatedAt"], Username = (string)reader["Username"] });
            return creations;
        }

        /// <summary>
        /// ToList copies the matching pairs first, so the dictionary is not modified while it is
        /// being enumerated.
        /// </summary>
        public static void RemoveAllPlayersFromPlaceId(long placeId) => CurrentPlayersInGame.Where(kvp => kvp.Value == placeId).ToList().ForEach(kvp => CurrentPlayersInGame.Remove(kvp.Key));

        /// <summary>
        /// The server key is read from CurrentPlaceIdsInUse to remove the port and process entries
        /// before the place entry itself is removed, since every lookup needs that key. Kill(true)
        /// also ends the process's child processes. Players are dropped from the place even when no
        /// server was registered for it, and any exception is only logged.
        /// </summary>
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

        /// <summary>
        /// Matches when jobId contains a running server key, ignoring case, then finds the place
        /// that maps to that key. It returns 0 when no key matches, and FirstOrDefault on the pairs
        /// also yields 0 when no place maps to the key.
        /// </summary>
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
            // TryGetValue leaves value at 0 when the user is not tracked, so 0 means "not in a
            // game".
            GameFramework.CurrentPlayersInGame.TryGetValue(userId, out long value);
            return value;
        }

        /// <summary>
        /// Returns the name from the first matching asset row, or null when the id has no row.
        /// </summary>
        public static string GetPlaceName(long placeId)
        {
            using var database = DatabaseFramework.connection;
            using var command = new NpgsqlCommand("SELECT Name From assets WHERE ID = @placeId", database);
            command.Parameters.AddWithValue("placeId", placeId);
            using var reader = command.ExecuteReader();
            while (reader.Read()) return (string)reader["Name"];
            return null;
        }

        public static long GetGamePlayerCount(long placeId) => CurrentPlayersInGame.Values.Count(value => value == placeId);

        /// <summary>
        /// Logged-out callers get success=false. Otherwise a new place asset is created for the
        /// cookie's user, and the upload is saved both as &lt;name&gt;.rbxlx and as
        /// data/&lt;assetId&gt;.rbxlx. Path.GetFileName keeps only the last segment of name, so
        /// "a/b" saves as "b.rbxlx".
        /// </summary>
        [HttpPost("uploadplace")]
        public async Task<IActionResult> UploadPlace([FromForm] IFormFile file, [FromForm] string name, [FromForm] string description)
        {
            if (!UserFramework.IsLoggedIn(Request)) return new JsonResult(new Dictionary<string, dynamic>()
            {
                {"success", false }
            });
            using var database = DatabaseFramework.connection;
            var inventoryItemId = await AssetHandler.CreateAssetFramework((long)UserFramework.GetUserIdFromCookie(Request.Cookies[".ROBLOSECURITY"]), AssetType.Place);
            using var newFileStream = System.IO.File.Create($"{Settings.DataHostPath}/places/{System.IO.Path.GetFileName(name)}.rbxlx");
            using var newDataStream = System.IO.File.Create($"{Settings.DataHostPath}/places/data/{inventoryItemId}.rbxlx");
            file.CopyTo(newFileStream);
            file.CopyTo(newDataStream);
            newFileStream.Close();
            newDataStream.Close();
            using var command = new NpgsqlCommand("UPDATE assets SET Name = @name, Description = @description WHERE ID = @inventoryItemId", database);
            command.Parameters.AddWithValue("name", name);
            // A missing description is stored as an empty string.
            command.Parameters.AddWithValue("description", description ?? "");
            command.Parameters.AddWithValue("inventoryItemId", inventoryItemId);
            command.ExecuteNonQuery();
            var response = new Dictionary<string, dynamic>()
            {
                {
                    "assetId", inventoryItemId
                }
            };
            // The body is the assetId dictionary already serialized to a JSON string.
            return new OkObjectResult(JsonSerializer.Serialize(response));
        }
    }
}
