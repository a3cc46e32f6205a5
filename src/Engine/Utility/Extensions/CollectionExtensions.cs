/*
 * Adds a reverse lookup from value to key on dictionaries and random element picks from arrays and
 * lists, drawing on the random source held by Helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class CollectionExtensions
    {
        internal static bool TryGetKey<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TValue value, out TKey key)
        {
            key = default;

            // Entries are scanned in enumeration order, and the first one whose value is the same
            // reference or Equals the given value supplies the key. If several keys share that
            // value, only the first is returned, and with no match key stays default.
            foreach (var entry in dictionary.Where(entry => (object)entry.Value == (object)value || entry.Value.Equals(value)))
            {
                key = entry.Key;
                return true;
            }

            return false;
        }

        internal static T Random<T>(this T[] array) => array[Helper.Rndm.Next(array.Length)];

        internal static T Random<T>(this List<T> list) => list[Helper.Rndm.Next(list.Count)];
    }
}
