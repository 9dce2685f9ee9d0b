/*
 * Holds UTF-8 strings in an XOR-masked byte table and hands them out through numbered slot
 * getters. The static constructor unmasks the table in place once, before any getter can run. Each
 * getter then decodes its fixed byte range on its first call and caches the string, so later calls
 * skip decoding.
 */
using System.Runtime.InteropServices;

namespace ResourceStrings
{
    /// <summary>
    /// This class is used to obfuscate strings in the CYRORIO plugins.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    // ReSharper disable once CheckNamespace
    internal class StringTable
    {

        /// <summary>
        /// Masked only until the static constructor's loop ends, then plain UTF-8 bytes for all
        /// seven slots.
        /// </summary>
        internal static byte[] encodedBytes;

        internal static string[] stringCache;

        private static string DecodeAndCache(int index, int offset, int length)
        {
            string decoded = System.Text.Encoding.UTF8.GetString(encodedBytes, offset, length);
            stringCache[index] = decoded;
            return decoded;
        }

        /// <summary>
        /// Slot ranges are contiguous: slot 0 covers bytes 0–6, 1 covers 7–42, 2 covers 43–54, 3
        /// covers 55–60, 4 covers 61–96, 5 covers 97–102, and 6 covers 103–121, the last byte.
        /// </summary>
        public static string GetStringSlot1()
        {
            return stringCache[1] ?? DecodeAndCache(1, 7, 36);
        }
        public static string GetStringSlot3()
        {
            return stringCache[3] ?? DecodeAndCache(3, 55, 6);
        }
        public static string GetStringSlot0()
        {
            return stringCache[0] ?? DecodeAndCache(0, 0, 7);
        }
        public static string GetStringSlot2()
        {
            return stringCache[2] ?? DecodeAndCache(2, 43, 12);
        }
        public static string GetStringSlot5()
        {
            return stringCache[5] ?? DecodeAndCache(5, 97, 6);
        }
        public static string GetStringSlot4()
        {
            return stringCache[4] ?? DecodeAndCache(4, 61, 36);
        }
        public static string GetStringSlot6()
        {
            return stringCache[6] ?? DecodeAndCache(6, 103, 19);
        }


        static StringTable()
        {
            stringCache = new string[7];
            encodedBytes = new byte[] { 216, 222, 198, 221, 199, 194, 201, 156, 155, 148, 149, 228, 146, 229, 148, 136, 142, 130, 136, 141, 147, 139, 132, 132, 139, 158, 137, 240, 242, 133, 153, 130, 200, 206, 187, 200, 191, 206, 202, 185, 177, 193, 194, 211, 243, 233, 240, 236, 247, 254, 184, 240, 240, 249, 243, 208, 247, 254, 255, 227, 239, 167, 208, 173, 221, 173, 172, 220, 219, 194, 169, 221, 212, 210, 205, 213, 160, 166, 211, 200, 194, 206, 204, 205, 211, 201, 207, 206, 176, 182, 178, 194, 197, 207, 193, 177, 140, 166, 173, 164, 161, 189, 181, 159, 183, 173, 180, 168, 171, 162, 228, 168, 191, 182, 183, 171, 167, 255, 181, 179, 180, 188 };
            for (int index = 0; index < encodedBytes.Length; index++)
            {
                // Each byte is XORed with its own index and with 170, so byte 5 is XORed with 5
                // and 170. A second pass would restore the masked bytes, which the single run of a
                // static constructor prevents.
                encodedBytes[index] = (byte)(encodedBytes[index] ^ index ^ 170);
            }
        }
    }

}
