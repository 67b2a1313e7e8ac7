namespace net.addr.subspace.rbx4j.models.authentication;

// what GetCurrentUser answers Studio: whether it is logged in, and as whom
public class StudioAuthenticationCheckModel
{
    public bool IsAuthenticated { get; set; }
    public long? UserId { get; set; }

    public static StudioAuthenticationCheckModel NotAuthenticated() => new() { IsAuthenticated = false, UserId = null };
}
