/*
 * Gives Dictionary a ForEach that hands the action each key/value pair in the dictionary's
 * enumeration order.
 */
using System;
using System.Collections.Generic;

namespace Pinball360.Base
{
    public static class DictionaryExtensions
    {
        public static void ForEach<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, Action<KeyValuePair<TKey, TValue>> action)
        {
            foreach (var pair in dictionary)
                action(pair);
        }
    }
}
