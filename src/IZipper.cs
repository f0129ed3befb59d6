using System.IO;

namespace TangoInternal
{
    /// <summary>
    /// A compressor that Zipper runs on each chunk
    /// </summary>
    public interface IZipper
    {
        /// <summary>
        /// Compress the input stream into the output stream
        /// </summary>
        void Zip(Stream instream, Stream outstream);
        /// <summary>
        /// Decompress the input stream into the output stream
        /// </summary>
        void Unzip(Stream instream, Stream outstream);
    }
}
