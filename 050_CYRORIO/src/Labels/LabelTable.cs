/*
 * Keeps three strings as UTF-8 in one byte array, which the static constructor unmasks once. Each
 * getter decodes its slice on first use and caches the result. The slices 0–8, 8–44 and 44–57 sit
 * end to end and together cover all 57 bytes.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Labels
{
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class LabelTable
    {
        internal static byte[] EncodedBytes;
        internal static string[] LabelCache;

        private static string Decode(int index, int offset, int count)
        {
            string text = Encoding.UTF8.GetString(EncodedBytes, offset, count);
            // Caching here makes each getter's null check skip decoding on every later call.
            LabelCache[index] = text;
            return text;
        }

        public static string GetFirstLabel()
        {
            return LabelCache[0] ?? Decode(0, 0, 8);
        }

        public static string GetSecondLabel()
        {
            return LabelCache[1] ?? Decode(1, 8, 36);
        }

        public static string GetThirdLabel()
        {
            return LabelCache[2] ?? Decode(2, 44, 13);
        }

        static LabelTable()
        {
            LabelCache = new string[3];
            EncodedBytes = new byte[] { 217, 196, 206, 221, 217, 206, 222, 200, 144, 226, 229, 150, 150, 228, 230, 148, 151, 250, 254, 142, 253, 146, 136, 255, 128, 129, 157, 240, 240, 142, 140, 152, 184, 190, 176, 176, 184, 191, 180, 201, 187, 187, 176, 179, 213, 232, 226, 241, 237, 250, 234, 252, 190, 246, 242, 251, 253 };
            for (int i = 0; i < EncodedBytes.Length; i++)
            {
                // Each byte is XORed with its own index, cast down to a byte, and with 170.
                EncodedBytes[i] = (byte)(EncodedBytes[i] ^ i ^ 170);
            }
        }
    }
}
