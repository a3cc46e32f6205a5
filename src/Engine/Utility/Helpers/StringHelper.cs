/*
 * Builds random strings of a requested length from fixed character pools: upper-case letters,
 * lower-case letters, digits, or all three together. Each public method passes its pool to one
 * shared builder.
 */
using System.Text;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    internal static class StringHelper
    {
        private const string AlphaUpper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        private const string AlphaLower = "abcdefghijklmnopqrstuvwxyz";
        private const string Numeric = "0123456789";
        private const string AllAlphaNumeric = AlphaUpper + AlphaLower + Numeric;

        internal static string Random(int length) { return Random(AllAlphaNumeric, length); }
        internal static string RandomUpper(int length) { return Random(AlphaUpper, length); }
        internal static string RandomLower(int length) { return Random(AlphaLower, length); }
        internal static string RandomNumeric(int length) { return Random(Numeric, length); }

        /// <summary>
        /// Picks each character on its own by a random index into the pool, so RandomNumeric(3)
        /// could give "407"; a length of zero or less gives an empty string.
        /// </summary>
        private static string Random(string chars, int length)
        {
            StringBuilder result = new();

            for (int i = 0; i < length; i++)
            {
                result.Append(chars[Helper.Rndm.Next(chars.Length)]);
            }

            return result.ToString();
        }
    }
}
