namespace web_trunk.Web.Framework.Website;

public class ApiResponse<T>
{
    public bool Success { get; set; }
    public T Data { get; set; }

    public ApiResponse(T data, bool success = true)
    {
        Data = data;
        Success = success;
    }
}
