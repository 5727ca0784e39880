namespace Unity.IO.Compression
{
    // Summary:
    //     Specifies whether to compress or decompress the underlying stream.
    public enum CompressionMode
    {
        // Summary:
        //     Decompress the underlying stream.
        Decompress = 0,
        //
        // Summary:
        //     Compress the underlying stream.
        Compress = 1,
    }
}
