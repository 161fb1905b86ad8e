/*
 * Holds 82 strings packed back to back in one byte array and hands each out lazily through its own
 * accessor. The static constructor creates an empty cache and the byte array, then rewrites every
 * byte in place with a position-dependent XOR, so accessors only ever read the rewritten bytes.
 * Each StringResourceNN accessor returns its cache slot when it is already filled; otherwise it
 * calls DecodeString with a fixed index, byte offset and byte count, which decodes that slice as
 * UTF-8, stores the result in the slot and returns it.
 */
using STE = global::System.Text;

namespace AppStrings
{
    /// <summary>
    /// LayoutKind.Auto lets the runtime choose the order of instance fields, but the class declares
    /// only static members, so no instance layout is involved.
    /// </summary>
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
    class StringTable
    {
        /// <summary>
        /// After the static constructor finishes, this holds the rewritten bytes that every
        /// accessor slices. Slices are laid end to end: each offset equals the previous offset plus
        /// the previous count (0 + 13 = 13 for index 1, 13 + 18 = 31 for index 2). The last slice,
        /// 1446 + 4, ends exactly at the array length of 1450.
        /// </summary>
        internal static byte[] Utf8Data;
        /// <summary>
        /// One slot per accessor, indexed 0 to 81. A null slot means the string has not been
        /// decoded yet. A non-null slot, even a zero-length one, is returned directly without
        /// touching the byte array again.
        /// </summary>
        internal static string[] StringCache;
        /// <summary>
        /// Called only from the accessors, each with its own index and a fixed offset and count.
        /// The offset and count are in bytes, not characters, so a slice with multi-byte UTF-8
        /// sequences yields a string shorter than its count. A slice that runs past the end of
        /// Utf8Data makes GetString throw ArgumentOutOfRangeException before anything is cached.
        /// </summary>
        static string DecodeString(int index, int offset, int count)
        {
            // Encoding.UTF8 replaces byte sequences that are not valid UTF-8 with U+FFFD instead
            // of throwing. Because of this, each slice boundary has to fall between whole
            // characters; otherwise both neighbouring strings come out altered.
            var value = STE::Encoding.UTF8.GetString(Utf8Data, offset, count);
            // Caching the decoded value makes every later call for the same index skip decoding.
            // If two threads miss at the same time, both decode the same bytes and each stores a
            // string with equal content. The last write wins, and neither caller gets a wrong
            // value.
            StringCache[index] = value;
            return value;
        }
        /// <summary>
        /// The null-coalescing operator calls DecodeString only when the slot is still null. Index
        /// 0 covers bytes 0 to 12 (13 bytes), and its end at 13 is where index 1 starts.
        /// </summary>
        public static string StringResource00() => StringCache[0] ?? DecodeString(0, 0, 13);

        /// <summary>
        /// This pattern repeats for every accessor: the index matches the name's number, and the
        /// offset is the running total of all earlier counts. Changing one count means shifting the
        /// offsets of every later accessor and the array contents to match.
        /// </summary>
        public static string StringResource01() => StringCache[1] ?? DecodeString(1, 13, 18);

        public static string StringResource02() => StringCache[2] ?? DecodeString(2, 31, 12);

        public static string StringResource03() => StringCache[3] ?? DecodeString(3, 43, 7);

        public static string StringResource04() => StringCache[4] ?? DecodeString(4, 50, 21);

        public static string StringResource05() => StringCache[5] ?? DecodeString(5, 71, 14);

        /// <summary>
        /// A count of 1 covers a single byte, which decodes to exactly one character only if that
        /// byte is below 0x80.
        /// </summary>
        public static string StringResource06() => StringCache[6] ?? DecodeString(6, 85, 1);

        public static string StringResource07() => StringCache[7] ?? DecodeString(7, 86, 9);

        public static string StringResource08() => StringCache[8] ?? DecodeString(8, 95, 11);

