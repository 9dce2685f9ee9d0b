using System.Text;

namespace Strings
{
    internal class LazyStrings
    {
        internal static byte[] encodedBytes;
        internal static string?[] cache;

        /// <summary>
        /// Caches the slice under index, so each getter decodes once; offsets and lengths must stay
        /// within the 55 bytes.
        /// </summary>
        private static string Decode(int index, int offset, int length)
        {
            string value = Encoding.UTF8.GetString(encodedBytes, offset, length);
            cache[index] = value;
            return value;
        }

        public static string GetName()
        {
            return cache[0] ?? Decode(0, 0, 7);
        }

        public static string GetId()
        {
            return cache[1] ?? Decode(1, 7, 36);
        }

        public static string GetDescription()
        {
            return cache[2] ?? Decode(2, 43, 12);
        }

        /// <summary>
        /// Runs once before first use; XOR with the index and 170 restores each byte in place.
        /// </summary>
        static LazyStrings()
        {
            cache = new string?[3];
            encodedBytes = new byte[] { 217, 206, 218, 223, 199, 204, 201, 236, 147, 225, 230, 147, 159, 146, 146, 136, 255, 248, 141, 128, 147, 139, 248, 251, 131, 158, 137, 135, 132, 242, 153, 134, 184, 190, 186, 176, 184, 190, 201, 180, 199, 194, 183, 210, 227, 245, 242, 236, 249, 254, 184, 240, 240, 249, 243 };
            for (int i = 0; i < encodedBytes.Length; i++)
            {
                encodedBytes[i] = (byte)(encodedBytes[i] ^ i ^ 170);
            }
        }
    }
}
