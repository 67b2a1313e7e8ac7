namespace rbx2017.PageModels;

public record struct LoginRequest(string username, string password, long id);
