using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace Strings
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class StringTable
    {
        internal static byte[] encodedBytes;

        internal static string[] decodedStrings;

        static StringTable()
        {
            byte[] array = new byte[61]
            {
                223, 219, 204, 200, 218, 202, 155, 154, 147, 231,
                147, 231, 149, 225, 137, 146, 252, 138, 140, 148,
                138, 134, 254, 143, 159, 138, 245, 136, 131, 154,
                240, 141, 191, 205, 176, 176, 203, 183, 191, 204,
                178, 182, 215, 232, 232, 227, 235, 242, 233, 187,
                205, 233, 250, 254, 232, 248, 178, 250, 254, 247,
                249
            };
            int num = 0;
            int num2 = array.Length;
            while (true)
            {
                if (num2 > 0)
                {
                    // Each byte is XORed with its own index and 170, in place, before any getter
                    // reads it.
                    array[num] = (byte)(array[num] ^ (uint)num ^ 170u);
                    num++;
                    num2--;
                    continue;
                }

                break;
            }

            encodedBytes = array;
            // A null slot means that string has not been built yet.
            decodedStrings = new string[3];
        }

        /// <summary>
        /// Offsets and lengths of the three slots are contiguous: 0+6, 6+36=42, 42+19=61, exactly
        /// the array size; the result is cached in its slot.
        /// </summary>
        private static string GetString(int index, int offset, int length)
        {
            string text = System.Text.Encoding.UTF8.GetString(encodedBytes, offset, length);
            decodedStrings[index] = text;
            return text;
        }

        public static string GetStringSlot0()
        {
            return decodedStrings[0] ?? GetString(0, 0, 6);
        }

        public static string GetStringSlot1()
        {
            return decodedStrings[1] ?? GetString(1, 6, 36);
        }

        public static string GetStringSlot2()
        {
            return decodedStrings[2] ?? GetString(2, 42, 19);
        }
    }
}
