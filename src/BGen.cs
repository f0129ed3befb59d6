/*
 * Derives a repeatable pseudo-random byte stream from a key, an optional salt and an optional
 * distribution key. Initialization builds one sixteen-word state per worker from fixed constants,
 * the salt and distribution sums and a per-worker rotation. It then fills the 384-byte rotation
 * table S by running the permutation, absorbs the key block by block through the shared message
 * buffer M, the counters and the final-block values, and saves the resulting states as bases.
 * Generate repeatedly permutes a state and emits its 128 bytes, splitting large requests across
 * the states in parallel, and Reset restores the saved bases so the same sequence can be produced
 * again.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace TangoInternal
{
    /// <summary>
    /// The Base Generator provides a class to produce translations that can be decoded by the upper distribution layer of Tango
    /// </summary>
    public class BGen
    {
        /// <summary>
        /// Initialization vectors 0-15
        /// </summary>
        private const ulong IV0 = 9111111111111111111UL,
                              IV1 = 8222222222222222222UL,
                              IV2 = 7333333333333333333UL,
                              IV3 = 6444444444444444444UL,
                              IV4 = 5555555555555555555UL,
                              IV5 = 4666666666666666666UL,
                              IV6 = 3777777777777777777UL,
                              IV7 = 2888888888888888888UL,
                              IV8 = 1999999999999999999UL,
                              IV9 = 1111111111111111111UL,
                              IV10 = 2222222222222222222UL,
                              IV11 = 3333333333333333333UL,
                              IV12 = 4444444444444444444UL,
                              IV13 = 5555555555555555555UL,
                              IV14 = 6666666666666666666UL,
                              IV15 = 7777777777777777777UL;
        /// <summary>
        /// Counter variables
        /// </summary>
        private ulong Counter0 = 0UL, Counter1 = 0UL, F0 = 0UL, F1 = 0UL;
        /// <summary>
        /// Final-block blinder
        /// </summary>
        private const ulong FNL0 = 0x075BCD15UL, FNL1 = 0x3ADE68B1UL;
        /// <summary>
        /// Data blocksize in bytes
        /// </summary>
        private const int BLOCK = 128;
        /// <summary>
        /// Number of rotation values used by one permutation
        /// </summary>
        private const int SHIFTS = 384;
        /// <summary>
        /// Number of 64bit words in a state
        /// </summary>
        private const int STATEBLOCK = 16;
        /// <summary>
        /// Number of threads to use for translation
        /// </summary>
        private int _processors;
        /// <summary>
        /// Processing thread instances
        /// </summary>
        private ulong[][] states;
        /// <summary>
        /// Base state
        /// </summary>
        protected ulong[][] stateBases;
        /// <summary>
        /// Message block
        /// </summary>
        private ulong[] M;
        /// <summary>
        /// Rotation distribution array
        /// </summary>
        private byte[] S;

        /// <summary>
        /// Initialize this class with a user key, and optional processor count setting, for use with string values
        /// </summary>
        /// 
        /// <param name="key">The seed string value key</param>
        /// <param name="salt">The salt string value</param>
        /// <param name="distr">The RNG state distribution key. Use this to encrypt outside of Tango.</param>
        /// <param name="processors">Using the number of available processor cores in the execution environment</param>
        public BGen(string key, string salt = "", string distr = "", int processors = 0)
        {
            // Each string becomes its UTF-8 bytes; an empty salt or distr string becomes a
            // zero-length array, which initialize skips exactly as it skips a null array.
            initialize(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(salt), Encoding.UTF8.GetBytes(distr), processors);
        }
        /// <summary>
        /// Initialize this class with a user key, and optional processor count setting, for use with a byte arrays
        /// </summary>
        /// 
        /// <param name="key">The byte array seed key</param>
        /// <param name="salt">The salt byte array</param>
        /// <param name="distr">The RNG state distribution key</param>
        /// <param name="processors">Using the number of available processor cores in the execution environment</param>
        public BGen(byte[] key, byte[] salt, byte[] distr = null, int processors = 0)
        {
            // The arrays are passed straight through; salt and distr may be null or empty, in
            // which case their sums are left out of the starting state. A processors value of 0
            // selects Environment.ProcessorCount, and the chosen count also shapes the starting
            // state, so the same key gives different output under different counts.
            initialize(key, salt, distr, processors);
        }

        /// <summary>
        /// Reset the internal states
        /// </summary>
        public void Reset()
        {
            // Copies each saved 128-byte base back over its working state. Generate only reads M,
            // S, the counters and the final-block values, so after Reset the same sequence of
            // request sizes reproduces the bytes produced after construction.
            for (int i = 0; i < _processors; i++)
                Buffer.BlockCopy(stateBases[i], 0, states[i], 0, BLOCK);
        }

        /// <summary>
        /// Generate a pseudo-random sequence of bytes;<para/> 
        /// the array dimension is used to produce the output length;<para/> 
        /// the state of the generator is preserved between calls
        /// </summary>
        /// 
        /// <param name="output">The output array assigned buffer size determines how many bytes are generated</param>
        public void Generate(byte[] output)
        {
            // Small requests, or a single worker, use state 0 alone. The parallel path runs only
            // when the output exceeds BLOCK bytes per worker, which guarantees each part is at
            // least one whole block; with 4 workers a 512-byte request stays serial and a 513-byte
            // one goes parallel.
            if (_processors == 1 || !(output.Length > BLOCK * _processors))
            {
                // State 0 advances once per started 128-byte block, and once even for an empty
                // array.
                generate(0, output);
            }
            else
            {
                int outputSize = output.Length;
                // Splits the output evenly, then rounds each part down to a multiple of BLOCK so
                // every worker emits whole blocks. Example with 4 workers and 1000 bytes: 1000 / 4
                // = 250, rounded down to 128, so the four parts cover 512 bytes.
                int partSize = outputSize / _processors;
                if (partSize % BLOCK != 0)
                    partSize -= partSize % BLOCK;
                // Bytes the equal parts leave uncovered; continuing the example, 1000 % 512 = 488
                // bytes remain for the tail. With 4096 bytes and 4 workers each part is 1024 bytes
                // and this is 0, so no tail is generated.
                int last = outputSize % (partSize * _processors);
                // Each worker writes into its own buffer, so the tasks never share a destination
                // array while generating.
                byte[][] buf = new byte[_processors][];
                for (int i = 0; i < _processors; i++)
                    buf[i] = new byte[partSize];
                // Task i advances only states[i]; Transform reads the shared M, S, counters and
                // final-block fields without writing them, so the only shared writes are the
                // copies into disjoint ranges of output.
                Parallel.For(0, _processors, i =>
                {
                    generate(i, buf[i]);
                    // Part i lands at i * partSize, so the output order follows the worker index,
                    // not the order in which the tasks finish.
                    Buffer.BlockCopy(buf[i], 0, output, i * partSize, partSize);
                });
                // The tail is drawn from state 0 after its parallel part, so state 0 advances
                // further than the other states in this call. Continuing the example, the 488-byte
                // tail costs four more Transforms of state 0 and is copied to offset 512.
                if (last != 0)
                {
                    byte[] tail = new byte[last];
                    generate(0, tail);
                    Buffer.BlockCopy(tail, 0, output, outputSize - last, last);
                }
            }
        }
        /// <summary>
        /// Generate a pseudo-random sequence of bytes;<para/> 
        /// the array dimension is used to produce the output length;<para/> 
        /// the state of the generator is preserved between calls
        /// </summary>
        /// 
        /// <param name="N">The processor thread instance selector</param>
        /// <param name="output">The output array assigned buffer size determines how many bytes are generated</param>
        private void generate(int N, byte[] output)
        {
            // Emits consecutive 128-byte snapshots of state N, transforming before each copy, so
            // no byte comes straight from the stored state without a fresh permutation.
            int outputSize = output.Length;
            // A request of at most one block costs one Transform and copies only its first
            // outputSize bytes; a zero-length array still advances the state once.
            if (outputSize <= BLOCK)
            {
                Transform(N);
                // Buffer.BlockCopy copies the state words in the platform's native byte order; the
                // bytes emitted are the state itself, which is also the input of the next
                // Transform.
                Buffer.BlockCopy(states[N], 0, output, 0, outputSize);
            }
            else
            {
                // end marks where the final, possibly short, block is handled separately. Example:
                // 300 bytes give end 172; the loop writes blocks at 0 and 128 and stops at offset
                // 256, and the last Transform supplies 44 bytes. For exactly 256 bytes the loop
                // writes one block and the final step writes a full second one.
                int end = outputSize - BLOCK,
                    outputOffset = 0;
                do
                {
                    Transform(N);
                    Buffer.BlockCopy(states[N], 0, output, outputOffset, BLOCK);
                    outputOffset += BLOCK;
                } while (outputOffset < end);
                Transform(N);
                // The last copy is between 1 and 128 bytes, because the loop stops with
                // outputOffset at or past outputSize - BLOCK but still below outputSize.
                Buffer.BlockCopy(states[N], 0, output, outputOffset, outputSize - outputOffset);
            }
        }

        /// <summary>
        /// Initialize the instance
        /// </summary>
        /// 
        /// <param name="key">The seed key</param>
        /// <param name="salt">The salt value</param>
        /// <param name="distr">The internal state distributor</param>
        /// <param name="processors">The number of processors to use</param>
        private void initialize(byte[] key, byte[] salt, byte[] distr, int processors)
        {
            // Zero selects the machine's processor count; any other value is used as given and
            // sets how many independent states exist.
            _processors = processors == 0 ? Environment.ProcessorCount : processors;

            // One working state and one saved base per worker, each STATEBLOCK words, which is 128
            // bytes and matches the BLOCK byte count used by the copies elsewhere.
            states = new ulong[_processors][];
            stateBases = new ulong[_processors][];
            for (int i = 0; i < _processors; i++)
            {
                states[i] = new ulong[STATEBLOCK];
                stateBases[i] = new ulong[STATEBLOCK];
            }
            // M is the single message buffer shared by all states; it stays all zeros until core
            // copies key bytes into it.
            M = new ulong[STATEBLOCK];

            // The worker count is folded into the first state word, so changing the count changes
            // every stream. Example: 4 workers and no salt give begin = 4, and word 0 starts from
            // IV0 ^ 4.
            ulong begin = (ulong)_processors;
            // The salt is reduced to one 64-bit word and added to the count, wrapping on overflow.
            if (salt != null && salt.Length > 0)
                begin += compress(salt);
            ulong subDiff = 0UL;
            // The distribution key is reduced the same way; when it is absent subDiff stays 0, so
            // word 1 starts from IV1 alone before the rotation.
            if (distr != null && distr.Length > 0)
                subDiff += compress(distr);

            for (int i = 0; i < _processors; i++)
            {
                states[i] = new ulong[STATEBLOCK];

                // set the RNG state to the initialization vectors
                states[i][0] = RL(IV0 ^ begin, i + _processors);
                // Only words 0 and 1 carry the salt and distribution values; all sixteen words are
                // rotated left by i + _processors bits, which is what makes the workers' starting
                // states differ. Example: with 4 workers state 0 rotates by 4 bits and state 3 by
                // 7.
                states[i][1] = RL(IV1 ^ subDiff, i + _processors);
                states[i][2] = RL(IV2, i + _processors);
                states[i][3] = RL(IV3, i + _processors);
                states[i][4] = RL(IV4, i + _processors);
                states[i][5] = RL(IV5, i + _processors);
                states[i][6] = RL(IV6, i + _processors);
                states[i][7] = RL(IV7, i + _processors);
                states[i][8] = RL(IV8, i + _processors);
                states[i][9] = RL(IV9, i + _processors);
                states[i][10] = RL(IV10, i + _processors);
                states[i][11] = RL(IV11, i + _processors);
                states[i][12] = RL(IV12, i + _processors);
                states[i][13] = RL(IV13, i + _processors);
                states[i][14] = RL(IV14, i + _processors);
                states[i][15] = RL(IV15, i + _processors);

                // A new zeroed base array; it is filled from the keyed state at the end of this
                // method.
                stateBases[i] = new ulong[STATEBLOCK];
            }

            // set the rotation distribution array
            S = new byte[SHIFTS];
            // S starts with the first key bytes, up to 384, followed by zeros after a shorter key;
            // these bytes are the rotation amounts for the first Transform below.
            Buffer.BlockCopy(key, 0, S, 0, Math.Min(key.Length, SHIFTS));
            // generate overwrites S with state 0 output while reading it: each of its three
            // Transforms reads S as it stands, so the second and third blocks are produced with
            // rotation amounts partly replaced by earlier output. M and the counters are still
            // zero here, only state 0 advances, and S keeps this content for the rest of the
            // instance.
            generate(0, S);
            // The key is absorbed after S is fixed, so it shapes both the rotation amounts and,
            // through M, the state words.
            core(key);

            // Saves the keyed states as the bases Reset copies back; from here on the counters and
            // final-block values stay as core left them.
            for (int i = 0; i < _processors; i++)
                Buffer.BlockCopy(states[i], 0, stateBases[i], 0, BLOCK);
        }

        /// <summary>
        /// Main scheme
        /// </summary>
        /// <param name="array">Bytes to translate</param>
        private void core(byte[] array)
        {
            // Absorbs the array one 128-byte block per Transform, placing each block in M and
            // spreading consecutive blocks over the workers' states in turn.
            int size = array.Length;
            // A key of at most 128 bytes is copied into the front of M; the rest of M keeps its
            // earlier content, which at this point is zeros. The counter grows by BLOCK rather
            // than by the byte count, so a 5-byte key and a 128-byte key both end with Counter0 =
            // 128 and Counter1 = 1.
            if (size <= BLOCK)
            {
                Buffer.BlockCopy(array, 0, M, 0, size);
                counterIncrement(BLOCK);
                // The final-block values are set before the last Transform, so that call and every
                // later one mixes them into state words 14 and 15.
                setLastBlock();
                // A short key is absorbed by state 0 only; the other states keep their rotated
                // starting words.
                Transform(0);
            }
            else
            {
                // Full blocks are absorbed while more than one block remains; the last block, full
                // or partial, is handled after the loop so it can be flagged.
                int end = size - BLOCK;
                int offset = 0;
                // ss picks the state: block k goes to state k % _processors, so with 4 workers
                // blocks 0 to 3 go to states 0 to 3 and block 4 returns to state 0.
                int ss = 0;
                do
                {
                    Buffer.BlockCopy(array, offset, M, 0, BLOCK);
                    // Counter0 grows by the block's starting offset, not its length, and Counter1
                    // counts blocks. Example for a 300-byte key: the blocks at 0 and 128 leave the
                    // counters at 128 and 2, and the final block at 256 makes them 384 and 3.
                    counterIncrement((ulong)offset);
                    Transform(ss++ % _processors);
                    offset = offset + BLOCK;
                } while (offset < end);
                // Only the remaining bytes are copied; when fewer than 128 remain, the rest of M
                // still holds bytes of the previous block.
                Buffer.BlockCopy(array, offset, M, 0, size - offset);
                counterIncrement((ulong)offset);
                setLastBlock();
                // The flagged final block goes to the next state in turn, which is not necessarily
                // state 0.
                Transform(ss++ % _processors);
            }
        }

        /// <summary>
        /// Marks the final block
        /// </summary>
        private void setLastBlock()
        {
            // Neither word is cleared again, so every Transform after the last absorbed block,
            // including all output generation, mixes them in.
            F0 = FNL0;
            F1 = FNL1;
        }

        /// <summary>
        /// Advances the two counters Transform mixes into state words 12 and 13: Counter0 by the
        /// given amount, wrapping in the default unchecked context, and Counter1 by one per call.
        /// </summary>
        private void counterIncrement(ulong inc)
        {
            Counter0 += inc;
            Counter1++;
        }

        /// <summary>
        /// Permutation function;<para/>Uses twelve column and diagonal rounds with a message schedule like the BLAKE2b compression function, the rotation amounts are taken from the distribution array
        /// </summary>
        private void Transform(int N)
        {
            // Loads the sixteen message words, read from M's bytes in native byte order, and the
            // sixteen words of state N into locals; the mixed locals are folded back into state N,
            // the only array this method writes, which is why calls on different N can run
            // concurrently.
            ulong V1 = M[0];
            ulong V2 = M[1];
            ulong V3 = M[2];
            ulong V4 = M[3];
            ulong V5 = M[4];
            ulong V6 = M[5];
            ulong V7 = M[6];
            ulong V8 = M[7];
            ulong V9 = M[8];
            ulong V10 = M[9];
            ulong V11 = M[10];
            ulong V12 = M[11];
            ulong V13 = M[12];
            ulong V14 = M[13];
            ulong V15 = M[14];
            ulong V16 = M[15];
            ulong X1 = states[N][0];
            ulong X2 = states[N][1];
            ulong X3 = states[N][2];
            ulong X4 = states[N][3];
            ulong X5 = states[N][4];
            ulong X6 = states[N][5];
            ulong X7 = states[N][6];
            ulong X8 = states[N][7];
            ulong X9 = states[N][8];
            ulong X10 = states[N][9];
            ulong X11 = states[N][10];
            ulong X12 = states[N][11];
            // Words 12 to 15 are blinded with the block counters and the final-block values, so
            // the same state and message give different results at different block positions and
            // after the last block.
            ulong X13 = states[N][12] ^ Counter0;
            ulong X14 = states[N][13] ^ Counter1;
            ulong X15 = states[N][14] ^ F0;
            ulong X16 = states[N][15] ^ F1;
            // sh walks through S exactly once: each of the twelve rounds performs 32 rotations,
            // and 12 × 32 = 384 = SHIFTS, so adding rounds or rotations would read past the end of
            // S.
            int sh = 0;
            ulong t;

            // The main diffusion function used inside the block encoder; operations are rotational translations (circular bit-shifts)
            // round 1
            X1 += X5 + V1;
            // Each half step works on four words (a, b, c, d) = (X1, X5, X9, X13): a += b +
            // message word, d ^= a then rotate right, c += d, b ^= c then rotate right; the second
            // half repeats this with the next message word. Round 1 takes its 32 rotation amounts
            // from S[0] to S[31], one new byte per rotation.
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);
            // Second half of the same step, taking the next scheduled message word.
            X1 += X5 + V2;
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);

            // Column step on (X2, X6, X10, X14), using message words 3 and 4 in this round.
            X2 += X6 + V3;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);
            X2 += X6 + V4;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);

            // Column step on (X3, X7, X11, X15).
            X3 += X7 + V5;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);
            X3 += X7 + V6;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);

            // Column step on (X4, X8, X12, X16); after the four column steps every state word has
            // been mixed once.
            X4 += X8 + V7;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);
            X4 += X8 + V8;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);

            // Diagonal steps start here: (X1, X6, X11, X16), then (X2, X7, X12, X13), (X3, X8, X9,
            // X14) and (X4, X5, X10, X15), so words from different columns are mixed together.
            X1 += X6 + V9;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);
            X1 += X6 + V10;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);

            X2 += X7 + V11;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);
            X2 += X7 + V12;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);

            X3 += X8 + V13;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);
            X3 += X8 + V14;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);

            X4 += X5 + V15;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);
            X4 += X5 + V16;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);

            // round 2
            X1 += X5 + V15;
            // Round 2 repeats the same column and diagonal groups with rotation bytes S[32] to
            // S[63] and message order 15, 11, 5, 9, 10, 16, 14, 7, 2, 13, 1, 3, 12, 8, 6, 4 by V
            // index. Because the amounts come from S, they differ per key; an amount that is a
            // multiple of 64 leaves its word unrotated.
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);
            X1 += X5 + V11;
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);

            X2 += X6 + V5;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);
            X2 += X6 + V9;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);

            X3 += X7 + V10;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);
            X3 += X7 + V16;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);

            X4 += X8 + V14;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);
            X4 += X8 + V7;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);

            X1 += X6 + V2;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);
            X1 += X6 + V13;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);

            X2 += X7 + V1;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);
            X2 += X7 + V3;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);

            X3 += X8 + V12;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);
            X3 += X8 + V8;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);

            X4 += X5 + V6;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);
            X4 += X5 + V4;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);

            // round 3
            X1 += X5 + V12;
            // Round 3 uses S[64] to S[95] and message order 12, 9, 13, 1, 6, 3, 16, 14, 11, 15, 4,
            // 7, 8, 2, 10, 5; as in every round, each of the sixteen message words appears exactly
            // once.
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);
            X1 += X5 + V9;
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);

            X2 += X6 + V13;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);
            X2 += X6 + V1;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);

            X3 += X7 + V6;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);
            X3 += X7 + V3;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);

            X4 += X8 + V16;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);
            X4 += X8 + V14;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);

            X1 += X6 + V11;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);
            X1 += X6 + V15;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);

            X2 += X7 + V4;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);
            X2 += X7 + V7;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);

            X3 += X8 + V8;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);
            X3 += X8 + V2;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);

            X4 += X5 + V10;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);
            X4 += X5 + V5;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);

            // round 4
            X1 += X5 + V8;
            // Round 4 uses S[96] to S[127] and message order 8, 10, 4, 2, 14, 13, 12, 15, 3, 7, 6,
            // 11, 5, 1, 16, 9.
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);
            X1 += X5 + V10;
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);

            X2 += X6 + V4;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);
            X2 += X6 + V2;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);

            X3 += X7 + V14;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);
            X3 += X7 + V13;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);

            X4 += X8 + V12;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);
            X4 += X8 + V15;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);

            X1 += X6 + V3;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);
            X1 += X6 + V7;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);

            X2 += X7 + V6;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);
            X2 += X7 + V11;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);

            X3 += X8 + V5;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);
            X3 += X8 + V1;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);

            X4 += X5 + V16;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);
            X4 += X5 + V9;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);

            // round 5
            X1 += X5 + V10;
            // Round 5 uses S[128] to S[159] and message order 10, 1, 6, 8, 3, 5, 11, 16, 15, 2,
            // 12, 13, 7, 9, 4, 14.
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);
            X1 += X5 + V1;
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);

            X2 += X6 + V6;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);
            X2 += X6 + V8;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);

            X3 += X7 + V3;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);
            X3 += X7 + V5;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);

            X4 += X8 + V11;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);
            X4 += X8 + V16;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);

            X1 += X6 + V15;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);
            X1 += X6 + V2;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);

            X2 += X7 + V12;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);
            X2 += X7 + V13;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);

            X3 += X8 + V7;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);
            X3 += X8 + V9;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);

            X4 += X5 + V4;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);
            X4 += X5 + V14;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);

            // round 6
            X1 += X5 + V3;
            // Round 6 uses S[160] to S[191] and message order 3, 13, 7, 11, 1, 12, 9, 4, 5, 14, 8,
            // 6, 16, 15, 2, 10.
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);
            X1 += X5 + V13;
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);

            X2 += X6 + V7;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);
            X2 += X6 + V11;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);

            X3 += X7 + V1;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);
            X3 += X7 + V12;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);

            X4 += X8 + V9;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);
            X4 += X8 + V4;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);

            X1 += X6 + V5;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);
            X1 += X6 + V14;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);

            X2 += X7 + V8;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);
            X2 += X7 + V6;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);

            X3 += X8 + V16;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);
            X3 += X8 + V15;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);

            X4 += X5 + V2;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);
            X4 += X5 + V10;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);

            // round 7
            X1 += X5 + V13;
            // Round 7 uses S[192] to S[223] and message order 13, 6, 2, 16, 15, 14, 5, 11, 1, 8,
            // 7, 4, 10, 3, 9, 12.
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);
            X1 += X5 + V6;
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);

            X2 += X6 + V2;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);
            X2 += X6 + V16;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);

            X3 += X7 + V15;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);
            X3 += X7 + V14;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);

            X4 += X8 + V5;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);
            X4 += X8 + V11;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);

            X1 += X6 + V1;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);
            X1 += X6 + V8;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);

            X2 += X7 + V7;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);
            X2 += X7 + V4;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);

            X3 += X8 + V10;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);
            X3 += X8 + V3;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);

            X4 += X5 + V9;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);
            X4 += X5 + V12;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);

            // round 8
            X1 += X5 + V14;
            // Round 8 uses S[224] to S[255] and message order 14, 12, 8, 15, 13, 2, 4, 10, 6, 1,
            // 16, 5, 9, 7, 3, 11.
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);
            X1 += X5 + V12;
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);

            X2 += X6 + V8;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);
            X2 += X6 + V15;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);

            X3 += X7 + V13;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);
            X3 += X7 + V2;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);

            X4 += X8 + V4;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);
            X4 += X8 + V10;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);

            X1 += X6 + V6;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);
            X1 += X6 + V1;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);

            X2 += X7 + V16;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);
            X2 += X7 + V5;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);

            X3 += X8 + V9;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);
            X3 += X8 + V7;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);

            X4 += X5 + V3;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);
            X4 += X5 + V11;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);

            // round 9
            X1 += X5 + V7;
            // Round 9 uses S[256] to S[287] and message order 7, 16, 15, 10, 12, 4, 1, 9, 13, 3,
            // 14, 8, 2, 5, 11, 6.
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);
            X1 += X5 + V16;
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);

            X2 += X6 + V15;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);
            X2 += X6 + V10;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);

            X3 += X7 + V12;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);
            X3 += X7 + V4;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);

            X4 += X8 + V1;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);
            X4 += X8 + V9;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);

            X1 += X6 + V13;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);
            X1 += X6 + V3;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);

            X2 += X7 + V14;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);
            X2 += X7 + V8;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);

            X3 += X8 + V2;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);
            X3 += X8 + V5;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);

            X4 += X5 + V11;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);
            X4 += X5 + V6;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);

            // round 10
            X1 += X5 + V11;
            // Round 10 uses S[288] to S[319] and message order 11, 3, 9, 5, 8, 7, 2, 6, 16, 12,
            // 10, 15, 4, 13, 14, 1; rounds 1 to 10 each start with a different word, so all ten
            // orders are distinct.
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);
            X1 += X5 + V3;
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);

            X2 += X6 + V9;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);
            X2 += X6 + V5;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);

            X3 += X7 + V8;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);
            X3 += X7 + V7;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);

            X4 += X8 + V2;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);
            X4 += X8 + V6;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);

            X1 += X6 + V16;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);
            X1 += X6 + V12;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);

            X2 += X7 + V10;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);
            X2 += X7 + V15;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);

            X3 += X8 + V4;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);
            X3 += X8 + V13;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);

            X4 += X5 + V14;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);
            X4 += X5 + V1;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);

            // round 11
            X1 += X5 + V1;
            // Round 11 reuses round 1's message order but reads the fresh rotation bytes S[320] to
            // S[351], so it does not repeat round 1's arithmetic.
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);
            X1 += X5 + V2;
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);

            X2 += X6 + V3;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);
            X2 += X6 + V4;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);

            X3 += X7 + V5;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);
            X3 += X7 + V6;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);

            X4 += X8 + V7;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);
            X4 += X8 + V8;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);

            X1 += X6 + V9;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);
            X1 += X6 + V10;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);

            X2 += X7 + V11;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);
            X2 += X7 + V12;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);

            X3 += X8 + V13;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);
            X3 += X8 + V14;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);

            X4 += X5 + V15;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);
            X4 += X5 + V16;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);

            // round 12
            X1 += X5 + V15;
            // Round 12 reuses round 2's message order with the last rotation bytes, S[352] to
            // S[383], leaving sh at 384.
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);
            X1 += X5 + V11;
            X13 ^= X1;
            t = X13;
            X13 = RR(t, S[sh++]);
            X9 += X13;
            X5 ^= X9;
            t = X5;
            X5 = RR(t, S[sh++]);

            X2 += X6 + V5;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);
            X2 += X6 + V9;
            X14 ^= X2;
            t = X14;
            X14 = RR(t, S[sh++]);
            X10 += X14;
            X6 ^= X10;
            t = X6;
            X6 = RR(t, S[sh++]);

            X3 += X7 + V10;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);
            X3 += X7 + V16;
            X15 ^= X3;
            t = X15;
            X15 = RR(t, S[sh++]);
            X11 += X15;
            X7 ^= X11;
            t = X7;
            X7 = RR(t, S[sh++]);

            X4 += X8 + V14;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);
            X4 += X8 + V7;
            X16 ^= X4;
            t = X16;
            X16 = RR(t, S[sh++]);
            X12 += X16;
            X8 ^= X12;
            t = X8;
            X8 = RR(t, S[sh++]);

            X1 += X6 + V2;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);
            X1 += X6 + V13;
            X16 ^= X1;
            t = X16;
            X16 = RR(t, S[sh++]);
            X11 += X16;
            X6 ^= X11;
            t = X6;
            X6 = RR(t, S[sh++]);

            X2 += X7 + V1;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);
            X2 += X7 + V3;
            X13 ^= X2;
            t = X13;
            X13 = RR(t, S[sh++]);
            X12 += X13;
            X7 ^= X12;
            t = X7;
            X7 = RR(t, S[sh++]);

            X3 += X8 + V12;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);
            X3 += X8 + V8;
            X14 ^= X3;
            t = X14;
            X14 = RR(t, S[sh++]);
            X9 += X14;
            X8 ^= X9;
            t = X8;
            X8 = RR(t, S[sh++]);

            X4 += X5 + V6;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);
            X4 += X5 + V4;
            X15 ^= X4;
            t = X15;
            X15 = RR(t, S[sh++]);
            X10 += X15;
            X5 ^= X10;
            t = X5;
            X5 = RR(t, S[sh++]);

            // Feed-forward: each of the first eight state words absorbs its matching local and the
            // one eight places later, for example word 0 takes X1 ^ X9; XORing into the old value
            // makes the result depend on both the previous state and the mixed words.
            states[N][0] ^= X1 ^ X9;
            states[N][1] ^= X2 ^ X10;
            states[N][2] ^= X3 ^ X11;
            states[N][3] ^= X4 ^ X12;
            states[N][4] ^= X5 ^ X13;
            states[N][5] ^= X6 ^ X14;
            states[N][6] ^= X7 ^ X15;
            states[N][7] ^= X8 ^ X16;

            // The upper half pairs words in mirror order: word 8 takes X9 ^ X8 and word 15 takes
            // X16 ^ X1, so each upper word also draws on a lower one.
            states[N][8] ^= X9 ^ X8;
            states[N][9] ^= X10 ^ X7;
            states[N][10] ^= X11 ^ X6;
            states[N][11] ^= X12 ^ X5;
            states[N][12] ^= X13 ^ X4;
            states[N][13] ^= X14 ^ X3;
            states[N][14] ^= X15 ^ X2;
            states[N][15] ^= X16 ^ X1;
        }

        // left rotation bit-shift
        private ulong RL(ulong x, int n)
        {
            // Rotates left by n modulo 64: C# masks a ulong shift count to its low six bits, and
            // -n & 0x3F gives the complementary count. Example: n = 6 moves the top six bits to
            // the bottom, while n = 0 and n = 64 both return x unchanged.
            return (x << n) | (x >> (-n & 0x3F));
        }
        // right rotation bit-shift
        private ulong RR(ulong x, byte n)
        {
            // Uses the same masking, so any byte from S is a valid amount: values 64 to 255 act as
            // their value modulo 64, for example 70 rotates right by 6 and 128 leaves the word
            // unchanged.
            return (x >> n) | (x << (-n & 0x3F));
        }

        /// <summary>
        /// 64bit convert;<para/>
        /// the array is hashed in 8 byte blocks using unsigned 64bit addition, then the remainder is hashed using the compress8 method
        /// </summary>
        /// 
        /// <param name="array">The character array to process</param>
        /// <returns>Converted ulong value</returns>
        private ulong compress(byte[] array)
        {
            // Reduces an array to one word by wrapping 64-bit addition, so only the sum of its
            // 8-byte chunks matters and reordering whole chunks gives the same result.
            int arraysize = array.Length;
            // Arrays of eight bytes or fewer are read as one big-endian word padded with zero
            // bytes on the low end.
            if (arraysize <= 8)
                return compress8(array);
            else
            {
                ulong ret = 0UL;

                // Example: 20 bytes give remainder 4 and cut 16, so two full words are summed and
                // bytes 16 to 19 are added as one padded word.
                int remainder = arraysize % 8;
                int cut = arraysize - remainder;
                ulong[] cont = new ulong[cut / 8];
                // Full chunks are copied as raw bytes, so they are read in the platform's native
                // byte order, unlike the big-endian remainder.
                Buffer.BlockCopy(array, 0, cont, 0, cut);
                for (int i = 0; i < cont.Length; i++)
                {
                    ret += cont[i];
                }
                if (remainder != 0)
                    ret += compress8(array, cut);
                return ret;
            }
        }
        /// <summary>
        /// Converts up to 8 bytes of an array, starting at the offset, to a 64bit ulong numeric value
        /// </summary>
        /// 
        /// <param name="array">The character array to use</param>
        /// <param name="offset">The starting position withing the array</param>
        /// <returns>Converted value</returns>
        private ulong compress8(byte[] array, int offset = 0)
        {
            // Copies every byte from offset to the end into the front of a zeroed eight-byte
            // block; compress keeps that count at eight or fewer by passing either a short whole
            // array or only its remainder.
            byte[] block = new byte[8];
            Buffer.BlockCopy(array, offset, block, 0, array.Length - offset);
            // Example: bytes 01 02 03 give 0x0102030000000000, because the missing low bytes stay
            // zero.
            return BytesToBe64(block, 0);
        }

        /// <summary>
        /// Assembles eight bytes starting at InOffset into a word with the first byte most
        /// significant, so the array must hold at least InOffset + 8 bytes.
        /// </summary>
        private ulong BytesToBe64(byte[] Block, int InOffset)
        {
            return ((ulong)(Block[InOffset]) << 56)
                   | ((ulong)(Block[InOffset + 1]) << 48)
                   | ((ulong)(Block[InOffset + 2]) << 40)
                   | ((ulong)(Block[InOffset + 3]) << 32)
                   | ((ulong)(Block[InOffset + 4]) << 24)
                   | ((ulong)(Block[InOffset + 5]) << 16)
                   | ((ulong)(Block[InOffset + 6]) << 8)
                   | Block[InOffset + 7];
        }
    }
}
