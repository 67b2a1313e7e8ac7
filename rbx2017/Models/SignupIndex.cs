using System.ComponentModel.DataAnnotations.Schema;

namespace rbx2017.Models;

[Table("Users")]
public class SignupIndex
{
    public string username { get; set; }
}
