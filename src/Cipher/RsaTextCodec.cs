/*
 * Decodes byte arrays into strings by raising each 128-byte block to a fixed exponent modulo a
 * fixed modulus, which is the RSA public-key operation. Both numbers are read once from a static
 * key blob. Every public Decode method takes the same path: input of exactly one block is
 * transformed and handed to one byte-to-text helper, while any other length is cut into whole
 * blocks whose texts are joined. Each helper skips leading zero bytes and reads the rest as UTF-8.
 * The methods differ only in which helper they call, which block their loop starts at, and how
 * many characters the trim flag removes from each end.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Mono.Math;

namespace Cipher
{
    /// <summary>
    /// LayoutKind.Auto governs instance fields only, and every field here is static, so the
    /// attribute does not affect how the key state is stored.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class RsaTextCodec
    {
        /// <summary>
        /// Read only by the static constructor; once the exponent and modulus are extracted, no
        /// method touches it again.
        /// </summary>
        private static byte[] keyBlob;

        /// <summary>
        /// Bytes per cipher block and per modulus, 128 for a 1024-bit modulus. It decides whether
        /// input takes the single-block path and how far the loops step through longer input.
        /// </summary>
        private static int blockSize;

        /// <summary>
        /// Assembled from three little-endian blob bytes, so it lies between 0 and 16777215.
        /// </summary>
        private static int exponent;

        /// <summary>
        /// Held in the big-endian order that the Mono.Math BigInteger byte-array constructor reads,
        /// after the reversal in the static constructor.
        /// </summary>
        private static BigInteger modulus;

        /// <summary>
        /// Skips zero bytes from index 0 and decodes the rest as UTF-8, so [0, 0, 72, 105] gives
        /// "Hi", and an empty or all-zero array gives an empty string. Zero bytes after the first
        /// nonzero byte are kept and decode as NUL characters.
        /// </summary>
        private static string TrimLeadingZeros(byte[] bytes)
        {
            int index = 0;

            for (; index < bytes.Length; index++)
            {
                if (bytes[index] != 0)
                {
                    break;
                }
            }

            // Index reaches the length only when no nonzero byte was found.
            if (index != bytes.Length)
            {
                byte[] text = new byte[bytes.Length - index];

                Buffer.BlockCopy(bytes, index, text, 0, bytes.Length - index);

                return Encoding.UTF8.GetString(text);
            }

            return string.Empty;
        }

        /// <summary>
        /// Starts the scan at index 1, so byte 0 is dropped whatever its value: [2, 0, 72, 105]
        /// gives "Hi", and a one-byte array gives an empty string. For an empty array, index 1
        /// differs from length 0, the copy length becomes -1, and allocating the array throws
        /// OverflowException.
        /// </summary>
        private static string ScanAfterFirstShifted(byte[] bytes)
        {
            int index = 1;

            for (; index < bytes.Length; index++)
            {
                if (bytes[index] != 0)
                {
                    break;
                }
            }

            // Reached with index at the first nonzero byte after byte 0; everything from there to
            // the end becomes the text.
            if (index != bytes.Length)
            {
                byte[] text = new byte[bytes.Length - index];

                Buffer.BlockCopy(bytes, index, text, 0, bytes.Length - index);

                return Encoding.UTF8.GetString(text);
            }

            return string.Empty;
        }

        /// <summary>
        /// Single-block input goes through TrimLeadingZerosShifted and longer input through
        /// ScanAfterFirstCopy per block, so a nonzero first byte is kept in the first case and
        /// dropped in the second. With trim set, both paths cut the last three characters.
        /// </summary>
        public static string DecodeTrimThree(byte[] data, bool trim)
        {
            BigInteger value;
            byte[] plain;
            string text;

            // Only an exact one-block length takes this path; zero, partial or multi-block lengths
            // go to the loop below.
            if (data.Length == blockSize)
            {
                // Mono.Math BigInteger reads the bytes as an unsigned big-endian number.
                value = new BigInteger(data);

                // Computes data to the power exponent mod modulus and turns the result back into
                // bytes, whose leading zeros the helper then skips.
                plain = value.ModPow(exponent, modulus).GetBytes();

                text = TrimLeadingZerosShifted(plain);

                if (trim)
                {
                    return text.Substring(0, text.Length - 3);
                }

                return text;
            }

            StringBuilder builder = new StringBuilder();

            // Only whole blocks are decoded: 300 bytes give 300 / 128 = 2 blocks, and the last 44
            // bytes are ignored.
            for (int block = 0; block < data.Length / blockSize; block++)
            {
                byte[] chunk = new byte[blockSize];

                // Block n starts at byte n * blockSize, so block 2 is read from bytes 256 to 383.
                Buffer.BlockCopy(data, block * blockSize, chunk, 0, blockSize);

                BigInteger cipher = new BigInteger(chunk);
                byte[] decoded = cipher.ModPow(exponent, modulus).GetBytes();

                // Block texts are appended in input order, so the trim below applies to the joined
                // text rather than to each block.
                builder.Append(ScanAfterFirstCopy(decoded));
            }

            // A joined text shorter than three characters, including the empty text from input
            // shorter than one block, makes Substring throw ArgumentOutOfRangeException here.
            if (trim)
            {
                string result = builder.ToString();

                return result.Substring(0, result.Length - 3);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Same scan as ScanAfterFirstShifted: byte 0 is skipped without being tested, then any
        /// zero bytes, and the rest is decoded as UTF-8. DecodeTrimSix, DecodeTrimSeven and
        /// DecodeTrimNoneLeadOne use it per block.
        /// </summary>
        private static string TrimLeadingZerosAfterFirstShifted(byte[] bytes)
        {
            int index = 1;

            for (; index < bytes.Length; index++)
            {
                if (bytes[index] != 0)
                {
                    break;
                }
            }

            if (index != bytes.Length)
            {
                byte[] text = new byte[bytes.Length - index];

                Buffer.BlockCopy(bytes, index, text, 0, bytes.Length - index);

                return Encoding.UTF8.GetString(text);
            }

            return string.Empty;
        }

        /// <summary>
        /// Byte 0 is skipped without being tested, then any zero bytes. DecodeTrimFour,
        /// DecodeTrimLeadOneTailEight and DecodeTrimLeadOneTailFour call it for single-block input.
        /// </summary>
        private static string TrimLeadingZerosAfterFirst(byte[] bytes)
        {
            int index = 1;

            for (; index < bytes.Length; index++)
            {
                if (bytes[index] != 0)
                {
                    break;
                }
            }

            if (index != bytes.Length)
            {
                byte[] text = new byte[bytes.Length - index];

                Buffer.BlockCopy(bytes, index, text, 0, bytes.Length - index);

                return Encoding.UTF8.GetString(text);
            }

            return string.Empty;
        }

        /// <summary>
        /// With trim set, single-block text loses its last six characters, while joined multi-block
        /// text loses its last seven.
        /// </summary>
        public static string DecodeTrimSix(byte[] data, bool trim)
        {
            BigInteger value;
            byte[] plain;
            string text;

            if (data.Length == blockSize)
            {
                value = new BigInteger(data);

                plain = value.ModPow(exponent, modulus).GetBytes();

                // ScanAfterFirstShifted drops byte 0 of the decoded value even when it is nonzero.
                text = ScanAfterFirstShifted(plain);

                if (trim)
                {
                    return text.Substring(0, text.Length - 6);
                }

                return text;
            }

            StringBuilder builder = new StringBuilder();

            for (int block = 0; block < data.Length / blockSize; block++)
            {
                byte[] chunk = new byte[blockSize];

                Buffer.BlockCopy(data, block * blockSize, chunk, 0, blockSize);

                BigInteger cipher = new BigInteger(chunk);
                byte[] decoded = cipher.ModPow(exponent, modulus).GetBytes();

                builder.Append(TrimLeadingZerosAfterFirstShifted(decoded));
            }

            if (trim)
            {
                string result = builder.ToString();

                // A joined text of 20 characters keeps its first 13.
                return result.Substring(0, result.Length - 7);
            }

            return builder.ToString();
        }

        /// <summary>
        /// With trim set, single-block text loses its last four characters, while the joined
        /// multi-block text is returned whole because Substring(0, Length - 0) spans the entire
        /// string.
        /// </summary>
        public static string DecodeTrimFour(byte[] data, bool trim)
        {
            BigInteger value;
            byte[] plain;
            string text;

            if (data.Length == blockSize)
            {
                value = new BigInteger(data);

                plain = value.ModPow(exponent, modulus).GetBytes();

                text = TrimLeadingZerosAfterFirst(plain);

                if (trim)
                {
                    return text.Substring(0, text.Length - 4);
                }

                return text;
            }

            StringBuilder builder = new StringBuilder();

            // The loop starts at block 1, so the first blockSize bytes of a multi-block input add
            // nothing to the result: 384 bytes decode blocks 1 and 2 only.
            for (int block = 1; block < data.Length / blockSize; block++)
            {
                byte[] chunk = new byte[blockSize];

                Buffer.BlockCopy(data, block * blockSize, chunk, 0, blockSize);

                BigInteger cipher = new BigInteger(chunk);
                byte[] decoded = cipher.ModPow(exponent, modulus).GetBytes();

                builder.Append(ScanAfterFirst(decoded));
            }

            if (trim)
            {
                string result = builder.ToString();

                return result.Substring(0, result.Length - 0);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Runs once, before the first access to any member of the class. It is the only place the
        /// key fields are assigned, so every decode call shares the same exponent and modulus.
        /// </summary>
        static RsaTextCodec()
        {
            // Public key blob placeholder: exponent in bytes 16..18, modulus in bytes 20..147.
            keyBlob = new byte[148];

            // Must match the modulus length: the copy below takes blockSize bytes from offset 20,
            // and 20 + 128 is exactly the 148-byte blob length.
            blockSize = 128;

            // Combines bytes a, b, c little-endian as a + b * 256 + c * 65536; for example, 1, 0,
            // 1 give 65537.
            exponent = keyBlob[16] | (keyBlob[17] << 8) | (keyBlob[18] << 16);

            // Sized to one block, so the modulus and every cipher block have the same byte length.
            byte[] modulusBytes = new byte[blockSize];

            Buffer.BlockCopy(keyBlob, 20, modulusBytes, 0, blockSize);

            // The blob holds the modulus least significant byte first; reversing gives the
            // big-endian order the BigInteger constructor expects.
            Array.Reverse(modulusBytes);

            modulus = new BigInteger(modulusBytes);
        }

        /// <summary>
        /// Substring(1, Length - 7) starts after the first character and takes Length - 7
        /// characters. A 20-character single-block text therefore keeps indices 1 to 13, dropping
        /// one character in front and six at the end. Joined multi-block text loses only its last
        /// four.
        /// </summary>
        public static string DecodeTrimLeadOneTailSeven(byte[] data, bool trim)
        {
            BigInteger value;
            byte[] plain;
            string text;

            if (data.Length == blockSize)
            {
                value = new BigInteger(data);

                plain = value.ModPow(exponent, modulus).GetBytes();

                text = ScanAfterFirstShifted(plain);

                if (trim)
                {
                    return text.Substring(1, text.Length - 7);
                }

                return text;
            }

            StringBuilder builder = new StringBuilder();

            for (int block = 0; block < data.Length / blockSize; block++)
            {
                byte[] chunk = new byte[blockSize];

                Buffer.BlockCopy(data, block * blockSize, chunk, 0, blockSize);

                BigInteger cipher = new BigInteger(chunk);
                byte[] decoded = cipher.ModPow(exponent, modulus).GetBytes();

                builder.Append(ScanAfterFirst(decoded));
            }

            if (trim)
            {
                string result = builder.ToString();

                return result.Substring(0, result.Length - 4);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Single-block trim, Substring(1, Length - 8), drops one character in front and seven at
        /// the end. Multi-block trim, Substring(1, Length - 5), drops one in front and four at the
        /// end. Text too short for either count makes Substring throw.
        /// </summary>
        public static string DecodeTrimLeadOneTailEight(byte[] data, bool trim)
        {
            BigInteger value;
            byte[] plain;
            string text;

            if (data.Length == blockSize)
            {
                value = new BigInteger(data);

                plain = value.ModPow(exponent, modulus).GetBytes();

                text = TrimLeadingZerosAfterFirst(plain);

                if (trim)
                {
                    return text.Substring(1, text.Length - 8);
                }

                return text;
            }

            StringBuilder builder = new StringBuilder();

            for (int block = 0; block < data.Length / blockSize; block++)
            {
                byte[] chunk = new byte[blockSize];

                Buffer.BlockCopy(data, block * blockSize, chunk, 0, blockSize);

                BigInteger cipher = new BigInteger(chunk);
                byte[] decoded = cipher.ModPow(exponent, modulus).GetBytes();

                // TrimLeadingZerosAfterFirstCopy skips byte 0 of each decoded block before looking
                // for nonzero bytes.
                builder.Append(TrimLeadingZerosAfterFirstCopy(decoded));
            }

            if (trim)
            {
                string result = builder.ToString();

                return result.Substring(1, result.Length - 5);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Single-block trim drops the last seven characters. Multi-block trim, Substring(1, Length
        /// - 6), drops the first character and the last five, so a joined text of 12 characters
        /// keeps indices 1 to 6.
        /// </summary>
        public static string DecodeTrimSeven(byte[] data, bool trim)
        {
            BigInteger value;
            byte[] plain;
            string text;

            if (data.Length == blockSize)
            {
                value = new BigInteger(data);

                plain = value.ModPow(exponent, modulus).GetBytes();

                text = ScanAfterFirstCopy(plain);

                if (trim)
                {
                    return text.Substring(0, text.Length - 7);
                }

                return text;
            }

            StringBuilder builder = new StringBuilder();

            for (int block = 0; block < data.Length / blockSize; block++)
            {
                byte[] chunk = new byte[blockSize];

                Buffer.BlockCopy(data, block * blockSize, chunk, 0, blockSize);

                BigInteger cipher = new BigInteger(chunk);
                byte[] decoded = cipher.ModPow(exponent, modulus).GetBytes();

                builder.Append(TrimLeadingZerosAfterFirstShifted(decoded));
            }

            if (trim)
            {
                string result = builder.ToString();

                return result.Substring(1, result.Length - 6);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Both paths use TrimLeadingZeros, which keeps a nonzero byte 0, and both trim with
        /// Substring(1, Length - 2), removing the first and last character: a five-character text
        /// keeps its middle three.
        /// </summary>
        public static string DecodeTrimLeadOneTailTwo(byte[] data, bool trim)
        {
            BigInteger value;
            byte[] plain;
            string text;

            if (data.Length == blockSize)
            {
                value = new BigInteger(data);

                plain = value.ModPow(exponent, modulus).GetBytes();

                text = TrimLeadingZeros(plain);

                if (trim)
                {
                    return text.Substring(1, text.Length - 2);
                }

                return text;
            }

            StringBuilder builder = new StringBuilder();

            for (int block = 0; block < data.Length / blockSize; block++)
            {
                byte[] chunk = new byte[blockSize];

                Buffer.BlockCopy(data, block * blockSize, chunk, 0, blockSize);

                BigInteger cipher = new BigInteger(chunk);
                byte[] decoded = cipher.ModPow(exponent, modulus).GetBytes();

                builder.Append(TrimLeadingZeros(decoded));
            }

            if (trim)
            {
                string result = builder.ToString();

                return result.Substring(1, result.Length - 2);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Single-block text comes back whole even with trim set, since Substring(0, Length - 0)
        /// spans it all. The multi-block loop starts at block 1, skipping the first blockSize
        /// bytes, and trim then removes the first character and the last seven of the joined text.
        /// </summary>
        public static string DecodeTrimNoneLeadOne(byte[] data, bool trim)
        {
            BigInteger value;
            byte[] plain;
            string text;

            if (data.Length == blockSize)
            {
                value = new BigInteger(data);

                plain = value.ModPow(exponent, modulus).GetBytes();

                text = TrimLeadingZeros(plain);

                if (trim)
                {
                    return text.Substring(0, text.Length - 0);
                }

                return text;
            }

            StringBuilder builder = new StringBuilder();

            for (int block = 1; block < data.Length / blockSize; block++)
            {
                byte[] chunk = new byte[blockSize];

                Buffer.BlockCopy(data, block * blockSize, chunk, 0, blockSize);

                BigInteger cipher = new BigInteger(chunk);
                byte[] decoded = cipher.ModPow(exponent, modulus).GetBytes();

                builder.Append(TrimLeadingZerosAfterFirstShifted(decoded));
            }

            if (trim)
            {
                string result = builder.ToString();

                return result.Substring(1, result.Length - 8);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Single-block trim, Substring(1, Length - 1), runs to the end and so removes only the
        /// first character; multi-block trim removes the last four characters instead.
        /// </summary>
        public static string DecodeTrimLeadOneTailOne(byte[] data, bool trim)
        {
            BigInteger value;
            byte[] plain;
            string text;

            if (data.Length == blockSize)
            {
                value = new BigInteger(data);

                plain = value.ModPow(exponent, modulus).GetBytes();

                text = ScanAfterFirstShifted(plain);

                if (trim)
                {
                    return text.Substring(1, text.Length - 1);
                }

                return text;
            }

            StringBuilder builder = new StringBuilder();

            for (int block = 0; block < data.Length / blockSize; block++)
            {
                byte[] chunk = new byte[blockSize];

                Buffer.BlockCopy(data, block * blockSize, chunk, 0, blockSize);

                BigInteger cipher = new BigInteger(chunk);
                byte[] decoded = cipher.ModPow(exponent, modulus).GetBytes();

                builder.Append(ScanAfterFirst(decoded));
            }

            if (trim)
            {
                string result = builder.ToString();

                return result.Substring(0, result.Length - 4);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Same scan as TrimLeadingZeros, starting at index 0, so a nonzero first byte is kept;
        /// only DecodeTrimThree calls it.
        /// </summary>
        private static string TrimLeadingZerosShifted(byte[] bytes)
        {
            int index = 0;

            for (; index < bytes.Length; index++)
            {
                if (bytes[index] != 0)
                {
                    break;
                }
            }

            if (index != bytes.Length)
            {
                byte[] text = new byte[bytes.Length - index];

                Buffer.BlockCopy(bytes, index, text, 0, bytes.Length - index);

                return Encoding.UTF8.GetString(text);
            }

            return string.Empty;
        }

        /// <summary>
        /// Single-block trim, Substring(1, Length - 3), removes the first character and the last
        /// two, so a 10-character text keeps indices 1 to 7. Multi-block trim, Substring(1, Length
        /// - 5), removes the first character and the last four.
        /// </summary>
        public static string DecodeTrimLeadOneTailThree(byte[] data, bool trim)
        {
            BigInteger value;
            byte[] plain;
            string text;

            if (data.Length == blockSize)
            {
                value = new BigInteger(data);

                plain = value.ModPow(exponent, modulus).GetBytes();

                text = ScanAfterFirstCopy(plain);

                if (trim)
                {
                    return text.Substring(1, text.Length - 3);
                }

                return text;
            }

            StringBuilder builder = new StringBuilder();

            for (int block = 0; block < data.Length / blockSize; block++)
            {
                byte[] chunk = new byte[blockSize];

                Buffer.BlockCopy(data, block * blockSize, chunk, 0, blockSize);

                BigInteger cipher = new BigInteger(chunk);
                byte[] decoded = cipher.ModPow(exponent, modulus).GetBytes();

                builder.Append(ScanAfterFirstShifted(decoded));
            }

            if (trim)
            {
                string result = builder.ToString();

                return result.Substring(1, result.Length - 5);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Single-block input keeps a nonzero byte 0 through TrimLeadingZeros, and trim then
        /// removes only the first character. Multi-block input drops byte 0 of each block through
        /// ScanAfterFirstCopy, and trim removes the last five characters.
        /// </summary>
        public static string DecodeTrimFive(byte[] data, bool trim)
        {
            BigInteger value;
            byte[] plain;
            string text;

            if (data.Length == blockSize)
            {
                value = new BigInteger(data);

                plain = value.ModPow(exponent, modulus).GetBytes();

                text = TrimLeadingZeros(plain);

                if (trim)
                {
                    return text.Substring(1, text.Length - 1);
                }

                return text;
            }

            StringBuilder builder = new StringBuilder();

            for (int block = 0; block < data.Length / blockSize; block++)
            {
                byte[] chunk = new byte[blockSize];

                Buffer.BlockCopy(data, block * blockSize, chunk, 0, blockSize);

                BigInteger cipher = new BigInteger(chunk);
                byte[] decoded = cipher.ModPow(exponent, modulus).GetBytes();

                builder.Append(ScanAfterFirstCopy(decoded));
            }

            if (trim)
            {
                string result = builder.ToString();

                return result.Substring(0, result.Length - 5);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Byte 0 is skipped without being tested, then any zero bytes. DecodeTrimFour,
        /// DecodeTrimLeadOneTailSeven and DecodeTrimLeadOneTailOne use it per block.
        /// </summary>
        private static string ScanAfterFirst(byte[] bytes)
        {
            int index = 1;

            for (; index < bytes.Length; index++)
            {
                if (bytes[index] != 0)
                {
                    break;
                }
            }

            if (index != bytes.Length)
            {
                byte[] text = new byte[bytes.Length - index];

                Buffer.BlockCopy(bytes, index, text, 0, bytes.Length - index);

                return Encoding.UTF8.GetString(text);
            }

            return string.Empty;
        }

        /// <summary>
        /// Same scan as ScanAfterFirst; DecodeTrimLeadOneTailEight and DecodeTrimLeadOneTailFour
        /// call it per block.
        /// </summary>
        private static string TrimLeadingZerosAfterFirstCopy(byte[] bytes)
        {
            int index = 1;

            for (; index < bytes.Length; index++)
            {
                if (bytes[index] != 0)
                {
                    break;
                }
            }

            if (index != bytes.Length)
            {
                byte[] text = new byte[bytes.Length - index];

                Buffer.BlockCopy(bytes, index, text, 0, bytes.Length - index);

                return Encoding.UTF8.GetString(text);
            }

            return string.Empty;
        }

        /// <summary>
        /// Single-block trim, Substring(1, Length - 4), removes the first character and the last
        /// three. The multi-block loop starts at block 1, so the first block is not decoded, and
        /// trim, Substring(1, Length - 3), removes the first character and the last two of the
        /// joined text.
        /// </summary>
        public static string DecodeTrimLeadOneTailFour(byte[] data, bool trim)
        {
            BigInteger value;
            byte[] plain;
            string text;

            if (data.Length == blockSize)
            {
                value = new BigInteger(data);

                plain = value.ModPow(exponent, modulus).GetBytes();

                text = TrimLeadingZerosAfterFirst(plain);

                if (trim)
                {
                    return text.Substring(1, text.Length - 4);
                }

                return text;
            }

            StringBuilder builder = new StringBuilder();

            for (int block = 1; block < data.Length / blockSize; block++)
            {
                byte[] chunk = new byte[blockSize];

                Buffer.BlockCopy(data, block * blockSize, chunk, 0, blockSize);

                BigInteger cipher = new BigInteger(chunk);
                byte[] decoded = cipher.ModPow(exponent, modulus).GetBytes();

                builder.Append(TrimLeadingZerosAfterFirstCopy(decoded));
            }

            if (trim)
            {
                string result = builder.ToString();

                return result.Substring(1, result.Length - 3);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Same scan as ScanAfterFirst, skipping byte 0 before any zero bytes. DecodeTrimThree and
        /// DecodeTrimFive use it per block, and DecodeTrimSeven and DecodeTrimLeadOneTailThree use
        /// it for single-block input.
        /// </summary>
        private static string ScanAfterFirstCopy(byte[] bytes)
        {
            int index = 1;

            for (; index < bytes.Length; index++)
            {
                if (bytes[index] != 0)
                {
                    break;
                }
            }

            if (index != bytes.Length)
            {
                byte[] text = new byte[bytes.Length - index];

                Buffer.BlockCopy(bytes, index, text, 0, bytes.Length - index);

                return Encoding.UTF8.GetString(text);
            }

            return string.Empty;
        }
    }
}
