using System.Net;

namespace rbx2017.Tests;

// The calls of the game client and RCCService.
[Collection("rbx2017")]
public class GameTests(Rbx2017 site)
{
    static long NewPlace()
    {
        var place = Random.Shared.NextInt64(100_000, 1_000_000_000);
        Rbx2017.Scalar<object>(@"INSERT INTO ""Games"" (place_id) VALUES (@p)", ("p", place));
        return place;
    }

    static string NewApiKey()
    {
        var key = Guid.NewGuid().ToString();
        Rbx2017.Scalar<object>(@"INSERT INTO ""ApiKeys"" (key) VALUES (@k)", ("k", key));
        return key;
    }

    [Fact]
    public async Task AvatarCallsAnswerTheStoredColoursAndCharacter()
    {
        var (id, _, _) = Rbx2017.User();
        Rbx2017.Scalar<object>(@"INSERT INTO ""AvatarColours"" VALUES (@id, 1, 2, 3, 4, 5, 6)", ("id", id));
        Rbx2017.Scalar<object>(@"INSERT INTO ""Characters"" VALUES (@id, '{""assetId"": 1234, ""textureId"": 5678}')", ("id", id));
        var client = site.GameClient();

        Assert.Equal("<HeadColor>1</HeadColor><TorsoColor>2</TorsoColor><RightArmColor>3</RightArmColor><LeftArmColor>4</LeftArmColor><RightLegColor>5</RightLegColor><LeftLegColor>6</LeftLegColor>",
            await client.GetStringAsync($"/Asset/BodyColors.ashx?userId={id}"));
        Assert.Equal("<Error>No avatar colours specified.</Error>", await client.GetStringAsync("/Asset/BodyColors.ashx?userId=999999999"));
        Assert.Equal("http://www.gameserver.example/Asset/?id=1234", await client.GetStringAsync($"/Asset/CharacterFetch.ashx?userId={id}"));
        var avatar = await client.GetStringAsync($"/v1.1/avatar-fetch?userId={id}&placeId=1");
        Assert.Contains("\"resolvedAvatarType\":\"PS1\"", avatar);
        Assert.Contains("\"currentVersionId\":5678", avatar);
        Assert.Equal("{\"resolvedAvatarType\":\"R6\"}", await client.GetStringAsync("/v1.1/avatar-fetch?userId=999999999&placeId=1"));
    }

