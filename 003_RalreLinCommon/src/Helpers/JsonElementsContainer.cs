using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace RalreLin.Common.Helpers
{
    /// <summary>
    /// A list of elements read from a JSON array embedded in this assembly under JsonResourcePath.
    /// Setters of the elements may be private: the JSON is read with JsonSettings.CreateNonPublicJsonSettings.
    /// </summary>
    public abstract class JsonElementsContainer<T>
    {
        /// <summary>
        /// Manifest resource name of the JSON array, e.g. "RalreLin.Common.EditorialUnits.EditorialUnits.json".
        /// </summary>
        protected string JsonResourcePath { get; set; }

        protected List<T> ListElements { get; private set; } = new List<T>();

        /// <summary>
        /// Replaces the list with the elements of the resource. A missing resource throws
        /// FileNotFoundException naming it.
        /// </summary>
        protected void LoadElements()
        {
            using (var stream = typeof(JsonElementsContainer<T>).Assembly.GetManifestResourceStream(JsonResourcePath))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("Embedded resource not found.", JsonResourcePath);
                }

                using (var reader = new StreamReader(stream))
                {
                    ListElements = JsonConvert.DeserializeObject<List<T>>(reader.ReadToEnd(), JsonSettings.CreateNonPublicJsonSettings())
                                   ?? new List<T>();
                }
            }
        }

        /// <summary>
        /// Returns the loaded list itself, not a copy.
        /// </summary>
        public List<T> GetElements()
        {
            return ListElements;
        }
    }
}
