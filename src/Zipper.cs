/*
 * Compresses byte arrays and memory streams with a GZip or LZMA IZipper chosen at construction,
 * and reverses that with a decoder chosen from the data itself. Every compressed result starts
 * with one header byte equal to the chunk count plus 100 for GZip, so unzip needs no settings from
 * the instance. When more than one chunk is configured, multizip splits the input into that many
 * pieces, compresses them with Parallel.For and stores each with a 4-byte length prefix. unzip
 * reads those prefixes back, decompresses the pieces in parallel and joins them in order. The Zip
 * overloads need a constructor algorithm other than None, while the Unzip overloads work on any
 * instance.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace TangoInternal
{
    public class Zipper
    {
        /// <summary>
        /// Offset added to the header byte for GZip, so headers of 100 and up mean GZip and lower
        /// ones mean LZMA.
        /// </summary>
        private const int ALGOSHIFT = 100;
        private IZipper _zipper;
        private Tango.CompressionAlgo _compressionAlgo;
        /// <summary>
        /// Number of chunks the input is split into; it also forms the low part of the header byte.
        /// It stays 0 for None.
        /// </summary>
        protected int _processors;
        private int _algoShift = 0;

        /// <summary>
        /// Length below which Zip(byte[]) would skip chunking. The constructor resets it to 0, so
        /// that test never holds and only a chunk count of 1 picks singlezip.
        /// </summary>
        private int LOWLIMIT = 102400;

        /// <summary>
        /// Each algorithm value fixes both the codec and the chunk count. For None no codec is
        /// created, and the Zip overloads throw before they would use it.
        /// </summary>
        public Zipper(Tango.CompressionAlgo compressionAlgo = Tango.CompressionAlgo.None)
        {
            _compressionAlgo = compressionAlgo;
            switch (_compressionAlgo)
            {
                case Tango.CompressionAlgo.GZip1:
                    _zipper = new GZip();
                    _processors = 1;
                    _algoShift += ALGOSHIFT;
                    break;
                case Tango.CompressionAlgo.LZMA1:
                    _zipper = new LZMA();
                    _processors = 1;
                    break;
                case Tango.CompressionAlgo.GZip2:
                    _zipper = new GZip();
                    _processors = 2;
                    _algoShift += ALGOSHIFT;
                    break;
                case Tango.CompressionAlgo.LZMA2:
                    _zipper = new LZMA();
                    _processors = 2;
                    break;
                case Tango.CompressionAlgo.GZip4:
                    _zipper = new GZip();
                    _processors = 4;
                    _algoShift += ALGOSHIFT;
                    break;
                case Tango.CompressionAlgo.LZMA4:
                    _zipper = new LZMA();
                    _processors = 4;
                    break;
                case Tango.CompressionAlgo.GZip8:
                    _zipper = new GZip();
                    _processors = 8;
                    _algoShift += ALGOSHIFT;
                    break;
                case Tango.CompressionAlgo.LZMA8:
                    _zipper = new LZMA();
                    _processors = 8;
                    break;
                case Tango.CompressionAlgo.GZip_All:
                    _zipper = new GZip();
                    _processors = Environment.ProcessorCount;
                    // An odd count above 2 is lowered by one, e.g. 6 stays 6 and 7 becomes 6,
                    // while 1 and 2 stay as they are.
                    if (_processors > 2 && (_processors % 2) != 0) _processors--;
                    _algoShift += ALGOSHIFT;
                    break;
                case Tango.CompressionAlgo.LZMA_All:
                    _zipper = new LZMA();
                    _processors = Environment.ProcessorCount;
                    if (_processors > 2 && (_processors % 2) != 0) _processors--;
                    break;
                default:
                    break;
            }
            LOWLIMIT = 0;
        }

        public Tango.CompressionAlgo CompressionAlgo
        {
            get
            {
                return _compressionAlgo;
            }
        }
        /// <summary>
        /// With one chunk the result is the header byte plus one compressed stream; otherwise it is
        /// the chunked layout from multizip.
        /// </summary>
        public byte[] Zip(byte[] input)
        {
            if (_compressionAlgo == Tango.CompressionAlgo.None) throw new Exception("CompressionAlgo not set");
            if (_processors == 1 || input.Length < LOWLIMIT) return singlezip(input);
            else return multizip(input);
        }

        /// <summary>
        /// Any failure in unzip, including an empty array or a bad length prefix, surfaces as an
        /// Exception with the message "Tango.Unzip", with the original exception not attached.
        /// </summary>
        public byte[] Unzip(byte[] input)
        {
            try
            {
                return unzip(input);
            }
            catch (Exception)
            {
                throw new Exception("Tango.Unzip");
            }
        }

        /// <summary>
        /// The compressed bytes go to outstream at its current position, after which outstream is
        /// rewound so the caller can read it from the start.
        /// </summary>
        public void Zip(MemoryStream instream, MemoryStream outstream)
        {
            if (_compressionAlgo == Tango.CompressionAlgo.None) throw new Exception("CompressionAlgo not set");
            if (_processors == 1)
            {
                // Reading starts at the stream's current Position and takes the bytes left there.
                byte[] bytes = new byte[instream.Length - instream.Position];
                instream.Read(bytes, 0, bytes.Length);
                byte[] outer = singlezip(bytes);
                outstream.Write(outer, 0, outer.Length);
            }
            else
            {
                byte[] bytes = new byte[instream.Length - instream.Position];
                instream.Read(bytes, 0, bytes.Length);
                byte[] outer = multizip(bytes);
                outstream.Write(outer, 0, outer.Length);
            }
            outstream.Position = 0L;
        }
        /// <summary>
        /// Decompressed bytes are written at outstream's current position and the stream is then
        /// rewound; errors are reported as in Unzip(byte[]).
        /// </summary>
        public void Unzip(MemoryStream instream, MemoryStream outstream)
        {
            try
            {
                byte[] bytes = new byte[instream.Length - instream.Position];
                instream.Read(bytes, 0, bytes.Length);
                byte[] unz = unzip(bytes);
                outstream.Write(unz, 0, unz.Length);
                outstream.Position = 0L;
            }
            catch (Exception)
            {
                throw new Exception("Tango.Unzip");
            }
        }
        /// <summary>
        /// Takes the bytes from instream's current position to its end; the choice between single
        /// and chunked compression depends only on the chunk count.
        /// </summary>
        public byte[] Zip(MemoryStream instream)
        {
            if (_compressionAlgo == Tango.CompressionAlgo.None) throw new Exception("CompressionAlgo not set");

            byte[] bytes = new byte[instream.Length - instream.Position];
            instream.Read(bytes, 0, bytes.Length);
            if (_processors == 1) return singlezip(bytes);
            else return multizip(bytes);
        }
        /// <summary>
        /// Reads the rest of instream from its current position and returns the decoded bytes,
        /// reporting any failure as "Tango.Unzip".
        /// </summary>
        public byte[] Unzip(MemoryStream instream)
        {
            try
            {
                byte[] bytes = new byte[instream.Length - instream.Position];
                instream.Read(bytes, 0, bytes.Length);
                return unzip(bytes);
            }
            catch (Exception)
            {
                throw new Exception("Tango.Unzip");
            }
        }


        /// <summary>
        /// Compresses the whole input as one stream and prepends the header byte; for GZip1 that
        /// byte is 101, for LZMA1 it is 1.
        /// </summary>
        private byte[] singlezip(byte[] input)
        {
            byte[] outer;
            using (MemoryStream instream = new MemoryStream(input))
            using (MemoryStream outstream = new MemoryStream())
            {
                _zipper.Zip(instream, outstream);
                byte[] bytes = outstream.ToArray();
                outer = new byte[bytes.Length + 1];
                outer[0] = (byte)(_processors + _algoShift);
                Buffer.BlockCopy(bytes, 0, outer, 1, bytes.Length);
            }
            return outer;
        }

        /// <summary>
        /// The first chunks each get input.Length / _processors bytes and the last one gets that
        /// plus the remainder, e.g. 10 bytes over 4 chunks gives 2, 2, 2 and 4. The output layout
        /// is the header byte, then for each chunk a 4-byte length followed by its compressed
        /// bytes.
        /// </summary>
        private byte[] multizip(byte[] input)
        {
            int chunkSize = input.Length / _processors;
            int remainder = input.Length % _processors;
            int lastChunkSize = chunkSize + remainder;
            byte[] outer;
            byte[] bytes;
            using (MemoryStream instreamS = new MemoryStream(input))
            {
                MemoryStream[] inputs = new MemoryStream[_processors];
                MemoryStream[] outputs = new MemoryStream[_processors];
                for (int i = 0; i < _processors - 1; i++)
                {
                    bytes = new byte[chunkSize];
                    instreamS.Read(bytes, 0, chunkSize);
                    inputs[i] = new MemoryStream(bytes);
                    outputs[i] = new MemoryStream();
                }
                bytes = new byte[lastChunkSize];
                instreamS.Read(bytes, 0, lastChunkSize);
                inputs[_processors - 1] = new MemoryStream(bytes);
                outputs[_processors - 1] = new MemoryStream();

                // All chunks go through the same _zipper instance, each with its own input and
                // output stream.
                Parallel.For(0, _processors, (i) =>
                {
                    _zipper.Zip(inputs[i], outputs[i]);
                });
                MemoryStream outt = new MemoryStream();
                // Chunks are written in input order, each with a 4-byte length in BitConverter
                // byte order. unzip relies on that order and byte order to concatenate the chunks
                // back into the original.
                for (int i = 0; i < _processors - 1; i++)
                {
                    bytes = outputs[i].ToArray();
                    outt.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                    outt.Write(bytes, 0, bytes.Length);
                }
                bytes = outputs[_processors - 1].ToArray();
                // The last chunk also gets a length prefix, because unzip reads a prefix for every
                // chunk.
                outt.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                outt.Write(bytes, 0, bytes.Length);

                byte[] bytes2 = outt.ToArray();
                outer = new byte[bytes2.Length + 1];
                // The header holds the chunk count plus the GZip offset, e.g. 104 for GZip4 and 8
                // for LZMA8; unzip derives the chunk count from this byte alone.
                outer[0] = (byte)(_processors + _algoShift);
                Buffer.BlockCopy(bytes2, 0, outer, 1, bytes2.Length);
                for (int i = 0; i < _processors; i++)
                {
                    inputs[i].Close(); inputs[i] = null;
                    outputs[i].Close(); outputs[i] = null;
                }
            }
            return outer;

        }

        /// <summary>
        /// The codec and chunk count come from the header byte, not from this instance's settings,
        /// so data made with any algorithm can be decoded here. An empty input fails at the header
        /// read.
        /// </summary>
        private byte[] unzip(byte[] input)
        {
            int chunks;
            IZipper zipper;
            int zippertype = input[0];
            if (input[0] >= ALGOSHIFT)
            {
                zipper = new GZip();
                chunks = zippertype - ALGOSHIFT;
            }
            else
            {
                zipper = new LZMA();
                chunks = zippertype;
            }
            byte[] inner = new byte[input.Length - 1];
            Buffer.BlockCopy(input, 1, inner, 0, inner.Length);
            byte[] outer;
            using (MemoryStream outstream = new MemoryStream())
            using (MemoryStream instream = new MemoryStream(inner))
            {
                // A count of 1 means the rest is one raw compressed stream with no length prefix,
                // as singlezip writes it.
                if (chunks == 1)
                {
                    zipper.Unzip(instream, outstream);
                    outer = outstream.ToArray();
                }
                else
                {
                    byte[] bytes = new byte[4];
                    MemoryStream[] inputs = new MemoryStream[chunks];
                    MemoryStream[] outputs = new MemoryStream[chunks];
                    // Every prefix is checked before its chunk is copied: a short read of the 4
                    // bytes, a negative length or a length longer than the bytes left throws. A
                    // header giving zero chunks skips this loop and yields an empty result.
                    for (int i = 0; i < chunks; i++)
                    {
                        if (instream.Read(bytes, 0, 4) != 4) throw new Exception("Tango.Unzip");
                        int l = BitConverter.ToInt32(bytes, 0);
                        if (l < 0 || l > instream.Length - instream.Position) throw new Exception("Tango.Unzip");
                        inner = new byte[l];
                        instream.Read(inner, 0, l);
                        inputs[i] = new MemoryStream(inner);
                        outputs[i] = new MemoryStream();
                    }
                    // Chunks decode independently, each into its own output stream.
                    Parallel.For(0, chunks, (i) =>
                    {
                        zipper.Unzip(inputs[i], outputs[i]);
                    });

                    // Outputs are appended in chunk order, which restores the original byte order
                    // because multizip split the input sequentially.
                    for (int i = 0; i < chunks; i++)
                    {
                        inner = outputs[i].ToArray();
                        outstream.Write(inner, 0, inner.Length);
                    }
                    for (int i = 0; i < chunks; i++)
                    {
                        inputs[i].Close(); inputs[i] = null;
                        outputs[i].Close(); outputs[i] = null;
                    }
                }
                outer = outstream.ToArray();
            }
            return outer;
        }
    }
}