        public static string StringResource09() => StringCache[9] ?? DecodeString(9, 106, 12);

        public static string StringResource10() => StringCache[10] ?? DecodeString(10, 118, 9);

        public static string StringResource11() => StringCache[11] ?? DecodeString(11, 127, 48);

        /// <summary>
        /// This is the longest slice, covering bytes 175 to 316. Index 13 then starts at 175 + 142
        /// = 317.
        /// </summary>
        public static string StringResource12() => StringCache[12] ?? DecodeString(12, 175, 142);

        public static string StringResource13() => StringCache[13] ?? DecodeString(13, 317, 45);

        public static string StringResource14() => StringCache[14] ?? DecodeString(14, 362, 1);

        public static string StringResource15() => StringCache[15] ?? DecodeString(15, 363, 43);

        public static string StringResource16() => StringCache[16] ?? DecodeString(16, 406, 41);

        public static string StringResource17() => StringCache[17] ?? DecodeString(17, 447, 39);

        public static string StringResource18() => StringCache[18] ?? DecodeString(18, 486, 22);

        public static string StringResource19() => StringCache[19] ?? DecodeString(19, 508, 23);

        public static string StringResource20() => StringCache[20] ?? DecodeString(20, 531, 8);

        public static string StringResource21() => StringCache[21] ?? DecodeString(21, 539, 16);

        public static string StringResource22() => StringCache[22] ?? DecodeString(22, 555, 18);

        public static string StringResource23() => StringCache[23] ?? DecodeString(23, 573, 15);

        public static string StringResource24() => StringCache[24] ?? DecodeString(24, 588, 17);

        public static string StringResource25() => StringCache[25] ?? DecodeString(25, 605, 7);

        public static string StringResource26() => StringCache[26] ?? DecodeString(26, 612, 4);

        public static string StringResource27() => StringCache[27] ?? DecodeString(27, 616, 10);

        public static string StringResource28() => StringCache[28] ?? DecodeString(28, 626, 6);

        public static string StringResource29() => StringCache[29] ?? DecodeString(29, 632, 9);

        public static string StringResource30() => StringCache[30] ?? DecodeString(30, 641, 5);

        public static string StringResource31() => StringCache[31] ?? DecodeString(31, 646, 9);

        public static string StringResource32() => StringCache[32] ?? DecodeString(32, 655, 2);

        public static string StringResource33() => StringCache[33] ?? DecodeString(33, 657, 19);

        public static string StringResource34() => StringCache[34] ?? DecodeString(34, 676, 9);

        public static string StringResource35() => StringCache[35] ?? DecodeString(35, 685, 25);

        public static string StringResource36() => StringCache[36] ?? DecodeString(36, 710, 6);

        public static string StringResource37() => StringCache[37] ?? DecodeString(37, 716, 9);

        public static string StringResource38() => StringCache[38] ?? DecodeString(38, 725, 8);

        public static string StringResource39() => StringCache[39] ?? DecodeString(39, 733, 5);

        public static string StringResource40() => StringCache[40] ?? DecodeString(40, 738, 76);

        public static string StringResource41() => StringCache[41] ?? DecodeString(41, 814, 8);

        public static string StringResource42() => StringCache[42] ?? DecodeString(42, 822, 22);

        public static string StringResource43() => StringCache[43] ?? DecodeString(43, 844, 24);

        public static string StringResource44() => StringCache[44] ?? DecodeString(44, 868, 20);

        public static string StringResource45() => StringCache[45] ?? DecodeString(45, 888, 22);

        public static string StringResource46() => StringCache[46] ?? DecodeString(46, 910, 21);

        public static string StringResource47() => StringCache[47] ?? DecodeString(47, 931, 17);

        public static string StringResource48() => StringCache[48] ?? DecodeString(48, 948, 5);

        public static string StringResource49() => StringCache[49] ?? DecodeString(49, 953, 64);

