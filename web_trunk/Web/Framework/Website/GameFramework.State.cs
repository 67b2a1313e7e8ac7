/*
 * Keeps in-memory game state in static dictionaries and turns rows of the servers table into game
 * listings. GetAllGames004 and GetUserGames004 read servers rows and build JSON-ready objects. The
 * kill and remove helpers clear a place from the dictionaries. UploadPlace004 saves an uploaded
 * level as a CSV file, adds a servers row and notifies the game server. The dictionaries are plain
 * Dictionary instances shared by every request.
 */
using System.Data;
using System.Diagnostics;
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Npgsql;
using web_trunk.Web.Framework.Models;

namespace web_trunk.Web.Framework.Website;

public partial class GameFramework
{
    /// <summary>
    /// Keyed by place id as a string and holding a port number. KillGameServer004 sends that number
    /// as jobId, and GetPlaceIdByJobId004 searches by it.
    /// </summary>
    public static Dictionary<string, int> CurrentGameServerPorts = new();
    /// <summary>
    /// Place ids in use. KillGameServer004 removes the place here before anything else.
    /// </summary>
    public static Dictionary<long, string> CurrentPlaceIdsInUse = new();
    public static Dictionary<string, Process> CurrentRCCInstancesInUse = new();
    /// <summary>
    /// Values are place ids, and RemoveAllPlayersFromPlaceId004 drops every entry whose value
    /// matches.
    /// </summary>
    public static Dictionary<long, long> CurrentPlayersInGame = new();
    public static Dictionary<long, GameAuthTicket> GameAuthTickets = new();

    /// <summary>
    /// Lists servers rows whose gameType is GAME in any letter case, ordered by display name
    /// regardless of case. For each row, a second query fetches the serverId of the first row with
    /// the same placeId, which names the thumbnail file. Creator fields are fixed, and Link escapes
    /// the display name, so My Place becomes My%20Place.
    /// </summary>
    private static async Task<IEnumerable<object>> GetAllGames004()
    {
        var games = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM servers WHERE UPPER(gameType) = 'GAME' ORDER BY LOWER(displayName) ASC",
            (e) => e,
            CommandBehavior.KeyInfo
        );
        var serializedGames = new List<object>();

