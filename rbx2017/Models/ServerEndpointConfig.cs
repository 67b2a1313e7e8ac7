using System.ComponentModel.DataAnnotations.Schema;

namespace rbx2017.Models;

[Table("ServerEndpoints")]
public class ServerEndpointConfig
{
    public string ip_addr { get; set; }
    public int ep_port { get; set; }
}