        public static string StringResource50() => StringCache[50] ?? DecodeString(50, 1017, 11);

        public static string StringResource51() => StringCache[51] ?? DecodeString(51, 1028, 8);

        public static string StringResource52() => StringCache[52] ?? DecodeString(52, 1036, 8);

        public static string StringResource53() => StringCache[53] ?? DecodeString(53, 1044, 3);

        public static string StringResource54() => StringCache[54] ?? DecodeString(54, 1047, 7);

        public static string StringResource55() => StringCache[55] ?? DecodeString(55, 1054, 3);

        public static string StringResource56() => StringCache[56] ?? DecodeString(56, 1057, 7);

        public static string StringResource57() => StringCache[57] ?? DecodeString(57, 1064, 3);

        public static string StringResource58() => StringCache[58] ?? DecodeString(58, 1067, 10);

        public static string StringResource59() => StringCache[59] ?? DecodeString(59, 1077, 3);

        public static string StringResource60() => StringCache[60] ?? DecodeString(60, 1080, 9);

        public static string StringResource61() => StringCache[61] ?? DecodeString(61, 1089, 28);

        public static string StringResource62() => StringCache[62] ?? DecodeString(62, 1117, 9);

        public static string StringResource63() => StringCache[63] ?? DecodeString(63, 1126, 11);

        public static string StringResource64() => StringCache[64] ?? DecodeString(64, 1137, 15);

        public static string StringResource65() => StringCache[65] ?? DecodeString(65, 1152, 9);

        public static string StringResource66() => StringCache[66] ?? DecodeString(66, 1161, 13);

        public static string StringResource67() => StringCache[67] ?? DecodeString(67, 1174, 1);

        /// <summary>
        /// A count of 0 makes GetString return a zero-length string, which is not null. It is still
        /// cached, so later calls skip DecodeString. Because no bytes are used, index 69 starts at
        /// the same offset, 1175.
        /// </summary>
        public static string StringResource68() => StringCache[68] ?? DecodeString(68, 1175, 0);

        /// <summary>
        /// This starts at 1175 like index 68, since 1175 + 0 = 1175, and it takes the single byte
        /// at that position.
        /// </summary>
        public static string StringResource69() => StringCache[69] ?? DecodeString(69, 1175, 1);

        public static string StringResource70() => StringCache[70] ?? DecodeString(70, 1176, 11);

        public static string StringResource71() => StringCache[71] ?? DecodeString(71, 1187, 55);

        public static string StringResource72() => StringCache[72] ?? DecodeString(72, 1242, 4);

        public static string StringResource73() => StringCache[73] ?? DecodeString(73, 1246, 4);

        public static string StringResource74() => StringCache[74] ?? DecodeString(74, 1250, 20);

        public static string StringResource75() => StringCache[75] ?? DecodeString(75, 1270, 29);

        public static string StringResource76() => StringCache[76] ?? DecodeString(76, 1299, 13);

        public static string StringResource77() => StringCache[77] ?? DecodeString(77, 1312, 21);

        public static string StringResource78() => StringCache[78] ?? DecodeString(78, 1333, 51);

        public static string StringResource79() => StringCache[79] ?? DecodeString(79, 1384, 58);

        public static string StringResource80() => StringCache[80] ?? DecodeString(80, 1442, 4);

        /// <summary>
        /// This is the final slice: 1446 + 4 = 1450, the full array length. Any new string would
        /// need bytes appended to the array, a larger cache and an offset starting at 1450.
        /// </summary>
        public static string StringResource81() => StringCache[81] ?? DecodeString(81, 1446, 4);

