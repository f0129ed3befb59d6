/*
 * Round-trips a 4400-byte repetitive text through Zipper under several algorithms and chunk
 * counts. The tests check the header byte each algorithm writes, the size of the result, and the
 * byte-array and stream overloads. They also check that the header, not the Zipper's own setting,
 * picks the decoder, and that a Zipper with no algorithm refuses to zip. Empty, truncated and
 * invalid input must fail with one exception message.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace TangoInternal.Tests
{
    public class ZipperTests
    {
        /// <summary>
        /// 22 ASCII bytes repeated 200 times gives 4400 bytes.
        /// </summary>
        private static readonly byte[] Data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("Tango zips in chunks. ", 200)));

        [Theory]
        [InlineData(Tango.CompressionAlgo.GZip1, 101)]
        [InlineData(Tango.CompressionAlgo.GZip4, 104)]
        [InlineData(Tango.CompressionAlgo.LZMA1, 1)]
        [InlineData(Tango.CompressionAlgo.LZMA8, 8)]
        public void ZipCompressesUnderItsHeaderAndUnzipRestores(Tango.CompressionAlgo algo, byte header)
        {
            byte[] zipped = new Zipper(algo).Zip(Data);

            Assert.Equal(header, zipped[0]);
            // The bound is 4400 / 4 = 1100 bytes.
            Assert.True(zipped.Length < Data.Length / 4);
            Assert.Equal(Data, new Zipper(algo).Unzip(zipped));
        }

        [Fact]
        public void StreamOverloadsRoundTrip()
        {
            Zipper zipper = new Zipper(Tango.CompressionAlgo.GZip2);
            MemoryStream zipped = new MemoryStream();
            MemoryStream unzipped = new MemoryStream();
            zipper.Zip(new MemoryStream(Data), zipped);
            zipper.Unzip(zipped, unzipped);

            Assert.Equal(Data, unzipped.ToArray());
            Assert.Equal(0L, unzipped.Position);
            Assert.Equal(Data, zipper.Unzip(new MemoryStream(zipper.Zip(new MemoryStream(Data)))));

            MemoryStream rest = new MemoryStream(Data);
            // Zip reads from the stream's current position, so the result lacks the first 2 bytes.
            rest.Position = 2;
            Assert.Equal(Data.Skip(2), zipper.Unzip(new MemoryStream(zipper.Zip(rest))));
            MemoryStream prefixed = new MemoryStream();
            prefixed.WriteByte(0);
            prefixed.Write(new Zipper(Tango.CompressionAlgo.LZMA1).Zip(Data));
            // Unzip starts at the current position, and a GZip2 Zipper decodes this LZMA data
            // because the header selects the algorithm.
            prefixed.Position = 1;
            Assert.Equal(Data, zipper.Unzip(prefixed));
        }

        [Theory]
        [InlineData(Tango.CompressionAlgo.GZip4, Tango.CompressionAlgo.LZMA1)]
        [InlineData(Tango.CompressionAlgo.LZMA4, Tango.CompressionAlgo.GZip1)]
        public void AnyZipperUnzipsEitherAlgorithm(Tango.CompressionAlgo writer, Tango.CompressionAlgo reader)
        {
            Assert.Equal(Data, new Zipper(reader).Unzip(new Zipper(writer).Zip(Data)));
        }

        [Fact]
        public void UnzipLeavesTheZippersOwnAlgorithm()
        {
            Zipper zipper = new Zipper(Tango.CompressionAlgo.GZip1);
            // Unzipping LZMA data must not switch this Zipper away from GZip1.
            zipper.Unzip(new Zipper(Tango.CompressionAlgo.LZMA1).Zip(Data));

            Assert.Equal(Data, new Zipper().Unzip(zipper.Zip(Data)));
        }

        [Theory]
        [InlineData(Tango.CompressionAlgo.GZip8)]
        [InlineData(Tango.CompressionAlgo.LZMA8)]
        public void InputShorterThanItsChunkCountRoundTrips(Tango.CompressionAlgo algo)
        {
            // Three bytes split into 8 chunks leave some chunks empty, and those must still
            // round-trip.
            byte[] input = { 1, 2, 3 };

            Assert.Equal(input, new Zipper().Unzip(new Zipper(algo).Zip(input)));
        }

        [Fact]
        public void ZipWithoutAnAlgorithmIsRefused()
        {
            Zipper zipper = new Zipper();

            // Each Zip overload throws a plain Exception when no algorithm was given.
            Assert.Equal("CompressionAlgo not set", Assert.Throws<Exception>(() => zipper.Zip(Data)).Message);
            Assert.Equal("CompressionAlgo not set", Assert.Throws<Exception>(() => zipper.Zip(new MemoryStream(Data))).Message);
            Assert.Equal("CompressionAlgo not set", Assert.Throws<Exception>(() => zipper.Zip(new MemoryStream(Data), new MemoryStream())).Message);
        }

        [Fact]
        public void UnzipOfEmptyCutOrRejectedDataIsRefused()
        {
            Zipper zipper = new Zipper();
            byte[] chunked = new Zipper(Tango.CompressionAlgo.GZip4).Zip(Data);
            // Dropping the last 10 bytes truncates the final chunk.
            byte[] cut = new byte[chunked.Length - 10];
            Array.Copy(chunked, cut, cut.Length);
            byte[] garbage = { 101, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            byte[] garbageLzma = { 1, 93, 0, 0, 16, 0, 255, 255, 255, 255, 255, 255, 255 };

            // Assert.Throws<Exception> requires exactly System.Exception, so every failure must
            // surface as that type with this message, whatever its cause.
            Assert.Equal("Tango.Unzip", Assert.Throws<Exception>(() => zipper.Unzip(new byte[0])).Message);
            Assert.Equal("Tango.Unzip", Assert.Throws<Exception>(() => zipper.Unzip(new MemoryStream())).Message);
            Assert.Equal("Tango.Unzip", Assert.Throws<Exception>(() => zipper.Unzip(new MemoryStream(), new MemoryStream())).Message);
            Assert.Equal("Tango.Unzip", Assert.Throws<Exception>(() => zipper.Unzip(cut)).Message);
            Assert.Equal("Tango.Unzip", Assert.Throws<Exception>(() => zipper.Unzip(garbage)).Message);
            Assert.Equal("Tango.Unzip", Assert.Throws<Exception>(() => zipper.Unzip(garbageLzma)).Message);
        }
    }
}
