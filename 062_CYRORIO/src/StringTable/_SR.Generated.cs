namespace StringTable
{
	/// <summary>
	/// The layout attribute does not affect how this class is used here, because every member is
	/// static and so is not part of any instance layout.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
	internal class StringResources
	{
		/// <summary>
		/// This starts as the encoded table and is rewritten in place by the static constructor.
		/// After that it holds UTF-8 bytes, and Decode slices it by byte offset and byte length. It
		/// must not be changed after construction, or cached and uncached entries could disagree.
		/// </summary>
		internal static byte[] EncodedBytes;

		/// <summary>
		/// There is one slot per accessor, and each slot is indexed by the number in the accessor's
		/// name. A null slot means the entry has not been decoded yet. Once a slot is filled, it is
		/// returned on every later call without touching the byte table.
		/// </summary>
		internal static string[] StringCache;

		/// <summary>
		/// The offset and length are counted in UTF-8 bytes, not in characters. A slice must start
		/// and end on character boundaries. If a slice cuts a multi-byte sequence, the decoder
		/// substitutes replacement characters instead of throwing. An offset plus length past the
		/// end of the table throws ArgumentOutOfRangeException.
		/// </summary>
		private static string Decode(int index, int offset, int length)
		{
			// This runs only after the static constructor has finished, because the runtime
			// completes the type initializer before any static member is used. So it always sees
			// the XOR-decoded bytes and never the encoded ones.
			string text = System.Text.Encoding.UTF8.GetString(EncodedBytes, offset, length);
			// No lock is taken. Two threads that miss the cache at the same moment both decode the
			// same slice and both store it. The strings they produce are equal, so the second
			// write changes nothing visible.
			StringCache[index] = text;
			return text;
		}

		/// <summary>
		/// Every accessor follows the same rule: its start offset equals the previous entry's
		/// offset plus length. For example, entry 0 covers byte 0, entry 1 starts at 1 and covers 7
		/// bytes, and entry 2 starts at 8. Inserting, removing or resizing an entry means shifting
		/// every later offset.
		/// </summary>
		public static string Text00()
		{
			// No length is zero, so a decoded string is never null. After its first call, each
			// accessor hits the cache.
			return StringCache[0] ?? Decode(0, 0, 1);
		}

		public static string Text01()
		{
			return StringCache[1] ?? Decode(1, 1, 7);
		}

		public static string Text02()
		{
			return StringCache[2] ?? Decode(2, 8, 1);
		}

		public static string Text03()
		{
			return StringCache[3] ?? Decode(3, 9, 5);
		}

		public static string Text04()
		{
			return StringCache[4] ?? Decode(4, 14, 1);
		}

		public static string Text05()
		{
			return StringCache[5] ?? Decode(5, 15, 8);
		}

		public static string Text06()
		{
			return StringCache[6] ?? Decode(6, 23, 1);
		}

		public static string Text07()
		{
			return StringCache[7] ?? Decode(7, 24, 9);
		}

		public static string Text08()
		{
			return StringCache[8] ?? Decode(8, 33, 1);
		}

		public static string Text09()
		{
			return StringCache[9] ?? Decode(9, 34, 8);
		}

		public static string Text10()
		{
			return StringCache[10] ?? Decode(10, 42, 1);
		}

		public static string Text11()
		{
			return StringCache[11] ?? Decode(11, 43, 9);
		}

		public static string Text12()
		{
			return StringCache[12] ?? Decode(12, 52, 1);
		}

		public static string Text13()
		{
			return StringCache[13] ?? Decode(13, 53, 8);
		}

		public static string Text14()
		{
			return StringCache[14] ?? Decode(14, 61, 1);
		}

		public static string Text15()
		{
			return StringCache[15] ?? Decode(15, 62, 9);
		}

		public static string Text16()
		{
			return StringCache[16] ?? Decode(16, 71, 1);
		}

		public static string Text17()
		{
			return StringCache[17] ?? Decode(17, 72, 6);
		}

		public static string Text18()
		{
			return StringCache[18] ?? Decode(18, 78, 1);
		}

		public static string Text19()
		{
			return StringCache[19] ?? Decode(19, 79, 7);
		}

		public static string Text20()
		{
			return StringCache[20] ?? Decode(20, 86, 2);
		}

		public static string Text21()
		{
			// At 17 bytes this entry is longer than its neighbours. Its length is still counted in
			// bytes, so it may hold fewer characters if any are multi-byte.
			return StringCache[21] ?? Decode(21, 88, 17);
		}

		public static string Text22()
		{
			return StringCache[22] ?? Decode(22, 105, 2);
		}

		public static string Text23()
		{
			return StringCache[23] ?? Decode(23, 107, 15);
		}

		public static string Text24()
		{
			return StringCache[24] ?? Decode(24, 122, 4);
		}

		public static string Text25()
		{
			return StringCache[25] ?? Decode(25, 126, 8);
		}

		public static string Text26()
		{
			return StringCache[26] ?? Decode(26, 134, 6);
		}

		public static string Text27()
		{
			return StringCache[27] ?? Decode(27, 140, 16);
		}

		public static string Text28()
		{
			return StringCache[28] ?? Decode(28, 156, 26);
		}

		public static string Text29()
		{
			return StringCache[29] ?? Decode(29, 182, 34);
		}

		public static string Text30()
		{
			return StringCache[30] ?? Decode(30, 216, 46);
		}

		public static string Text31()
		{
			return StringCache[31] ?? Decode(31, 262, 96);
		}

		public static string Text32()
		{
			return StringCache[32] ?? Decode(32, 358, 85);
		}

		public static string Text33()
		{
			return StringCache[33] ?? Decode(33, 443, 68);
		}

		public static string Text34()
		{
			return StringCache[34] ?? Decode(34, 511, 62);
		}

		public static string Text35()
		{
			return StringCache[35] ?? Decode(35, 573, 13);
		}

		public static string Text36()
		{
			return StringCache[36] ?? Decode(36, 586, 39);
		}

		public static string Text37()
		{
			return StringCache[37] ?? Decode(37, 625, 110);
		}

		public static string Text38()
		{
			return StringCache[38] ?? Decode(38, 735, 19);
		}

		public static string Text39()
		{
			return StringCache[39] ?? Decode(39, 754, 13);
		}

		public static string Text40()
		{
			return StringCache[40] ?? Decode(40, 767, 2);
		}

		public static string Text41()
		{
			return StringCache[41] ?? Decode(41, 769, 47);
		}

		public static string Text42()
		{
			return StringCache[42] ?? Decode(42, 816, 2);
		}

		public static string Text43()
		{
			return StringCache[43] ?? Decode(43, 818, 44);
		}

		public static string Text44()
		{
			return StringCache[44] ?? Decode(44, 862, 2);
		}

		public static string Text45()
		{
			return StringCache[45] ?? Decode(45, 864, 59);
		}

		public static string Text46()
		{
			return StringCache[46] ?? Decode(46, 923, 2);
		}

		public static string Text47()
		{
			return StringCache[47] ?? Decode(47, 925, 73);
		}

		public static string Text48()
		{
			return StringCache[48] ?? Decode(48, 998, 2);
		}

		public static string Text49()
		{
			return StringCache[49] ?? Decode(49, 1000, 65);
		}

		public static string Text50()
		{
			return StringCache[50] ?? Decode(50, 1065, 2);
		}

		public static string Text51()
		{
			return StringCache[51] ?? Decode(51, 1067, 45);
		}

		public static string Text52()
		{
			return StringCache[52] ?? Decode(52, 1112, 2);
		}

		public static string Text53()
		{
			return StringCache[53] ?? Decode(53, 1114, 34);
		}

		public static string Text54()
		{
			return StringCache[54] ?? Decode(54, 1148, 2);
		}

		public static string Text55()
		{
			return StringCache[55] ?? Decode(55, 1150, 28);
		}

		public static string Text56()
		{
			return StringCache[56] ?? Decode(56, 1178, 2);
		}

		public static string Text57()
		{
			return StringCache[57] ?? Decode(57, 1180, 27);
		}

		public static string Text58()
		{
			return StringCache[58] ?? Decode(58, 1207, 2);
		}

		public static string Text59()
		{
			// This is the longest single entry, 145 bytes. It spans bytes 1209 through 1353, and
			// the next entry starts at 1354.
			return StringCache[59] ?? Decode(59, 1209, 145);
		}

		public static string Text60()
		{
			return StringCache[60] ?? Decode(60, 1354, 2);
		}

		public static string Text61()
		{
			return StringCache[61] ?? Decode(61, 1356, 18);
		}

		public static string Text62()
		{
			return StringCache[62] ?? Decode(62, 1374, 2);
		}

		public static string Text63()
		{
			return StringCache[63] ?? Decode(63, 1376, 91);
		}

		public static string Text64()
		{
			return StringCache[64] ?? Decode(64, 1467, 2);
		}

		public static string Text65()
		{
			return StringCache[65] ?? Decode(65, 1469, 90);
		}

		public static string Text66()
		{
			return StringCache[66] ?? Decode(66, 1559, 2);
		}

		public static string Text67()
		{
			return StringCache[67] ?? Decode(67, 1561, 38);
		}

		public static string Text68()
		{
			return StringCache[68] ?? Decode(68, 1599, 2);
		}

		public static string Text69()
		{
			return StringCache[69] ?? Decode(69, 1601, 2);
		}

		public static string Text70()
		{
			return StringCache[70] ?? Decode(70, 1603, 44);
		}

		public static string Text71()
		{
			return StringCache[71] ?? Decode(71, 1647, 2);
		}

		public static string Text72()
		{
			return StringCache[72] ?? Decode(72, 1649, 32);
		}

		public static string Text73()
		{
			return StringCache[73] ?? Decode(73, 1681, 2);
		}

		public static string Text74()
		{
			return StringCache[74] ?? Decode(74, 1683, 78);
		}

		public static string Text75()
		{
			return StringCache[75] ?? Decode(75, 1761, 2);
		}

		public static string Text76()
		{
			return StringCache[76] ?? Decode(76, 1763, 60);
		}

		public static string Text77()
		{
			return StringCache[77] ?? Decode(77, 1823, 2);
		}

		public static string Text78()
		{
			return StringCache[78] ?? Decode(78, 1825, 79);
		}

		public static string Text79()
		{
			return StringCache[79] ?? Decode(79, 1904, 13);
		}

		public static string Text80()
		{
			return StringCache[80] ?? Decode(80, 1917, 7);
		}

		public static string Text81()
		{
			return StringCache[81] ?? Decode(81, 1924, 10);
		}

		public static string Text82()
		{
			return StringCache[82] ?? Decode(82, 1934, 27);
		}

		public static string Text83()
		{
			return StringCache[83] ?? Decode(83, 1961, 4);
		}

		public static string Text84()
		{
			return StringCache[84] ?? Decode(84, 1965, 13);
		}

		public static string Text85()
		{
			return StringCache[85] ?? Decode(85, 1978, 21);
		}

		public static string Text86()
		{
			return StringCache[86] ?? Decode(86, 1999, 10);
		}

		public static string Text87()
		{
			return StringCache[87] ?? Decode(87, 2009, 18);
		}

		public static string Text88()
		{
			return StringCache[88] ?? Decode(88, 2027, 22);
		}

		public static string Text89()
		{
			return StringCache[89] ?? Decode(89, 2049, 9);
		}

		public static string Text90()
		{
			return StringCache[90] ?? Decode(90, 2058, 10);
		}

		public static string Text91()
		{
			return StringCache[91] ?? Decode(91, 2068, 10);
		}

		public static string Text92()
		{
			return StringCache[92] ?? Decode(92, 2078, 8);
		}

		public static string Text93()
		{
			return StringCache[93] ?? Decode(93, 2086, 8);
		}

		public static string Text94()
		{
			return StringCache[94] ?? Decode(94, 2094, 15);
		}

		public static string Text95()
		{
			return StringCache[95] ?? Decode(95, 2109, 13);
		}

		public static string Text96()
		{
			return StringCache[96] ?? Decode(96, 2122, 12);
		}

		public static string Text97()
		{
			// The last entry ends at 2134 + 16 = 2150. The byte table therefore has to hold at
			// least 2150 bytes, or this call throws on first use.
			return StringCache[97] ?? Decode(97, 2134, 16);
		}

		/// <summary>
		/// The runtime runs this exactly once, before the first access to any static member. The
		/// cache and the decoded table therefore exist before any accessor can run.
		/// </summary>
		static StringResources()
		{
			// The size must match the number of accessors, Text00 through Text97. An index of 98
			// or more throws IndexOutOfRangeException.
			StringCache = new string[98];
			EncodedBytes = new byte[] { 154, 254, 198, 194, 192, 192, 219, 195, 147, 236, 212, 201, 195, 213, 150, 235, 213, 155, 253, 203, 204, 208, 206, 142, 254, 220, 199, 145, 230, 214, 196, 208, 248, 191, 198, 230, 174, 223, 237, 253, 231, 241, 181, 205, 233, 240, 164, 209, 245, 245, 253, 235, 168, 209, 243, 189, 198, 252, 254, 244, 228, 160, 208, 250, 133, 153, 200, 166, 158, 138, 130, 213, 168, 130, 141, 140, 131, 131, 221, 170, 156, 157, 148, 144, 144, 154, 205, 205, 161, 150, 130, 135, 159, 148, 145, 213, 152, 174, 185, 188, 171, 188, 184, 168, 166, 242, 241, 142, 179, 179, 180, 176, 174, 251, 154, 176, 176, 255, 154, 168, 190, 191, 153, 181, 186, 178, 132, 167, 67, 69, 92, 64, 64, 72, 123, 76, 80, 78, 85, 81, 117, 83, 75, 85, 74, 94, 92, 25, 110, 77, 85, 83, 70, 90, 94, 86, 114, 82, 66, 92, 105, 110, 40, 96, 125, 47, 123, 98, 112, 104, 105, 111, 97, 39, 116, 119, 117, 107, 125, 107, 114, 102, 88, 120, 100, 122, 115, 116, 54, 126, 103, 53, 4, 4, 28, 73, 13, 0, 2, 11, 11, 4, 21, 19, 3, 3, 68, 6, 21, 9, 10, 28, 29, 11, 16, 4, 37, 26, 30, 21, 25, 0, 7, 85, 41, 42, 38, 39, 33, 59, 108, 33, 45, 34, 36, 97, 50, 47, 33, 101, 62, 41, 49, 47, 59, 45, 124, 59, 61, 33, 112, 37, 62, 62, 39, 117, 206, 206, 222, 192, 205, 202, 232, 223, 203, 213, 197, 211, 134, 193, 203, 215, 154, 207, 208, 208, 205, 159, 216, 216, 196, 218, 211, 212, 150, 218, 221, 210, 226, 255, 168, 235, 235, 175, 239, 226, 240, 241, 245, 241, 242, 226, 224, 169, 186, 244, 234, 185, 234, 247, 249, 189, 225, 234, 227, 229, 243, 250, 180, 248, 139, 146, 200, 139, 139, 207, 128, 130, 149, 195, 143, 143, 198, 138, 129, 136, 149, 137, 129, 217, 145, 141, 220, 146, 134, 155, 149, 131, 214, 133, 145, 134, 165, 190, 186, 170, 171, 188, 136, 168, 180, 170, 163, 164, 230, 174, 183, 229, 180, 180, 172, 249, 169, 176, 174, 182, 187, 189, 183, 241, 166, 165, 187, 165, 79, 89, 68, 80, 0, 15, 99, 67, 71, 3, 79, 71, 6, 78, 80, 86, 26, 95, 74, 80, 72, 90, 78, 78, 18, 92, 66, 17, 66, 95, 81, 21, 120, 110, 111, 96, 125, 123, 126, 116, 34, 110, 105, 102, 110, 115, 36, 103, 127, 59, 123, 118, 108, 109, 105, 109, 102, 118, 116, 85, 100, 126, 98, 112, 24, 75, 14, 6, 28, 79, 24, 5, 7, 67, 4, 4, 16, 14, 7, 0, 90, 9, 29, 8, 11, 22, 14, 24, 1, 83, 17, 81, 4, 18, 7, 26, 63, 57, 43, 44, 110, 59, 36, 44, 54, 99, 23, 40, 40, 35, 43, 50, 41, 123, 59, 56, 48, 49, 51, 41, 114, 62, 49, 63, 55, 48, 49, 23, 197, 196, 220, 137, 205, 192, 194, 203, 203, 196, 213, 211, 199, 211, 205, 202, 212, 155, 222, 214, 204, 159, 200, 213, 215, 147, 212, 212, 192, 222, 215, 208, 170, 232, 231, 231, 232, 227, 229, 238, 246, 240, 160, 246, 239, 243, 236, 165, 245, 239, 240, 252, 236, 191, 248, 248, 228, 250, 243, 244, 229, 212, 245, 251, 132, 132, 156, 201, 136, 134, 128, 153, 135, 145, 164, 147, 143, 145, 129, 151, 218, 151, 151, 152, 154, 154, 142, 221, 148, 156, 130, 209, 130, 159, 145, 213, 174, 174, 190, 160, 173, 170, 236, 164, 177, 227, 173, 168, 181, 180, 173, 171, 189, 159, 189, 175, 183, 188, 185, 253, 187, 160, 240, 191, 185, 163, 244, 162, 69, 89, 67, 64, 64, 72, 12, 93, 80, 76, 80, 68, 84, 75, 93, 11, 26, 111, 80, 92, 30, 92, 83, 83, 70, 65, 95, 93, 90, 94, 90, 82, 42, 109, 97, 123, 99, 120, 109, 127, 103, 35, 105, 114, 38, 110, 106, 102, 117, 105, 106, 124, 125, 107, 112, 100, 50, 97, 117, 97, 121, 101, 96, 124, 4, 12, 72, 29, 6, 10, 76, 31, 7, 16, 15, 20, 20, 4, 1, 22, 90, 29, 23, 11, 94, 11, 20, 24, 82, 23, 21, 7, 31, 20, 17, 49, 47, 61, 33, 42, 43, 111, 47, 44, 44, 45, 47, 53, 102, 52, 48, 36, 40, 47, 28, 60, 40, 54, 63, 56, 114, 53, 49, 56, 58, 50, 48, 100, 152, 239, 205, 223, 199, 204, 201, 141, 193, 194, 206, 207, 201, 211, 132, 195, 211, 213, 220, 153, 219, 209, 211, 200, 213, 219, 144, 215, 196, 210, 209, 149, 248, 238, 251, 230, 251, 253, 239, 232, 241, 163, 244, 238, 166, 242, 247, 224, 171, 168, 207, 240, 240, 251, 243, 234, 225, 179, 243, 240, 248, 249, 251, 225, 202, 157, 141, 155, 135, 137, 149, 205, 150, 139, 133, 193, 130, 130, 146, 140, 153, 158, 223, 138, 222, 141, 153, 142, 157, 134, 130, 146, 147, 132, 197, 193, 142, 174, 190, 160, 173, 170, 236, 174, 163, 173, 174, 174, 178, 231, 179, 170, 168, 176, 248, 169, 172, 176, 172, 184, 160, 191, 169, 241, 163, 185, 160, 188, 70, 11, 92, 65, 75, 15, 79, 66, 79, 83, 85, 85, 67, 85, 4, 76, 73, 27, 74, 92, 77, 75, 93, 79, 70, 86, 84, 0, 3, 115, 81, 67, 99, 104, 109, 41, 103, 124, 44, 99, 109, 119, 32, 118, 105, 117, 111, 108, 116, 124, 56, 105, 108, 112, 108, 120, 96, 127, 105, 49, 114, 98, 113, 53, 30, 4, 72, 8, 78, 31, 3, 30, 17, 10, 2, 13, 3, 71, 22, 0, 90, 86, 88, 28, 16, 10, 17, 24, 0, 18, 4, 24, 25, 25, 84, 5, 56, 36, 42, 37, 43, 34, 125, 123, 21, 42, 46, 37, 41, 48, 55, 101, 57, 58, 54, 55, 49, 43, 124, 52, 54, 54, 62, 37, 63, 49, 45, 117, 203, 199, 196, 137, 193, 201, 140, 217, 202, 198, 128, 211, 195, 212, 203, 208, 200, 216, 221, 202, 158, 203, 212, 220, 198, 147, 196, 217, 211, 151, 208, 208, 252, 226, 235, 236, 174, 250, 255, 232, 241, 178, 183, 197, 227, 241, 237, 230, 255, 187, 241, 234, 190, 237, 249, 236, 231, 246, 227, 229, 255, 249, 243, 181, 139, 133, 200, 156, 128, 132, 130, 130, 149, 141, 192, 147, 131, 148, 139, 144, 136, 152, 157, 217, 138, 134, 140, 152, 195, 203, 180, 148, 128, 158, 151, 144, 234, 175, 186, 160, 184, 170, 190, 190, 226, 174, 181, 178, 178, 231, 166, 160, 250, 169, 189, 176, 176, 172, 168, 188, 190, 191, 181, 181, 231, 238, 146, 180, 67, 71, 93, 91, 75, 15, 89, 94, 75, 77, 71, 1, 82, 79, 65, 5, 108, 67, 124, 25, 82, 80, 93, 89, 87, 65, 2, 1, 100, 82, 83, 92, 121, 127, 122, 112, 46, 98, 101, 106, 106, 119, 32, 99, 99, 39, 103, 106, 104, 105, 109, 105, 106, 122, 120, 47, 35, 64, 105, 98, 98, 114, 121, 53, 12, 10, 1, 5, 27, 29, 9, 87, 66, 55, 18, 24, 70, 4, 12, 4, 20, 28, 17, 23, 25, 95, 8, 21, 23, 83, 20, 3, 31, 1, 17, 7, 106, 45, 39, 59, 110, 59, 36, 36, 49, 99, 36, 36, 48, 46, 39, 32, 116, 123, 17, 63, 126, 43, 52, 60, 38, 115, 52, 62, 51, 36, 116, 59, 197, 223, 136, 222, 193, 221, 199, 129, 130, 208, 197, 196, 134, 222, 203, 208, 200, 155, 208, 216, 204, 219, 203, 220, 192, 214, 144, 213, 217, 212, 193, 216, 239, 229, 252, 232, 250, 230, 227, 227, 172, 163, 215, 232, 232, 227, 235, 242, 233, 187, 241, 234, 190, 237, 249, 240, 253, 229, 249, 255, 241, 183, 224, 253, 131, 152, 200, 141, 139, 153, 133, 142, 135, 205, 210, 211, 162, 130, 146, 140, 153, 158, 216, 144, 141, 223, 152, 148, 129, 146, 146, 157, 147, 147, 198, 198, 153, 178, 187, 189, 171, 162, 236, 171, 163, 170, 172, 180, 180, 162, 234, 140, 188, 251, 187, 177, 191, 177, 187, 180, 188, 180, 240, 165, 190, 178, 244, 177, 79, 93, 65, 74, 75, 15, 72, 95, 75, 85, 69, 83, 6, 78, 87, 5, 83, 85, 93, 95, 88, 90, 95, 73, 91, 69, 85, 29, 22, 68, 81, 80, 42, 127, 96, 108, 46, 103, 109, 127, 102, 116, 97, 115, 99, 39, 96, 106, 121, 110, 117, 124, 112, 107, 125, 105, 123, 124, 126, 35, 34, 83, 113, 99, 3, 8, 13, 73, 7, 28, 76, 3, 13, 23, 64, 17, 20, 2, 23, 0, 20, 15, 84, 89, 16, 16, 8, 93, 5, 28, 2, 26, 31, 25, 19, 85, 58, 57, 39, 57, 43, 61, 32, 52, 110, 99, 47, 51, 102, 35, 43, 32, 41, 123, 54, 54, 42, 127, 52, 60, 36, 54, 112, 48, 58, 59, 116, 58, 204, 139, 193, 221, 221, 143, 200, 223, 203, 213, 197, 211, 213, 135, 205, 203, 201, 207, 217, 213, 210, 218, 216, 143, 135, 228, 217, 223, 210, 216, 195, 198, 170, 226, 251, 169, 253, 251, 229, 225, 238, 163, 243, 228, 242, 243, 237, 235, 253, 187, 237, 233, 190, 235, 244, 248, 178, 247, 245, 231, 255, 244, 241, 167, 220, 217, 223, 173, 139, 153, 133, 142, 135, 195, 132, 142, 131, 148, 196, 139, 149, 143, 216, 145, 159, 137, 153, 221, 132, 146, 156, 152, 146, 215, 152, 154, 173, 235, 171, 166, 160, 169, 165, 170, 183, 177, 161, 181, 175, 168, 170, 247, 226, 159, 189, 175, 183, 188, 185, 253, 182, 161, 185, 167, 179, 165, 167, 245, 75, 89, 77, 9, 64, 64, 88, 13, 75, 77, 83, 85, 71, 75, 72, 64, 94, 9, 1, 125, 91, 73, 85, 94, 87, 19, 89, 66, 22, 83, 93, 70, 107, 105, 100, 108, 106, 33, 44, 89, 106, 102, 32, 101, 99, 113, 109, 102, 127, 59, 126, 112, 108, 114, 107, 124, 96, 118, 48, 117, 127, 115, 52, 123, 5, 31, 72, 25, 28, 0, 26, 4, 6, 6, 64, 21, 14, 2, 68, 23, 31, 10, 13, 16, 12, 26, 24, 93, 0, 22, 3, 30, 3, 5, 23, 16, 57, 120, 120, 13, 43, 57, 37, 46, 39, 99, 41, 50, 102, 50, 55, 44, 52, 60, 120, 56, 48, 127, 21, 15, 3, 115, 34, 52, 37, 56, 33, 39, 201, 206, 136, 221, 198, 206, 216, 141, 195, 205, 207, 213, 206, 194, 214, 133, 222, 222, 206, 208, 221, 218, 156, 212, 193, 147, 197, 194, 223, 217, 211, 134, 187, 207, 237, 255, 231, 236, 233, 173, 235, 240, 160, 239, 233, 243, 164, 242, 245, 233, 243, 240, 240, 248, 188, 237, 224, 252, 224, 244, 228, 251, 237, 187, 202, 188, 129, 135, 138, 128, 155, 158, 194, 128, 129, 143, 136, 136, 144, 197, 150, 148, 153, 157, 222, 139, 148, 152, 210, 129, 149, 128, 131, 158, 134, 144, 174, 235, 172, 172, 184, 166, 175, 168, 226, 167, 178, 168, 176, 162, 182, 182, 137, 184, 176, 188, 186, 170, 176, 184, 182, 144, 177, 189, 186, 144, 177, 161, 99, 69, 78, 70, 92, 64, 67, 89, 126, 96, 105, 108, 112, 21, 119, 96, 118, 126, 123, 109, 30, 21, 28, 123, 96, 124, 125, 17, 97, 94, 90, 6, 56, 84, 88, 123, 103, 97, 120, 104, 112, 77, 97, 108, 99, 87, 118, 108, 116, 111, 125, 107, 77, 107, 125, 105, 103, 96, 85, 105, 98, 114, 122, 113, 15, 15, 56, 27, 7, 1, 24, 8, 16, 48, 20, 0, 18, 18, 23, 54, 14, 26, 12, 12, 13, 54, 18, 27, 29, 55, 21, 5, 19, 20, 0, 16, 46, 14, 58, 59, 33, 61, 31, 57, 35, 55, 37, 2, 41, 41, 34, 44, 61, 22, 57, 55, 63, 56, 57, 47, 23, 33, 34, 62, 36, 20, 59, 49, 207, 248, 192, 200, 220, 202, 226, 204, 207, 198, 243, 216, 213, 211, 193, 200, 244, 218, 213, 220, 250, 205, 213, 203, 215, 193, 254, 208, 219, 210, 240, 208, 252, 226, 235, 236, 199, 203, 192, 226, 225, 226, 244, 232, 233, 233, 208, 236, 247, 254, 215, 255, 210, 254, 239, 233, 192, 246, 227, 244, 226, 219, 245, 230, 158, 174, 154, 155, 129, 157, 175, 130, 134, 134, 165, 147, 148, 136, 150, 166, 150, 158, 153, 139, 155, 155, 185, 143, 128, 156, 130, 181, 147, 132, 151, 135, 163, 187, 188, 160, 161, 161 };
			// The bytes are decoded in place, not copied. XOR is its own inverse, so running this
			// loop a second time would bring back the encoded bytes. It must run once and only
			// once.
			for (int position = 0; position < EncodedBytes.Length; position++)
			{
				// The key for each byte is its position XORed with 170, keeping only the low 8
				// bits. Because of the truncation, the key repeats every 256 positions. For
				// example, at position 300 the value 300 ^ 170 is 390, which truncates to 134.
				// That is the same key as position 44, since 44 ^ 170 is also 134.
				EncodedBytes[position] = (byte)(EncodedBytes[position] ^ position ^ 170);
			}
		}
	}
}
