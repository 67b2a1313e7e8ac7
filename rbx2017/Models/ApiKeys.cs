using System.ComponentModel.DataAnnotations.Schema;

namespace rbx2017.Models;

[Table("ApiKeys")]
public class ApiKeys
{
    public string key { get; set; }
}