        /// <summary>
        /// The runtime runs this once, before the first access to any static member. Every accessor
        /// therefore finds both arrays created and the bytes already rewritten.
        /// </summary>
        static StringTable()
        {
            // The size 82 matches accessors 0 to 81. An index of 82 or higher would throw
            // IndexOutOfRangeException in DecodeString.
            StringCache = new string[82];
            // The array's length and its initializer's element count must match, or the code does
            // not compile. The bytes stay in their stored form until the loop below runs.
            Utf8Data = new byte[1450] { 218, 202, 218, 200, 194, 195, 201, 193, 225, 204, 213, 207, 210, 215, 197, 215, 219, 215, 212, 220, 210, 252, 211, 200, 220, 199, 138, 145, 205, 135, 201, 152, 235, 255, 165, 232, 252, 236, 228, 228, 244, 230, 228, 232, 226, 189, 164, 254, 170, 230, 249, 235, 253, 247, 245, 235, 251, 253, 247, 222, 230, 227, 253, 250, 132, 152, 210, 201, 149, 223, 145, 136, 154, 151, 133, 143, 149, 142, 139, 139, 192, 219, 131, 201, 131, 246, 154, 148, 158, 150, 202, 209, 141, 199, 137, 170, 171, 191, 151, 166, 188, 166, 171, 152, 176, 170, 163, 174, 168, 177, 161, 183, 174, 186, 186, 181, 187, 240, 179, 175, 187, 180, 185, 191, 183, 187, 251, 144, 82, 91, 71, 91, 90, 15, 79, 66, 76, 87, 82, 78, 74, 75, 65, 87, 26, 94, 74, 75, 81, 77, 18, 29, 96, 86, 67, 69, 87, 69, 64, 21, 126, 99, 109, 41, 111, 127, 124, 97, 107, 96, 97, 117, 111, 104, 106, 76, 126, 33, 56, 98, 46, 98, 48, 61, 81, 127, 121, 116, 120, 99, 93, 113, 80, 75, 19, 88, 19, 67, 76, 46, 16, 6, 1, 21, 3, 3, 38, 28, 64, 91, 3, 75, 3, 83, 92, 62, 0, 22, 17, 5, 19, 19, 48, 20, 62, 46, 114, 105, 53, 124, 49, 97, 98, 0, 33, 49, 50, 46, 43, 43, 96, 123, 35, 109, 35, 115, 124, 24, 60, 50, 50, 61, 51, 51, 110, 117, 209, 158, 213, 133, 142, 238, 222, 206, 202, 202, 214, 196, 156, 135, 223, 147, 199, 151, 152, 241, 209, 203, 250, 210, 222, 215, 213, 195, 140, 151, 207, 130, 247, 167, 168, 205, 235, 252, 239, 255, 235, 243, 244, 232, 233, 233, 212, 247, 245, 235, 253, 235, 234, 230, 213, 249, 168, 179, 235, 169, 235, 194, 228, 249, 131, 133, 131, 186, 139, 155, 152, 132, 140, 132, 147, 193, 131, 149, 150, 138, 136, 219, 208, 140, 142, 147, 149, 147, 153, 176, 159, 159, 144, 158, 147, 165, 171, 191, 160, 186, 244, 239, 183, 253, 191, 234, 236, 133, 163, 180, 161, 183, 179, 186, 180, 176, 164, 186, 252, 184, 160, 161, 191, 163, 246, 255, 161, 165, 70, 68, 73, 77, 126, 93, 67, 75, 75, 79, 69, 82, 118, 70, 80, 77, 0, 27, 67, 9, 67, 22, 120, 88, 65, 86, 66, 88, 87, 91, 93, 79, 111, 43, 109, 123, 124, 96, 126, 45, 42, 118, 115, 100, 116, 84, 97, 113, 110, 114, 118, 126, 109, 79, 125, 105, 122, 41, 48, 106, 38, 106, 61, 70, 15, 25, 1, 8, 2, 6, 22, 8, 66, 6, 18, 19, 9, 21, 68, 77, 15, 8, 29, 11, 45, 26, 8, 9, 27, 29, 23, 2, 38, 22, 0, 29, 112, 107, 51, 121, 51, 102, 47, 34, 44, 37, 41, 38, 51, 53, 37, 49, 51, 52, 54, 9, 63, 43, 52, 103, 114, 40, 96, 44, 21, 56, 58, 51, 195, 204, 221, 219, 207, 219, 197, 194, 204, 230, 196, 200, 210, 200, 214, 139, 223, 195, 221, 203, 209, 208, 200, 237, 211, 199, 216, 196, 198, 219, 221, 219, 225, 200, 231, 231, 232, 230, 235, 221, 227, 247, 232, 244, 246, 235, 235, 228, 254, 203, 234, 246, 248, 246, 240, 248, 225, 195, 241, 229, 254, 243, 241, 230, 158, 130, 134, 136, 154, 134, 131, 131, 178, 130, 148, 137, 133, 136, 138, 131, 147, 156, 141, 139, 159, 139, 149, 146, 156, 163, 145, 133, 158, 179, 145, 147, 171, 190, 164, 189, 140, 189, 163, 163, 141, 165, 166, 168, 165, 162, 228, 190, 233, 166, 139, 173, 191, 171, 169, 174, 144, 182, 184, 176, 184, 179, 177, 185, 78, 127, 65, 93, 66, 74, 124, 95, 77, 69, 73, 77, 67, 120, 22, 122, 8, 120, 87, 75, 76, 90, 79, 77, 93, 93, 84, 84, 88, 67, 93, 80, 126, 114, 120, 108, 92, 106, 111, 101, 118, 97, 97, 111, 109, 84, 125, 107, 121, 68, 72, 107, 113, 121, 117, 113, 119, 76, 95, 99, 127, 112, 125, 123, 11, 7, 39, 7, 2, 22, 45, 3, 12, 55, 1, 2, 46, 8, 16, 35, 21, 23, 28, 28, 12, 44, 25, 9, 42, 35, 17, 5, 30, 15, 4, 20, 62, 35, 0, 38, 58, 9, 35, 33, 38, 38, 50, 110, 22, 53, 43, 38, 63, 40, 43, 54, 44, 112, 15, 56, 49, 39, 57, 62, 56, 36, 123, 6, 207, 200, 220, 192, 193, 193, 131, 249, 195, 208, 203, 210, 137, 243, 197, 214, 209, 224, 232, 203, 209, 220, 217, 206, 193, 220, 194, 140, 145, 210, 204, 197, 229, 249, 252, 174, 211, 160, 223, 232, 246, 247, 233, 239, 225, 244, 215, 224, 238, 205, 249, 245, 235, 250, 207, 248, 230, 231, 249, 255, 241, 204, 212, 252, 142, 214, 207, 155, 139, 159, 128, 140, 129, 134, 199, 188, 181, 158, 138, 134, 165, 171, 138, 150, 152, 150, 144, 152, 173, 188, 130, 152, 145, 158, 154, 148, 166, 155, 172, 175, 157, 182, 162, 174, 157, 147, 178, 174, 160, 174, 168, 160, 133, 139, 188, 191, 145, 177, 176, 164, 145, 233, 140, 144, 184, 185, 128, 180, 73, 119, 103, 91, 71, 72, 69, 67, 67, 79, 111, 79, 74, 94, 103, 31, 102, 122, 86, 87, 106, 94, 95, 97, 125, 65, 89, 86, 95, 89, 85, 89, 90, 111, 110, 74, 52, 83, 77, 99, 108, 87, 97, 98, 90, 87, 96, 99, 85, 117, 116, 96, 90, 90, 94, 72, 85, 90, 116, 43, 54, 108, 36, 104, 70, 75, 56, 27, 1, 9, 5, 1, 7, 42, 4, 91, 70, 28, 85, 24, 86, 91, 40, 24, 10, 23, 70, 93, 9, 65, 13, 93, 86, 37, 17, 22, 63, 57, 59, 32, 56, 42, 118, 109, 57, 112, 61, 109, 102, 2, 42, 36, 56, 55, 61, 61, 100, 127, 39, 105, 47, 23, 25, 3, 19, 20, 0, 26, 248, 226, 237, 250, 204, 206, 223, 200, 253, 199, 201, 211, 202, 198, 202, 194, 207, 218, 223, 220, 218, 218, 201, 249, 215, 198, 196, 194, 213, 223, 209, 219, 237, 206, 230, 238, 226, 230, 255, 229, 236, 239, 228, 207, 227, 227, 225, 247, 246, 250, 246, 253, 237, 235, 244, 252, 114, 42, 20, 113, 46, 0, 116, 45, 72, 138, 154, 138, 134, 134, 154, 136, 144, 172, 144, 149, 143, 136, 138, 150, 191, 159, 145, 141, 145, 141, 185, 147, 147, 145, 156, 148, 146, 218, 149, 129, 231, 191, 161, 189, 162, 170, 225, 172, 182, 238, 179, 180, 164, 173, 161, 166, 174, 246, 185, 173, 243, 187, 185, 174, 177, 161, 185, 161, 162, 190, 187, 187, 90, 74, 92, 65, 20, 15, 87, 29, 95, 64, 72, 72, 74, 67, 86, 64, 84, 1, 24, 66, 14, 66, 49, 55, 72, 90, 64, 117, 95, 69, 14, 21, 113, 59, 117, 76, 124, 125, 99, 127, 34, 112, 101, 117, 114, 110, 106, 98, 58, 107, 106, 118, 110, 122, 110, 105, 107, 51, 102, 112, 122, 98, 113, 53, 66, 0, 70, 34, 11, 22, 86, 77, 25, 83, 29, 77, 70, 12, 74, 51, 27, 23, 13, 28, 68, 95, 7, 76, 15, 90, 94, 11, 31, 40, 90, 17, 50, 20, 44, 44, 61, 59, 37, 35, 35, 55, 41, 46, 40, 23, 37, 49, 50, 97, 120, 34, 110, 34, 25, 47, 32, 60, 34, 113, 50, 50, 56, 48, 222, 194, 198, 206, 142, 203, 197, 223, 199, 192, 212, 206, 212, 222, 158, 133, 193, 139, 197, 248, 218, 219, 240, 210, 221, 195, 144, 212, 196, 197, 219, 199, 223, 251, 236, 232, 250, 234, 172, 232, 240, 241, 239, 243, 166, 175, 244, 191, 186, 224, 168, 228, 183, 220, 238, 248, 243, 231, 245, 177, 245, 248, 250, 243, 131, 140, 157, 155, 143, 155, 133, 130, 140, 195, 133, 147, 148, 136, 150, 197, 210, 152, 151, 151, 152, 150, 155, 136, 128, 146, 132, 152, 153, 153, 164, 148, 190, 163, 242, 233, 181, 255, 177, 228, 238, 227, 132, 164, 181, 179, 173, 171, 187, 175, 177, 182, 176, 143, 189, 169, 186, 233, 240, 170, 230, 170, 248, 245, 110, 78, 78, 72, 91, 67, 88, 23, 2, 88, 17, 92, 10, 7, 101, 65, 76, 90, 86, 90, 91, 91, 115, 77, 70, 90, 95, 95, 69, 13, 20, 78, 56, 118, 38, 121, 106, 105, 34, 117, 114, 112 };
            // Each byte is XORed with its own index and then with 170. The byte cast keeps only
            // the low eight bits, so only the index modulo 256 has an effect: at index 300, the
            // value XORed in is 300 & 255 = 44. XOR undoes itself, so running this loop a second
            // time would put the stored bytes back. That is why it must run exactly once.
            for (int i = 0; i < Utf8Data.Length; i++)
                Utf8Data[i] = (byte)((Utf8Data[i] ^ i) ^ 170);
        }
    }
}
