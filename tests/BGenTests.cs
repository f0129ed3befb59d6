/*
 * Checks BGen as the tests see it: equal inputs give an equal stream, successive calls continue
 * it, Reset restarts it, salt and distribution key change it, and with several processors one call
 * interleaves the per-state output.
 */
using System.Linq;
using System.Text;
using Xunit;

namespace TangoInternal.Tests
{
    public class BGenTests
    {
        /// <summary>
        /// Each call advances the generator, so two Takes on one instance return consecutive parts
        /// of its stream.
        /// </summary>
        private static byte[] Take(BGen generator, int count)
        {
            byte[] output = new byte[count];
            generator.Generate(output);
            return output;
        }

        [Fact]
        public void SameInputsGiveTheSameStreamAndEachCallContinuesIt()
        {
            BGen generator = new BGen("key", "salt", "distr", 1);
            byte[] first = Take(generator, 64);
            byte[] second = Take(generator, 64);
            // The byte-array constructor, fed the UTF-8 bytes of the same strings, is expected to
            // match the string constructor.
            BGen twin = new BGen(Encoding.UTF8.GetBytes("key"), Encoding.UTF8.GetBytes("salt"), Encoding.UTF8.GetBytes("distr"), 1);

            Assert.Equal(first, Take(twin, 64));
            Assert.Equal(second, Take(twin, 64));
            Assert.NotEqual(first, second);
        }

        [Fact]
        public void ResetStartsTheStreamAgain()
        {
            BGen generator = new BGen("key", "", "", 1);
            byte[] first = Take(generator, 300);
            // Advancing past the first 300 bytes means Reset must undo more than one call.
            Take(generator, 50);
            generator.Reset();

            Assert.Equal(first, Take(generator, 300));
        }

        [Fact]
        public void ParallelCallJoinsEachStateInOrder()
        {
            // With 2 processors a 1000-byte call takes 384 bytes from state 0, 384 from state 1,
            // and the last 232 from state 0 again; calls of at most 256 bytes use state 0 alone.
            byte[] parallel = Take(new BGen("key", "", "", 2), 1000);
            // A second generator with the same inputs, read only in calls of 256 bytes or fewer,
            // so it yields state 0's stream alone.
            BGen single = new BGen("key", "", "", 2);
            byte[] state0 = Take(single, 256).Concat(Take(single, 128)).ToArray();
            byte[] state0Next = Take(single, 232);

            Assert.Equal(state0, parallel.Take(384));
            // State 1's block must differ from state 0's, so the states do not share a stream.
            Assert.NotEqual(state0, parallel.Skip(384).Take(384));
            Assert.Equal(state0Next, parallel.Skip(768));
        }

        [Fact]
        public void SaltAndDistributionKeyChangeTheStream()
        {
            byte[] plain = Take(new BGen("key", "", "", 1), 64);

            Assert.NotEqual(plain, Take(new BGen("key", "salt", "", 1), 64));
            Assert.NotEqual(plain, Take(new BGen("key", "", "distr", 1), 64));
        }
    }
}
