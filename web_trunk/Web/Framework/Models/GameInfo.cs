namespace web_trunk.Web.Framework.Models;

// a game as 004's GameFramework lists it (one row of servers, with its thumbnail, link and player count)
public class GameInfo
{
    public int AgeRecommendation { get; set; }
    public long CreatorId { get; set; }
    public string CreatorName { get; set; }
    public string CreatorType { get; set; }
    public string Description { get; set; }
    public string GameFile { get; set; }
    public int GenreId { get; set; }
    public string GenreName { get; set; }
    public string Name { get; set; }
    public int PlaceId { get; set; }
    public string ThumbnailGameFile { get; set; }
    public long TotalDownVotes { get; set; }
    public long TotalUpVotes { get; set; }
    public long PlaceVisitCount { get; set; }
    public bool IsGame { get; set; }
    public bool HasVerifiedBadge { get; set; }
    public string GameRecommendationType { get; set; }
    public string BuilderImageURL { get; set; }
    public string Created { get; set; }
    public string Icon { get; set; }
    public string Link { get; set; }
    public int MaxPlayers { get; set; }
    public int MinAge { get; set; }
    public string Updated { get; set; }
    public long UserCount { get; set; }
}
