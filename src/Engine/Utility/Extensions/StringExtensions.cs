/*
 * String helpers that parse text to an enum with a default fallback, join a sequence with a
 * separator, and split CamelCase text into lower-case words separated by spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class StringExtensions
    {
        internal static TEnum ToEnum<TEnum>(this string key)
            where TEnum : struct
        {
            // Any string that TryParse rejects, including null, returns default(TEnum), the enum's
            // zero value.
            return Enum.TryParse(key, out TEnum @enum)
                ? @enum
                : default(TEnum);
        }

        internal static string Join(this IEnumerable<string> enumerable, string separator)
        {
            return string.Join(separator, enumerable);
        }

        internal static string SplitByCamelCase(this string str)
        {
            var sb = new StringBuilder();
            // The first character is kept unchanged, so "PedName" becomes "Ped name"; an empty
            // string throws here on index 0.
            sb.Append(str[0]);

            for (int i = 1; i < str.Length; i++)
            {
                char c = str[i];

                if (char.IsUpper(c))
                {
                    sb.Append(' ');
                    sb.Append(char.ToLower(c));
                    continue;
                }

                sb.Append(c);
            }

            return sb.ToString();
        }
    }
}
