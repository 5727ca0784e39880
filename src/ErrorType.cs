/// <summary>
/// Error codes that the client passes to its own dialogs (998 and 999 are the server's).
/// </summary>
public static class ErrorType
{
    public const int InvalidParameter = 400;
}