    [Theory]
    [InlineData("/GetAllowedMD5Hashes")]
    [InlineData("/api.GetAllowedSecurityVersions")]
    [InlineData("/Setting/QuietGet/RCCService/")]
    public async Task RccCallsAnswerAKnownApiKeyAndRefuseAWrongOne(string path)
    {
        var client = site.GameClient();
        var known = await client.GetAsync($"{path}?apiKey={NewApiKey()}");
        Assert.Equal(HttpStatusCode.OK, known.StatusCode);
        Assert.Contains(path.Contains("RCCService") ? "\"DFIntMaxPlayers\": \"35\"" : "{\"data\":[]}", await known.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{path}?apiKey=wrong")).StatusCode);
    }

    [Fact]
    public async Task PlaceCallsAnswerForAStoredPlaceAndAnUnknownOne()
    {
        var place = NewPlace();
        var (_, name, cookie) = Rbx2017.User();
        var client = site.GameClient();
        if (Rbx2017.Scalar<long>(@"SELECT count(*) FROM ""Games"" WHERE place_id = 44") == 0)
            Rbx2017.Scalar<object>(@"INSERT INTO ""Games"" (place_id) VALUES (44)");

        Assert.Contains("\"gameAvatarType\":\"PlayerChoice\"", await client.GetStringAsync("/v1.1/game-start-info?universeId=1"));
        Assert.Equal($"http://www.gameserver.example/data-chunks/{place + 1000000000000}", await client.GetStringAsync($"/Persistence/GetBlobUrl.ashx?placeid={place}&userid=1"));
        Assert.Equal("http://www.gameserver.example/potatoes", await client.GetStringAsync("/Persistence/GetBlobUrl.ashx?placeid=1&userid=1"));

        var launch = await client.GetStringAsync($"/Game/PlaceLauncher.ashx?request=RequestGame&placeId={place}&Cookie={Uri.EscapeDataString(".HBCOOK=" + cookie)}");
        Assert.Contains($"Negotiate.ashx?SuggestedUsername={name}", launch);
        Assert.Equal("{\"jobId\":\"abc\",\"status\":0}", await client.GetStringAsync($"/Game/PlaceLauncher.ashx?request=RequestGameJob&gameId=abc&placeId={place}"));
        Assert.Equal("{\"status\":5,\"joinScriptType\":0}", await client.GetStringAsync($"/Game/PlaceLauncher.ashx?placeId={place}"));
        Assert.Contains("join-error?reason=OutdatedVersion", await client.GetStringAsync("/Game/PlaceLauncher.ashx?placeId=1"));

        var join = await client.GetStringAsync($"/Game/Join.ashx?Cookie={Uri.EscapeDataString(".HBCOOK=" + cookie)}");
        Assert.Contains("game:GetService(\"HttpRbxApiService\"):GetAsync(\"http://www.gameserver.example/game/PlaceLauncher.ashx?request=RequestGameJob", join);
        Assert.Equal("--", await client.GetStringAsync($"/Game/GetClientJoinArgs?placeId={place}"));
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/universes/validate-place-join?originPlaceId={place}&destinationPlaceId={place}")).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync($"/universes/validate-place-join?originPlaceId={place}&destinationPlaceId=1")).StatusCode);
    }

    [Fact]
    public async Task ServiceCallsAnswerAsWritten()
    {
        var port = Random.Shared.Next(10_000, 60_000);
        Rbx2017.Scalar<object>(@"INSERT INTO ""ServerEndpoints"" VALUES ('127.0.0.1', @p)", ("p", port));
        var client = site.GameClient();

        Assert.Contains($"\"127.0.0.1:{port}\"", await client.GetStringAsync("/latency-measurements/get-servers-to-ping"));
        Assert.Equal("<Value Type=\"boolean\">false</Value>", await client.GetStringAsync("/Game/LuaWebService/HandleSocialRequest.ashx?method=IsFriendsWith&playerId=1&groupId=2"));
        Assert.Equal("<Value Type=\"integer\">0</Value>", await client.GetStringAsync("/Game/LuaWebService/HandleSocialRequest.ashx?method=GetGroupRank&playerId=1&groupId=2"));
        Assert.Contains("\"FFlagEnableChatFilter\": \"True\"", await client.GetStringAsync("/Setting/QuietGet/ClientAppSettings/"));
        Assert.Equal("{\"data\":{\"tag\":\"User\",\"filtered\":\"#####\"}}", await client.GetStringAsync("/moderation/v2/filtertext?text=hello"));
        Assert.Equal("{\"ok\":true}", await (await client.PostAsync("/v1.1/Counters/Increment", null)).Content.ReadAsStringAsync());

        var dump = "crash" + Guid.NewGuid().ToString("N");
        var upload = await client.PostAsync($"/Error/Grid.ashx?filename={dump}", new ByteArrayContent("dump bytes"u8.ToArray()));
        Assert.Equal(HttpStatusCode.OK, upload.StatusCode);
        Assert.Equal("dump bytes", File.ReadAllText($"log/{dump}.dmp"));
        File.Delete($"log/{dump}.dmp");
    }

    [Fact]
    public async Task ThumbnailsAnswerTheRowsStoredForThem()
    {
        var place = NewPlace();
        var (id, _, _) = Rbx2017.User();
        Rbx2017.Scalar<object>(@"INSERT INTO ""GameThumbnails"" VALUES (@p, 'http://localhost/p.png')", ("p", place));
        Rbx2017.Scalar<object>(@"INSERT INTO ""AvatarThumbnails"" VALUES (@id, 420, 'http://localhost/big.png'), (@id, 48, 'http://localhost/small.png')", ("id", id));
        var client = site.GameClient();

        var icon = $"{{\"data\":[{{\"place_id\":{place},\"url\":\"http://localhost/p.png\"}}]}}";
        Assert.Equal(icon, await client.GetStringAsync($"/Thumbs/gameicon.ashx?placeId={place}"));
        Assert.Equal(icon, await client.GetStringAsync($"/asset-thumbnail/json?assetId={place}"));
        Assert.Equal($"{{\"data\":[{{\"userId\":{id},\"size\":48,\"url\":\"http://localhost/small.png\"}}]}}",
            await client.GetStringAsync($"/Thumbs/Avatar.ashx?userId={id}&x=48&y=48"));
        Assert.Equal("{\"data\":[]}", await client.GetStringAsync("/Thumbs/gameicon.ashx?placeId=1"));
    }
}
