using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using RalreLin.Common.Services.LexApi.Adapters;

namespace RalreLin.Common.Services
{
    public partial class LexApiService
    {
        /// <summary>
        /// Drops events of unknown types or without a date, and repeats of an event (the same
        /// date, type, unit and act) that overlapping requests return, then the documents left
        /// without events.
        /// </summary>
        private void RemoveUnnecessaryEvents(Dictionary<string, List<object>> events)
        {
            foreach (var nro in events.Keys.ToList())
            {
                events[nro] = events[nro]
                    .OfType<JObject>()
                    .Where(e => LinkChangesAdapter.EventTypes.Contains((string)e["type"]) && e["date"] != null && e["date"].Type != JTokenType.Null)
                    .GroupBy(e => string.Join("|", (string)e["date"], (string)e["type"], (string)e["unitId"], (string)e["actSignature"]))
                    .Select(g => (object)g.First())
                    .ToList();

                if (events[nro].Count == 0)
                {
                    events.Remove(nro);
                }
            }
        }
    }
}
