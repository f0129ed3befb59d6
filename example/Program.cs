/*
 * Compresses a file with the algorithm named on the command line, prints the input and zipped
 * sizes and the first zipped byte, and checks that a Zipper built with no algorithm restores the
 * input. It then keys a BGen with the third argument, prints 32 bytes, resets it and prints 32
 * more. Any exception prints its message and returns exit code 1.
 */
using System;
using System.IO;
using System.Linq;

namespace TangoInternal.Example
{
    /// <summary>
    /// Zips a file with the named algorithm and unzips it again, then prints a keyed byte stream before and after a reset
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // Contains compares names exactly and is case-sensitive, so Enum.Parse below only ever
            // receives an exact member name.
            if (args.Length < 3 || !Enum.GetNames<Tango.CompressionAlgo>().Contains(args[0]))
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <GZip1|GZip2|GZip4|GZip8|GZip_All|LZMA1|LZMA2|LZMA4|LZMA8|LZMA_All> <file> <key>");
                return 1;
            }
            try
            {
                byte[] input = File.ReadAllBytes(args[1]);
                byte[] zipped = new Zipper(Enum.Parse<Tango.CompressionAlgo>(args[0])).Zip(input);
                Console.WriteLine("input {0} bytes, zipped {1} bytes, header byte {2}", input.Length, zipped.Length, zipped[0]);
                // A Zipper with no algorithm can still unzip, as the tests show for every
                // algorithm.
                Console.WriteLine("unzipped equals input: {0}", new Zipper().Unzip(zipped).SequenceEqual(input));

                BGen generator = new BGen(args[2], "", "", 1);
                byte[] bytes = new byte[32];
                generator.Generate(bytes);
                Console.WriteLine(Convert.ToHexString(bytes));
                // After Reset the second hex line should repeat the first.
                generator.Reset();
                generator.Generate(bytes);
                Console.WriteLine(Convert.ToHexString(bytes));
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            return 0;
        }
    }
}
