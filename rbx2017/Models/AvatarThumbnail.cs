using System.ComponentModel.DataAnnotations.Schema;

namespace rbx2017.Models;

[Table("AvatarThumbnails")]
public class AvatarThumbnail
{
    public long userId { get; set; }
    public int size { get; set; }
    public string url { get; set; }
}
