using BestHTTP;

/// <summary>
/// Checks on finished BestHTTP requests.
/// </summary>
public static class HTTPUtil
{
    /// <summary>
    /// True when the request finished with a success status.
    /// </summary>
    public static bool StatusCheck(HTTPRequest request, HTTPResponse response)
    {
        return request.State == HTTPRequestStates.Finished && response != null && response.IsSuccess;
    }

    public static string GetErrorMessage(HTTPResponse response)
    {
        return response == null ? "no response" : response.StatusCode + " " + response.Message;
    }
}
