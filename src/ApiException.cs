using System;

/// <summary>
/// An error the API answered with. The message starts with the error code in the same form as
/// ObservableClient's network error text, so handlers can find 998 and 999 in it.
/// </summary>
public class ApiException : Exception
{
    public ResponseBase.ErrorModel error;

    public ApiException(ResponseBase.ErrorModel error)
        : base(string.Format("エラーコード：{0}\n\n{1}", error.Code, error.Message))
    {
        this.error = error;
    }
}
