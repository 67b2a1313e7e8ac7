using System.ComponentModel.DataAnnotations.Schema;

namespace rbx2017.Models;

[Table("Characters")]
public class Character
{
    // JSON: { "assetId": ..., "textureId": ... }
    public string customHead { get; set; } = "{}";
}
