using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace RalreLin.Common.Extensions
{
    /// <summary>
    /// Reads fields of Lex API results, whose values are JSON values as Newtonsoft reads them
    /// into an object: strings, longs, doubles, booleans, dates, JArray and JObject.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The value under key converted to TResult, or defaultValue when the dictionary is
        /// null, the key is missing, the value is null or does not convert.
        /// </summary>
        public static TResult? GetValueOrDefault<TKey, TValue, TResult>(this Dictionary<TKey, TValue> dictionary, TKey key, TResult? defaultValue)
            where TResult : struct
        {
            if (dictionary == null || !dictionary.TryGetValue(key, out var value) || value == null)
            {
                return defaultValue;
            }

            try
            {
                return ConvertValue<TResult>(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The value under key as TResult (a JSON array reads as IEnumerable&lt;object&gt;), or
        /// defaultValue.
        /// </summary>
        public static TResult GetValueOrDefault<TKey, TValue, TResult>(this IDictionary<TKey, TValue> dictionary, TKey key, TResult defaultValue)
            where TResult : class
        {
            if (dictionary == null || !dictionary.TryGetValue(key, out var value) || value == null)
            {
                return defaultValue;
            }

            try
            {
                return ConvertValue<TResult>(value) ?? defaultValue;
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Converts a JSON value read into an object to T, with the invariant culture. Throws
        /// when it does not convert.
        /// </summary>
        public static T ConvertValue<T>(object value)
        {
            if (value is T typed)
            {
                return typed;
            }

            if (value is JToken token)
            {
                return token.ToObject<T>();
            }

            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (type == typeof(string))
            {
                return (T)(object)(value is DateTime date ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture));
            }

            if (type.IsEnum)
            {
                return (T)Enum.Parse(type, value.ToString(), true);
            }

            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
