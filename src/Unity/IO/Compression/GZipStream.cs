using System.IO;

namespace Unity.IO.Compression
{
    /// <summary>
    /// GZip stream handed to System.IO.Compression, whose CompressionMode has the same values.
    /// </summary>
    public class GZipStream : System.IO.Compression.GZipStream
    {
        public GZipStream(Stream stream, CompressionMode mode)
            : base(stream, (System.IO.Compression.CompressionMode)mode)
        {
        }
    }
}
