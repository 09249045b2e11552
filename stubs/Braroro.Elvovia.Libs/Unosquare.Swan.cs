// Stand-in for Unosquare.Swan (not served): the two extension methods the project calls, the text
// dump handed on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Unosquare.Swan
{
    public static class Extensions
    {
        /// <summary>A readable, indented text of the object.</summary>
        public static string Stringify(this object obj) => JsonConvert.SerializeObject(obj, Formatting.Indented);

        public static void ForEach<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, Action<TKey, TValue> action)
        {
            foreach (var pair in dictionary)
            {
                action(pair.Key, pair.Value);
            }
        }
    }
}
