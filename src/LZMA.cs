using System.IO;
using SharpCompress.Compressors.LZMA;

namespace TangoInternal
{
    /// <summary>
    /// LZMA compression through SharpCompress's LzmaStream; the output starts with the 5 property
    /// bytes that the decoder needs, and the data ends with the end marker, so an empty input
    /// round-trips
    /// </summary>
    public class LZMA : IZipper
    {
        private const int PROPERTIES = 5;

        public void Zip(Stream instream, Stream outstream)
        {
            using (LzmaStream lzma = new LzmaStream(new LzmaEncoderProperties(true), false, outstream))
            {
                outstream.Write(lzma.Properties, 0, PROPERTIES);
                instream.CopyTo(lzma);
            }
        }

        public void Unzip(Stream instream, Stream outstream)
        {
            byte[] properties = new byte[PROPERTIES];
            instream.ReadExactly(properties, 0, PROPERTIES);
            using (LzmaStream lzma = new LzmaStream(properties, instream, instream.Length - instream.Position, -1))
            {
                lzma.CopyTo(outstream);
            }
        }
    }
}
