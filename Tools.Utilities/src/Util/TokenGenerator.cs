/*
 * Builds random passwords from four character groups using a cryptographic source. Length falls
 * between the bounds given. The first character is never special. When length is at least four,
 * every group appears at least once.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Tools.Utilities.Util
{
    public static class TokenGenerator
    {
        /// <summary>
        /// Letters a–z less h, l, u, v; the next line drops I, O, U, V from A–Z; digits are 2
        /// through 9.
        /// </summary>
        public static readonly char[] chars_lcase = Enumerable.Range(97, 26).Select(i => (char)i).Where(c => !"hluv".Contains(c)).ToArray();
        public static readonly char[] chars_ucase = Enumerable.Range(65, 26).Select(i => (char)i).Where(c => !"IOUV".Contains(c)).ToArray();
        public static readonly char[] chars_digit = Enumerable.Range(50, 8).Select(i => (char)i).ToArray();
        public static readonly char[] chars_special = "*$-+?_&=!%{}/".ToCharArray();

        private static readonly char[][] charGroups = { chars_lcase, chars_ucase, chars_digit, chars_special };

        private sealed class CryptoRandom : Random
        {
            private static readonly RandomNumberGenerator randomNumberGenerator = new RNGCryptoServiceProvider();

            public override int Next(int maxValue) => Next(0, maxValue);

            public override int Next(int minValue, int maxValue)
            {
                if (maxValue <= minValue) return minValue;

                uint range = (uint)((long)maxValue - minValue);
                // Rejection sampling keeps the modulo unbiased: for range 10, limit is 4294967290
                // and draws at or above it are redrawn.
                uint limit = uint.MaxValue - uint.MaxValue % range;
                byte[] buffer = new byte[4];
                uint value;

                do
                {
                    randomNumberGenerator.GetBytes(buffer);
                    value = BitConverter.ToUInt32(buffer, 0);
                }
                while (value >= limit);

                return (int)(minValue + value % range);
            }
        }

        public static string Generate(int minLength= 8, int maxLength= 10)
        {
            Random random = new CryptoRandom();

            // Both bounds are inclusive; if minLength is not below maxLength, the length is
            // minLength.
            int length = minLength < maxLength ? random.Next(minLength, maxLength + 1) : minLength;

            bool[] charGroupsFlags = Enumerable.Repeat(true, charGroups.Length).ToArray();

            StringBuilder password = new StringBuilder();

            bool take_all_charGroup = true;

            for (int i = 0; i < length; i += 1)
            {
                int charGroup;

                // While more characters remain than unused groups, any group may be picked, and
                // special is excluded at i = 0. Once remaining equals the unused count, this stays
                // false for good.
                if (take_all_charGroup && (take_all_charGroup = (length - i) > charGroupsFlags.Count(b => b)))
                    charGroup = random.Next(i > 0 ? charGroups.Length : charGroups.Length - 1);
                else
                {
                    // Picks the k-th unused group: the loop shifts the index past each used flag
                    // it crosses. For example, with groups 0 and 2 used and k = 1, the index moves
                    // 1 → 2 → 3.
                    charGroup = random.Next(length - i);

                    for (int notFlag = charGroupsFlags.Take(charGroup + 1).Count(b => !b); notFlag > 0; notFlag = charGroupsFlags.Skip(charGroup + 1 - notFlag).Take(notFlag).Count(b => !b))
                        charGroup += notFlag;
                }

                charGroupsFlags[charGroup] = false;

                char[] chars = charGroups[charGroup];
                password.Append(chars[random.Next(chars.Length)]);
            }

            return password.ToString();
        }
    }
}