        while (await games.ReadAsync())
        {
            var serverId = await GenericFramework.RetryScalarAsync(
                "SELECT serverId FROM servers WHERE placeId = @placeId LIMIT 1",
                (cmd) =>
                {
                    cmd.Parameters.AddWithValue("placeId", (long)games["placeId"]);
                    return cmd;
                }
            );
            serializedGames.Add(
                new
                {
                    gameInfo = new GameInfo
                    {
                        AgeRecommendation = 0,
                        CreatorId = 1,
                        CreatorName = "Roblox",
                        CreatorType = "Roblox",
                        Description = null,
                        GameFile = (string)games["file"],
                        GenreId = (int)games["genreId"],
                        GenreName = "All",
                        Name = (string)games["displayName"],
                        PlaceId = Convert.ToInt32(games["placeId"]),
                        ThumbnailGameFile =
                            $"{Settings.BaseUrl}/{Settings.CdnBaseUrl}/{Settings.AssetsFolder}/gameThumbnails/{(int)serverId}.png",
                        TotalDownVotes = (long)games["downVotes"],
                        TotalUpVotes = (long)games["upVotes"],
                        PlaceVisitCount = (long)games["visits"],
                        IsGame = true,
                        HasVerifiedBadge = true,
                        GameRecommendationType = null,
                        BuilderImageURL = (string)games["thumbnailUrl"],
                        Created = ((DateTime)games["created"]).ToString(),
                        Icon = null,
                        Link = $"{Settings.BaseUrl}/games/{games["placeId"]}/{Uri.EscapeDataString((string)games["displayName"])}",
                        MaxPlayers = (int)games["maximumPlayersSupported"],
                        MinAge = 0,
                        Updated = ((DateTime)games["updated"]).ToString(),
                        UserCount = GetGamePlayerCount((long)games["placeId"]),
                    },
                    gameFlags = new
                    {
                        isCreatedByMe = false,
                        isMyFavoritedGame = false,
                        isCanDelete = false,
                        isCanEdit = false,
                        isEnabled = true,
                        isShutDownEnabled = false,
                    },
                }
            );
        }
        return serializedGames;
    }

    /// <summary>
    /// Blocks on the query with .Result and lists places created by userId, most recently updated
    /// first. Each place gets fixed thumbnails, page views and flags.
    /// </summary>
    private static object GetUserGames004(long userId)
    {
        var reader = GenericFramework.RetryReaderAsync(
            "SELECT * FROM servers WHERE creatorId = @creatorId ORDER BY updated DESC",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("creatorId", userId);
                return cmd;
            }
        ).Result;
        var places = new List<object>();
        var placeIds = new List<long>();
        while (reader.Read())
        {
            placeIds.Add((long)reader["placeId"]);
            places.Add(
                new
                {
                    agePolicyIsAllowed = true,
                    description = "No description available",
                    expandedThumbnail = $"{Settings.BaseUrl}/{Settings.CdnBaseUrl}/400x400png.png",
                    gamePageViews = 1,
                    placeId = (long)reader["placeId"],
                    placeName = (string)reader["displayName"],
                    isPlaceEnabled = true,
                    placeVisits = (long)reader["visits"],
                    position = 1,
                    smallThumbnail = $"{Settings.BaseUrl}/{Settings.CdnBaseUrl}/400x400png.png",
                    thumbnail = new
                    {
                        final = true,
                        retryUrl = $"{Settings.BaseUrl}/{Settings.CdnBaseUrl}/400x400png.png",
                        url = $"{Settings.BaseUrl}/{Settings.CdnBaseUrl}/400x400png.png",
                    },
                    upVotes = (long)reader["upVotes"],
                    downVotes = (long)reader["downVotes"],
                    activeUsers = GetGamePlayerCount((long)reader["placeId"]),
                    placeFlags = new
                    {
                        isCreatedByMe = true,
                        isMyFavoritedGame = false,
                        isCanDelete = true,
                        isCanEdit = true,
                        isEnabled = true,
                        isShutDownEnabled = false,
                    },
                }
            );
        }
        // With no places, the reply has count 0 yet still carries one fixed placeholder place with
        // placeId 1.
        if (places.Count == 0)
            return new
            {
                activeMaxUsers = 0,
                activeRCCs = 0,
                activeUsersAndBots = 0,
                count = 0,
                nextCountToLoad = 20,
                rccError = (string?)null,
                rccSuccess = true,

                places = new[]
                {
                    new
                    {
                        agePolicyIsAllowed = true,
                        description = "No description available",
                        expandedThumbnail =
                            $"{Settings.BaseUrl}/{Settings.CdnBaseUrl}/400x400png.png",
                        gamePageViews = 1,
                        placeId = 1,
                        placeName = "Baseplate",
                        isPlaceEnabled = true,
                        placeVisits = 1,
                        position = 1,
                        smallThumbnail =
                            $"{Settings.BaseUrl}/{Settings.CdnBaseUrl}/400x400png.png",
                        thumbnail = new
                        {
                            final = true,
                            retryUrl =
                                $"{Settings.BaseUrl}/{Settings.CdnBaseUrl}/400x400png.png",
                            url = $"{Settings.BaseUrl}/{Settings.CdnBaseUrl}/400x400png.png",
                        },
                        upVotes = 0,
                        downVotes = 0,
                        activeUsers = 0,
                        placeFlags = new
                        {
                            isCreatedByMe = true,
                            isMyFavoritedGame = false,
                            isCanDelete = true,
                            isCanEdit = true,
                            isEnabled = true,
                            isShutDownEnabled = false,
                        },
                    },
                },
            };
        // The player counts come from placeIds[0], which the ORDER BY makes the most recently
        // updated place. count is the number of places found.
        return new
        {
            activeMaxUsers = GameFramework.GetGamePlayerCount(placeIds[0]),
            activeRCCs = 0,
            activeUsersAndBots = GameFramework.GetGamePlayerCount(placeIds[0]),
            count = places.Count,
            nextCountToLoad = 20,
            rccError = (string?)null,
            rccSuccess = true,
            places = places,
        };
    }

    /// <summary>
    /// Removes every CurrentPlayersInGame entry whose value is placeId, and does nothing when none
    /// match.
    /// </summary>
    private static void RemoveAllPlayersFromPlaceId004(long placeId)
    {
        foreach (var x in GameFramework.CurrentPlayersInGame.Where((x) => x.Value == placeId))
        {
            GameFramework.CurrentPlayersInGame.Remove(x.Key);
        }
    }

    /// <summary>
    /// Removes the place from CurrentPlaceIdsInUse. If the place has a port entry, this sends a
    /// blocking request to the site's closegame endpoint with that port as jobId, then clears the
    /// port entry and every player mapping for the place. The finally block is empty, so an
    /// exception from the request propagates and skips the removals after it.
    /// </summary>
    private static void KillGameServer004(long placeId)
    {
        try
        {
            GameFramework.CurrentPlaceIdsInUse.Remove(placeId);
            if (GameFramework.CurrentGameServerPorts.ContainsKey(placeId.ToString()))
            {
                (
                    System.Net.WebRequest.Create(
                        $"{Settings.BaseUrl}/closegame?jobId={(long)GameFramework.CurrentGameServerPorts[placeId.ToString()]}"
                    ) as HttpWebRequest
                )?.GetResponse();
                GameFramework.CurrentGameServerPorts.Remove(placeId.ToString());
                // ToArray takes a snapshot, so entries can be removed from the dictionary during
                // the loop.
                foreach (var x in UserFramework.CurrentUsersInGame.Where((x) => x.Value == placeId).ToArray())
                {
                    UserFramework.CurrentUsersInGame.Remove(x.Key);
                }
                GameFramework.RemoveAllPlayersFromPlaceId(placeId);
            }
        }
        finally { }
    }

    /// <summary>
    /// Returns the key of a port entry equal to 53640, parsed as a place id. If several places hold
    /// that port, the one returned depends on dictionary enumeration order.
    /// </summary>
    private static long GetPlaceIdByJobId004(string jobId)
    {
        foreach (var entry in GameFramework.CurrentGameServerPorts.Where((x) => x.Value == 53640))
            return long.Parse(entry.Key);
        return -1; // -1 invalid game id, rccservice uses port 53640
    }

    /// <summary>
    /// Reads the users row and treats a nonzero inGame value as true, while a missing row gives
    /// false. The cast to int throws if the column holds another type.
    /// </summary>
    private static async Task<bool> IsUserInAGame004(long userId)
    {
        var reader = await GenericFramework.RetryReaderAsync(
            "SELECT * FROM users WHERE userId = @userId LIMIT 1",
            (cmd) =>
            {
                cmd.Parameters.AddWithValue("userId", userId);
                return cmd;
            }
        );
        while (reader.Read())
        {
            return Convert.ToBoolean((int)reader["inGame"]);
        }

        return false;
    }

    private static long GetGamePlayerCount004(long placeId)
    {
        return 0;
    }

    /// <summary>
    /// The new place id is the highest existing placeId plus one, so a last id of 41 gives 42. It
    /// is 1 when the table is empty or the scalar is not a long.
    /// </summary>
    [HttpPost("uploadplace")]
    private async Task<IActionResult> UploadPlace004(
        [FromForm] IFormFile file,
        [FromForm] string name,
        [FromForm] string description
    )
    {
        Console.WriteLine("LETS GO");
        var lastPlaceId = await GenericFramework.RetryScalarAsync(
            "SELECT placeId FROM servers ORDER BY placeId DESC LIMIT 1",
            (e) => e,
            CommandBehavior.KeyInfo
        );

        var newPlaceId = (lastPlaceId as long? ?? 0) + 1;
        // The insert does not set placeId. The computed id is used only in the stored file path,
        // the CSV file name and the PlaceUpdate call.
        await GenericFramework.Insert(
            "insert into servers (file, port, gameType, jobid, website, displayName, description) values (@file, 0, 'GAME', '', 'SERVER', @name, @description)",
            (conn) =>
            {
                var cmd = new NpgsqlCommand(
                    "insert into servers (file, port, gameType, jobid, website, displayName, description) values (@file, 0, 'GAME', '', 'SERVER', @name, @description)",
                    conn
                );
                cmd.Parameters.AddWithValue("file", $"{Settings.GodotCdnAssets}/levels/{newPlaceId}.csv");
                cmd.Parameters.AddWithValue("name", name ?? "");
                cmd.Parameters.AddWithValue("description", description ?? "");
                return cmd;
            }
        );
        // The levels folder is created on first upload, and File.Create then overwrites any
        // existing file for the same id.
        if (!Directory.Exists($"{Settings.ParentCdnDir}/{Settings.GodotCdnAssets}/levels"))
        {
            Directory.CreateDirectory($"{Settings.ParentCdnDir}/{Settings.GodotCdnAssets}/levels");
        }
        Console.WriteLine($"{Settings.ParentCdnDir}/{Settings.GodotCdnAssets}/levels/{newPlaceId}.csv");
        using (
            FileStream fs = System.IO.File.Create(
                $"{Settings.ParentCdnDir}/{Settings.GodotCdnAssets}/levels/{newPlaceId}.csv"
            )
        )
        using (StreamReader sr = new StreamReader(file.OpenReadStream()))
        {
            Console.WriteLine("LETS GO");
            // The whole upload is read as text and handed to BlockIO, whose WriteCSV output
            // becomes the saved level file.
            var levelData = await sr.ReadToEndAsync();
            Console.WriteLine(new BlockIO(levelData).ToString());
            await new BlockIO(levelData).WriteCSV(fs);
        }
        using (StreamReader sr = new StreamReader(file.OpenReadStream()))
        {
            // Notifies the game server of the new place with a JSON body holding the id as
            // gamePath and timerCurrent 0. Only the first element of the reply is logged, and the
            // method returns 200 whatever it says.
            var result = (
                await RequestFramework.MakePostRequest(
                    $"{Settings.GameServerUrl}/PlaceUpdate",
                    JsonSerializer.Serialize(new { gamePath = newPlaceId, timerCurrent = 0 }),
                    new()
                    {
                        { "id", "rcc.example/battlefieldv3" },
                    }
                )
            )[0];
            Console.WriteLine("lol owned");
            Console.WriteLine(result);
        }
        return new OkResult();
    }
}
