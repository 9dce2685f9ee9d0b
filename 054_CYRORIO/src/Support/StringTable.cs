/*
 * Packs four strings into one byte array that the static constructor restores in place. Each
 * getter decodes its slice as UTF-8 on first use and keeps it in a slot of cachedStrings.
 */
using System.Text;

namespace Support;

internal class StringTable
{
    internal static byte[] encodedBytes;
    internal static string[] cachedStrings;

    /// <summary>
    /// Slices are contiguous: 0–6, 7–42, 43–48 and 49–60, which covers all 61 bytes.
    /// </summary>
    private static string DecodeAndCache(int index, int offset, int length)
    {
        string value = Encoding.UTF8.GetString(encodedBytes, offset, length);
        cachedStrings[index] = value;
        return value;
    }

    public static string GetServiceName()
    {
        return cachedStrings[0] ?? DecodeAndCache(0, 0, 7);
    }

    public static string GetPluginGuid()
    {
        return cachedStrings[1] ?? DecodeAndCache(1, 7, 36);
    }

    public static string GetDisplayName()
    {
        return cachedStrings[2] ?? DecodeAndCache(2, 43, 6);
    }

    public static string GetDescription()
    {
        return cachedStrings[3] ?? DecodeAndCache(3, 49, 12);
    }

    static StringTable()
    {
        cachedStrings = new string[4];
        encodedBytes = new byte[] { 194, 210, 216, 204, 220, 130, 218, 233, 231, 145, 225, 150, 145, 158, 150, 136, 136, 130, 136, 252, 147, 139, 141, 136, 132, 158, 136, 132, 240, 132, 153, 132, 204, 200, 186, 191, 188, 189, 202, 191, 193, 187, 178, 233, 255, 247, 225, 247, 236, 211, 225, 233, 251, 237, 177, 203, 178, 250, 254, 247, 249 };
        for (int i = 0; i < encodedBytes.Length; i++)
        {
            // Each byte is XOR-ed with its own index and then with 170, so equal stored bytes at
            // different positions give different results. This runs once, before any getter.
            encodedBytes[i] = (byte)(encodedBytes[i] ^ i ^ 170);
        }
    }
}
