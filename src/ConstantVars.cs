/// <summary>
/// Prefix placed before a request's full URL when CORS routing is on.
/// </summary>
public static class ConstantVars
{
    public static string CORS_URL = "https://cors.velverex.studio/";
}
