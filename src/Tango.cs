namespace TangoInternal
{
    /// <summary>
    /// Holds the settings that the Tango classes share
    /// </summary>
    public class Tango
    {
        /// <summary>
        /// Compression algorithm and the number of chunks compressed in parallel
        /// </summary>
        public enum CompressionAlgo
        {
            None,
            GZip1,
            LZMA1,
            GZip2,
            LZMA2,
            GZip4,
            LZMA4,
            GZip8,
            LZMA8,
            GZip_All,
            LZMA_All
        }
    }
}
