/// <summary>
/// How API responses are asked to be compressed; GZip adds "gz=dl" to every request.
/// </summary>
public enum CompressType
{
    GZip,
    Brotli,
}
