using System.ComponentModel.DataAnnotations.Schema;

namespace rbx2017.Models;

[Table("GameThumbnails")]
public class GameThumbnail
{
    public long place_id { get; set; }
    public string url { get; set; }
}
