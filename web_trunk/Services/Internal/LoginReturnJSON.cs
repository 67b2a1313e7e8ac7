namespace web_trunk.Services.Internal;

public record LoginReturnJSON(bool Success, string ReturnUrl);
