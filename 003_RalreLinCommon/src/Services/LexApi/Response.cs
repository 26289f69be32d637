using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using RalreLin.Common.Extensions;

namespace RalreLin.Common.Services.LexApi
{
    /// <summary>
    /// An answer of the Lex API's documents search. Results is null when nothing matched.
    /// </summary>
    public class Response
    {
        /// <summary>
        /// The number of results in this answer.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// The number of all matching documents, of which this answer holds one page.
        /// </summary>
        public int AllDocumentCount { get; set; }

        public List<Dictionary<string, object>> Results { get; set; }

        public Dictionary<string, object> Facets { get; set; }

        /// <summary>
        /// The field of the result at index, converted to T; default when there is no such
        /// result or field. For a string, an array field gives its first element.
        /// </summary>
        public T GetResult<T>(int index, string key)
        {
            if (Results == null || index < 0 || index >= Results.Count || Results[index] == null ||
                !Results[index].TryGetValue(key, out var value) || value == null)
            {
                return default(T);
            }

            if (value is JArray array && typeof(T) == typeof(string))
            {
                value = array.First?.ToString();
            }

            return DictionaryExtensions.ConvertValue<T>(value);
        }
    }
}
