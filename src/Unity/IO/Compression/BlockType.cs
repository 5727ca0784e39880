/*
 * Codes the three kinds of block a compressed stream may contain.
 */
namespace Unity.IO.Compression
{
    internal enum BlockType
    {
        /// <summary>
        /// The values 0, 1 and 2 match Deflate's block type field: stored, fixed Huffman and
        /// dynamic Huffman.
        /// </summary>
        Uncompressed = 0,
        Static = 1,
        Dynamic = 2
    }
}
