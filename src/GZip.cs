/*
 * Runs GZipStream over the caller's streams in one copy each way; leaveOpen true keeps the
 * caller's stream usable, and disposing the compressor writes the final gzip block.
 */
using System.IO;
using System.IO.Compression;

namespace TangoInternal
{
    /// <summary>
    /// GZip compression through System.IO.Compression.GZipStream
    /// </summary>
    public class GZip : IZipper
    {
        public void Zip(Stream instream, Stream outstream)
        {
            using (GZipStream gzip = new GZipStream(outstream, CompressionMode.Compress, true))
            {
                instream.CopyTo(gzip);
            }
        }

        public void Unzip(Stream instream, Stream outstream)
        {
            using (GZipStream gzip = new GZipStream(instream, CompressionMode.Decompress, true))
            {
                gzip.CopyTo(outstream);
            }
        }
    }
}
