using System.ComponentModel.DataAnnotations.Schema;

namespace rbx2017.Models;

[Table("Games")]
public class Game
{
    public long place_id { get; set; }
}
