// Stand-in for the in-house framework's Braroro.Elvovia.TC.Libs.Abstractions.Extensions (not served by
// any registry): the extension methods the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Extensions
{
    public static class EnumerableExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source) => source == null || !source.Any();

        /// <summary>The items in consecutive groups of at most size items.</summary>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int size) => source.Chunk(size);

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> source) where T : class => source.Where(x => x != null);

        public static void ForEachItem<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        /// <summary>The value itself; throws with the message when it is null.</summary>
        public static T NotNull<T>(this T value, Func<string> message) where T : class
        {
            return value ?? throw new InvalidOperationException(message());
        }

        /// <summary>The time as local time, to the millisecond.</summary>
        public static string ToStringLocal(this DateTime dateTime) => dateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss.fff");

        /// <summary>The member name with a space before each inner capital: SiteList gives "Site List".</summary>
        public static string ToSpacedString(this Enum value) => Regex.Replace(value.ToString(), "(?<=[a-z0-9])(?=[A-Z])", " ");

        public static void AddOrUpdate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
        }

        /// <summary>Adds the items the collection does not hold yet.</summary>
        public static void AddOrUpdate<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                if (!collection.Contains(item))
                {
                    collection.Add(item);
                }
            }
        }

        /// <summary>Sets each pair in the dictionary, replacing the value of a key already there.</summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            foreach (var pair in pairs)
            {
                dictionary[pair.Key] = pair.Value;
            }
        }

        /// <summary>True when both lists hold the same keys with the same values, in the same order.</summary>
        public static bool AreParametersEquals(this IEnumerable<Parameter> parameters, IEnumerable<Parameter> others)
        {
            if (parameters == null || others == null)
            {
                return parameters == null && others == null;
            }
            return parameters.Select(p => (p.Key, p.Value?.ToString())).SequenceEqual(others.Select(p => (p.Key, p.Value?.ToString())));
        }
    }
}
