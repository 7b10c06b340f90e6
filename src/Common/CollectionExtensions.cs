using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Primitives;

namespace QuaraNo.Common.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// True for null or for a sequence without items.
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }

        public static string Combine<T>(this IEnumerable<T> items, string separator)
        {
            return string.Join(separator, items);
        }

        /// <summary>
        /// Escaped "k=v&amp;k2=v2", without a leading "?"; a null value gives "k=".
        /// </summary>
        public static string AsUriQuery(this IEnumerable<KeyValuePair<string, string>> query)
        {
            return string.Join("&", query.Select(item => System.Uri.EscapeDataString(item.Key) + "=" + System.Uri.EscapeDataString(item.Value ?? string.Empty)));
        }

        public static string AsUriQuery(this IEnumerable<KeyValuePair<string, StringValues>> query)
        {
            return query.Select(item => new KeyValuePair<string, string>(item.Key, item.Value.ToString())).AsUriQuery();
        }

        /// <summary>
        /// Sets the value of the key and returns the dictionary.
        /// </summary>
        public static Dictionary<TKey, TValue> AddOrReplace<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            dictionary[key] = value;
            return dictionary;
        }
    }
}
