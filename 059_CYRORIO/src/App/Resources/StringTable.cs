/*
 * Supplies 79 text values by slot number, each through an accessor that returns a cached string or
 * builds it on first use. The static constructor allocates the cache and restores the embedded
 * byte array in place, XOR-ing each byte with its own position and a fixed constant. Each accessor
 * passes Decode its slot number plus a byte offset and byte length into that array. Decode turns
 * that range into a UTF-8 string and stores it in the matching slot, so later calls skip the
 * conversion. The ranges sit back to back in accessor order, each offset being the previous offset
 * plus the previous length, ending at 1169 + 5 = 1174.
 */
namespace App.Resources
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    internal class StringTable
    {
        /// <summary>
        /// Holds the UTF-8 bytes for every entry, concatenated without separators; only the offset
        /// and length passed by each accessor mark where one entry ends and the next begins. Its
        /// contents are usable only after the static constructor's in-place pass has run.
        /// </summary>
        internal static byte[] EncodedData;
        /// <summary>
        /// One slot per accessor (0 to 78); a null slot means that entry has not been converted
        /// yet, and any non-null value is returned as is from then on.
        /// </summary>
        internal static string[] CachedStrings;
        
        /// <summary>
        /// Called only on a cache miss. The index picks the cache slot, while offset and count are
        /// byte positions in EncodedData, not character positions. Accessors rely on it returning
        /// the same reference it stores, so a first call and a cached call give identical results.
        /// </summary>
        private static string Decode(int index, int offset, int count)
        {
            // Count is a byte length, so an entry containing multi-byte UTF-8 characters yields
            // fewer chars than its count. A range that ran past the array end would make GetString
            // throw, which is why each offset and length must stay in step with the array.
            string value = System.Text.Encoding.UTF8.GetString(EncodedData, offset, count);
            // Storing before returning means the `??` in the accessor finds a value on the next
            // call, so each range is converted at most once per slot unless two first calls
            // overlap.
            CachedStrings[index] = value;
            return value;
        }

        /// <summary>
        /// Each accessor follows the same pattern: read the cache slot and fall back to Decode only
        /// when it is null. For example, entry 0 covers bytes 0 to 12 (13 bytes), and entry 1
        /// starts at 13 = 0 + 13.
        /// </summary>
        public static string ResourceText00() { return CachedStrings[0] ?? Decode(0, 0, 13); }
        /// <summary>
        /// Worked step for the chaining rule: offset 13 plus length 4 gives 17, which is exactly
        /// where entry 2 begins on the next line. Editing one length means shifting every later
        /// offset by the same amount.
        /// </summary>
        public static string ResourceText01() { return CachedStrings[1] ?? Decode(1, 13, 4); }
        public static string ResourceText02() { return CachedStrings[2] ?? Decode(2, 17, 4); }
        public static string ResourceText03() { return CachedStrings[3] ?? Decode(3, 21, 17); }
        public static string ResourceText04() { return CachedStrings[4] ?? Decode(4, 38, 18); }
        public static string ResourceText05() { return CachedStrings[5] ?? Decode(5, 56, 7); }
        public static string ResourceText06() { return CachedStrings[6] ?? Decode(6, 63, 12); }
        public static string ResourceText07() { return CachedStrings[7] ?? Decode(7, 75, 2); }
        public static string ResourceText08() { return CachedStrings[8] ?? Decode(8, 77, 7); }
        public static string ResourceText09() { return CachedStrings[9] ?? Decode(9, 84, 5); }
        public static string ResourceText10() { return CachedStrings[10] ?? Decode(10, 89, 3); }
        public static string ResourceText11() { return CachedStrings[11] ?? Decode(11, 92, 7); }
        public static string ResourceText12() { return CachedStrings[12] ?? Decode(12, 99, 9); }
        public static string ResourceText13() { return CachedStrings[13] ?? Decode(13, 108, 1); }
        public static string ResourceText14() { return CachedStrings[14] ?? Decode(14, 109, 5); }
        /// <summary>
        /// Entry 15 spans bytes 114 to 143, and entry 16 picks up at 144 = 114 + 30. The slot index
        /// and the method suffix match here, as they do for every accessor, so the cache array must
        /// keep at least 79 slots.
        /// </summary>
        public static string ResourceText15() { return CachedStrings[15] ?? Decode(15, 114, 30); }
        public static string ResourceText16() { return CachedStrings[16] ?? Decode(16, 144, 5); }
        public static string ResourceText17() { return CachedStrings[17] ?? Decode(17, 149, 8); }
        public static string ResourceText18() { return CachedStrings[18] ?? Decode(18, 157, 39); }
        public static string ResourceText19() { return CachedStrings[19] ?? Decode(19, 196, 21); }
        public static string ResourceText20() { return CachedStrings[20] ?? Decode(20, 217, 24); }
        public static string ResourceText21() { return CachedStrings[21] ?? Decode(21, 241, 29); }
        public static string ResourceText22() { return CachedStrings[22] ?? Decode(22, 270, 47); }
        public static string ResourceText23() { return CachedStrings[23] ?? Decode(23, 317, 36); }
        public static string ResourceText24() { return CachedStrings[24] ?? Decode(24, 353, 13); }
        public static string ResourceText25() { return CachedStrings[25] ?? Decode(25, 366, 8); }
        /// <summary>
        /// A zero length gives an empty string, which is non-null, so it is cached and Decode is
        /// not called again for this slot. Its offset 374 equals the next entry's offset because no
        /// bytes are consumed.
        /// </summary>
        public static string ResourceText26() { return CachedStrings[26] ?? Decode(26, 374, 0); }
        /// <summary>
        /// Shares offset 374 with the previous entry, which is consistent only because that entry
        /// has length zero; 374 + 18 = 392 then feeds entry 28.
        /// </summary>
        public static string ResourceText27() { return CachedStrings[27] ?? Decode(27, 374, 18); }
        public static string ResourceText28() { return CachedStrings[28] ?? Decode(28, 392, 1); }
        public static string ResourceText29() { return CachedStrings[29] ?? Decode(29, 393, 11); }
        public static string ResourceText30() { return CachedStrings[30] ?? Decode(30, 404, 29); }
        public static string ResourceText31() { return CachedStrings[31] ?? Decode(31, 433, 4); }
        public static string ResourceText32() { return CachedStrings[32] ?? Decode(32, 437, 7); }
        public static string ResourceText33() { return CachedStrings[33] ?? Decode(33, 444, 4); }
        public static string ResourceText34() { return CachedStrings[34] ?? Decode(34, 448, 21); }
        public static string ResourceText35() { return CachedStrings[35] ?? Decode(35, 469, 6); }
        public static string ResourceText36() { return CachedStrings[36] ?? Decode(36, 475, 9); }
        public static string ResourceText37() { return CachedStrings[37] ?? Decode(37, 484, 11); }
        public static string ResourceText38() { return CachedStrings[38] ?? Decode(38, 495, 15); }
        public static string ResourceText39() { return CachedStrings[39] ?? Decode(39, 510, 7); }
        public static string ResourceText40() { return CachedStrings[40] ?? Decode(40, 517, 1); }
        public static string ResourceText41() { return CachedStrings[41] ?? Decode(41, 518, 13); }
        public static string ResourceText42() { return CachedStrings[42] ?? Decode(42, 531, 20); }
        public static string ResourceText43() { return CachedStrings[43] ?? Decode(43, 551, 24); }
        public static string ResourceText44() { return CachedStrings[44] ?? Decode(44, 575, 1); }
        public static string ResourceText45() { return CachedStrings[45] ?? Decode(45, 576, 9); }
        public static string ResourceText46() { return CachedStrings[46] ?? Decode(46, 585, 6); }
        /// <summary>
        /// Entry 47 is the longest range at 50 bytes (591 to 640). The next offset, 641, is
        /// computed from that length like every other entry.
        /// </summary>
        public static string ResourceText47() { return CachedStrings[47] ?? Decode(47, 591, 50); }
        public static string ResourceText48() { return CachedStrings[48] ?? Decode(48, 641, 3); }
        public static string ResourceText49() { return CachedStrings[49] ?? Decode(49, 644, 26); }
        public static string ResourceText50() { return CachedStrings[50] ?? Decode(50, 670, 9); }
        public static string ResourceText51() { return CachedStrings[51] ?? Decode(51, 679, 12); }
        public static string ResourceText52() { return CachedStrings[52] ?? Decode(52, 691, 25); }
        public static string ResourceText53() { return CachedStrings[53] ?? Decode(53, 716, 18); }
        public static string ResourceText54() { return CachedStrings[54] ?? Decode(54, 734, 12); }
        public static string ResourceText55() { return CachedStrings[55] ?? Decode(55, 746, 15); }
        public static string ResourceText56() { return CachedStrings[56] ?? Decode(56, 761, 9); }
        public static string ResourceText57() { return CachedStrings[57] ?? Decode(57, 770, 12); }
        public static string ResourceText58() { return CachedStrings[58] ?? Decode(58, 782, 22); }
        public static string ResourceText59() { return CachedStrings[59] ?? Decode(59, 804, 25); }
        public static string ResourceText60() { return CachedStrings[60] ?? Decode(60, 829, 17); }
        public static string ResourceText61() { return CachedStrings[61] ?? Decode(61, 846, 20); }
        public static string ResourceText62() { return CachedStrings[62] ?? Decode(62, 866, 30); }
        public static string ResourceText63() { return CachedStrings[63] ?? Decode(63, 896, 33); }
        public static string ResourceText64() { return CachedStrings[64] ?? Decode(64, 929, 14); }
        public static string ResourceText65() { return CachedStrings[65] ?? Decode(65, 943, 17); }
        public static string ResourceText66() { return CachedStrings[66] ?? Decode(66, 960, 6); }
        public static string ResourceText67() { return CachedStrings[67] ?? Decode(67, 966, 26); }
        public static string ResourceText68() { return CachedStrings[68] ?? Decode(68, 992, 15); }
        public static string ResourceText69() { return CachedStrings[69] ?? Decode(69, 1007, 21); }
        public static string ResourceText70() { return CachedStrings[70] ?? Decode(70, 1028, 18); }
        public static string ResourceText71() { return CachedStrings[71] ?? Decode(71, 1046, 15); }
        public static string ResourceText72() { return CachedStrings[72] ?? Decode(72, 1061, 23); }
        public static string ResourceText73() { return CachedStrings[73] ?? Decode(73, 1084, 14); }
        public static string ResourceText74() { return CachedStrings[74] ?? Decode(74, 1098, 20); }
        public static string ResourceText75() { return CachedStrings[75] ?? Decode(75, 1118, 1); }
        public static string ResourceText76() { return CachedStrings[76] ?? Decode(76, 1119, 31); }
        public static string ResourceText77() { return CachedStrings[77] ?? Decode(77, 1150, 19); }
        /// <summary>
        /// Last entry: bytes 1169 to 1173. Adding an entry means appending bytes after position
        /// 1174, adding an accessor with that offset, and enlarging CachedStrings so the new index
        /// fits.
        /// </summary>
        public static string ResourceText78() { return CachedStrings[78] ?? Decode(78, 1169, 5); }

        /// <summary>
        /// The runtime runs this once, before any static member of the class is first used. That
        /// guarantees the cache exists and the bytes are restored before any accessor or Decode
        /// touches them.
        /// </summary>
        static StringTable()
        {
            // Sized to 79 to match indices 0 to 78 used by the accessors; an index of 79 or more
            // would throw IndexOutOfRangeException on the cache read.
            CachedStrings = new string[79];
            // Stored in transformed form; the bytes only become valid UTF-8 after the loop below
            // has run. Positions in this literal are the positions the XOR step uses, so inserting
            // or removing a byte shifts the mask for every byte after it.
            EncodedData = new byte[] { 249, 200, 192, 204, 202, 218, 192, 200, 198, 224, 193, 205, 202, 235, 203, 196, 222, 232, 217, 207, 219, 251, 213, 206, 211, 209, 220, 212, 255, 196, 250, 208, 253, 216, 252, 232, 250, 234, 172, 248, 241, 226, 231, 228, 166, 247, 225, 247, 249, 254, 246, 237, 255, 248, 249, 167, 194, 246, 254, 245, 255, 249, 243, 212, 134, 142, 154, 157, 190, 138, 158, 142, 135, 141, 148, 174, 141, 176, 133, 151, 148, 146, 150, 158, 191, 147, 157, 143, 159, 189, 223, 176, 133, 129, 151, 157, 165, 184, 188, 233, 155, 188, 173, 170, 167, 227, 254, 225, 227, 143, 173, 162, 178, 251, 248, 140, 173, 190, 187, 184, 242, 177, 169, 241, 165, 178, 184, 176, 73, 95, 77, 77, 14, 95, 94, 66, 65, 70, 83, 82, 14, 66, 87, 12, 26, 93, 87, 75, 30, 31, 81, 84, 92, 70, 68, 84, 69, 23, 117, 89, 111, 121, 124, 41, 89, 78, 94, 67, 75, 77, 71, 59, 38, 87, 118, 106, 121, 126, 107, 106, 123, 108, 60, 113, 123, 96, 100, 49, 127, 100, 52, 112, 7, 27, 28, 16, 61, 10, 30, 27, 11, 0, 5, 32, 10, 2, 22, 17, 54, 18, 11, 13, 80, 21, 15, 18, 28, 60, 28, 21, 37, 18, 6, 3, 35, 40, 45, 8, 34, 42, 62, 57, 14, 42, 51, 53, 104, 45, 55, 42, 52, 0, 11, 60, 44, 41, 53, 62, 55, 18, 60, 52, 36, 35, 9, 117, 235, 199, 205, 219, 218, 143, 200, 196, 209, 194, 194, 205, 195, 195, 255, 246, 223, 201, 206, 208, 221, 218, 253, 209, 215, 193, 196, 236, 150, 217, 219, 149, 235, 231, 237, 251, 250, 252, 172, 249, 237, 163, 233, 239, 229, 235, 241, 225, 255, 187, 241, 247, 190, 236, 249, 233, 230, 250, 254, 246, 229, 204, 199, 240, 152, 157, 129, 138, 139, 174, 128, 136, 144, 151, 189, 193, 149, 130, 150, 147, 147, 152, 157, 217, 157, 144, 137, 147, 134, 211, 132, 158, 130, 150, 152, 207, 234, 152, 173, 187, 184, 166, 175, 168, 226, 176, 180, 160, 178, 162, 151, 177, 181, 171, 168, 188, 186, 255, 252, 245, 182, 186, 163, 161, 186, 182, 173, 176, 78, 11, 26, 25, 14, 64, 74, 13, 11, 3, 83, 68, 84, 81, 77, 70, 95, 19, 75, 16, 101, 108, 89, 79, 68, 90, 83, 84, 119, 91, 81, 71, 126, 86, 40, 122, 107, 125, 122, 100, 97, 102, 32, 114, 114, 104, 116, 63, 58, 122, 109, 109, 113, 76, 104, 114, 98, 99, 117, 117, 82, 114, 117, 113, 43, 39, 45, 59, 58, 79, 63, 57, 35, 55, 53, 50, 72, 71, 68, 43, 59, 54, 61, 67, 94, 95, 92, 52, 54, 73, 80, 81, 86, 36, 32, 52, 13, 14, 114, 105, 17, 46, 32, 40, 48, 55, 110, 43, 53, 40, 42, 4, 22, 30, 10, 13, 126, 19, 19, 28, 22, 26, 30, 22, 108, 119, 116, 17, 235, 255, 233, 147, 142, 143, 237, 225, 231, 241, 244, 129, 245, 230, 242, 236, 244, 252, 152, 226, 236, 250, 250, 239, 247, 224, 248, 236, 150, 244, 219, 217, 230, 238, 235, 253, 225, 253, 172, 173, 241, 247, 225, 243, 242, 169, 164, 213, 245, 247, 244, 240, 240, 248, 188, 237, 247, 225, 249, 254, 242, 183, 207, 200, 202, 143, 129, 154, 158, 128, 159, 136, 204, 177, 165, 178, 179, 171, 176, 166, 150, 148, 139, 156, 222, 158, 144, 145, 210, 151, 145, 133, 151, 215, 151, 154, 166, 167, 173, 170, 186, 160, 190, 190, 226, 162, 174, 165, 230, 134, 168, 160, 168, 175, 171, 247, 254, 143, 179, 177, 190, 186, 190, 182, 246, 164, 160, 186, 90, 104, 120, 124, 109, 127, 121, 108, 78, 70, 82, 85, 118, 85, 75, 70, 95, 72, 75, 92, 77, 115, 85, 78, 70, 29, 90, 66, 89, 89, 64, 93, 120, 110, 123, 97, 97, 99, 104, 78, 114, 118, 84, 105, 116, 98, 119, 109, 117, 119, 124, 109, 118, 109, 121, 110, 122, 124, 124, 117, 56, 122, 117, 109, 31, 24, 9, 14, 11, 31, 9, 31, 1, 6, 14, 21, 43, 6, 28, 38, 10, 14, 45, 10, 31, 24, 25, 45, 23, 1, 19, 20, 24, 3, 1, 6, 43, 44, 45, 57, 43, 61, 47, 40, 44, 55, 3, 49, 51, 18, 55, 36, 61, 62, 8, 60, 44, 60, 57, 51, 38, 35, 34, 62, 53, 50, 39, 38, 207, 216, 235, 217, 219, 255, 222, 194, 193, 198, 211, 210, 195, 212, 212, 215, 213, 216, 221, 202, 205, 218, 207, 147, 199, 192, 209, 214, 211, 199, 209, 199, 233, 238, 230, 253, 254, 253, 227, 238, 231, 240, 243, 228, 245, 169, 233, 228, 226, 238, 235, 248, 249, 250, 236, 248, 224, 240, 245, 255, 226, 228, 241, 249, 143, 136, 156, 140, 138, 159, 158, 130, 129, 134, 147, 146, 131, 148, 167, 149, 143, 168, 157, 149, 155, 156, 136, 152, 150, 163, 130, 158, 149, 146, 135, 134, 175, 184, 187, 172, 162, 170, 175, 185, 167, 167, 176, 179, 169, 164, 161, 182, 169, 190, 171, 247, 171, 172, 189, 186, 183, 163, 181, 163, 181, 178, 186, 161, 89, 78, 68, 76, 77, 91, 73, 73, 82, 81, 79, 66, 67, 84, 87, 64, 73, 21, 85, 88, 70, 74, 79, 92, 85, 86, 64, 84, 68, 84, 81, 91, 126, 100, 124, 97, 107, 125, 124, 127, 109, 96, 101, 114, 117, 98, 119, 70, 106, 110, 87, 109, 118, 122, 110, 77, 96, 124, 115, 116, 101, 100, 113, 102, 39, 14, 5, 6, 28, 22, 62, 44, 47, 34, 12, 4, 20, 19, 52, 23, 21, 24, 29, 10, 13, 26, 15, 49, 27, 0, 4, 95, 28, 4, 27, 27, 7, 46, 37, 38, 60, 54, 24, 37, 48, 38, 51, 41, 41, 43, 32, 8, 59, 35, 21, 60, 51, 48, 46, 36, 7, 32, 49, 54, 51, 7, 49, 39, 201, 206, 198, 221, 227, 202, 193, 194, 208, 218, 245, 210, 199, 192, 193, 245, 223, 201, 219, 220, 208, 203, 241, 216, 223, 220, 194, 200, 230, 197, 219, 214, 239, 248, 251, 236, 253, 194, 233, 224, 237, 241, 249, 210, 227, 235, 225, 230, 238, 254, 252, 201, 236, 240, 255, 248, 225, 224, 245, 226, 249, 227, 252, 240, 152, 187, 154, 134, 141, 138, 159, 158, 135, 144, 173, 132, 139, 136, 150, 156, 181, 143, 144, 156, 140, 175, 142, 146, 145, 150, 131, 130, 147, 132, 218, 174, 153, 174, 186, 191, 167, 172, 169, 140, 174, 166, 178, 181, 155, 231, 173, 171, 185, 183, 173, 189, 187, 255, 175, 184, 160, 165, 185, 178, 179, 247, 248, 245, 79, 69, 73, 75, 66, 74, 72, 13, 109, 109, 127, 114, 114, 104, 116, 31, 26, 79, 87, 77, 95, 83 };
            // The mask for position i is (i XOR 170) truncated to its low 8 bits by the byte cast.
            // For example, at i = 300 the low byte of i is 44, and 44 XOR 170 = 134, so that byte
            // is XOR-ed with 134. XOR is its own inverse, so running this loop a second time would
            // return the bytes to their stored form. The loop must stay inside the static
            // constructor so that it runs exactly once.
            for (int index = 0; index < EncodedData.Length; index++)
                EncodedData[index] = (byte)(EncodedData[index] ^ index ^ 170);
        }
    }
}
