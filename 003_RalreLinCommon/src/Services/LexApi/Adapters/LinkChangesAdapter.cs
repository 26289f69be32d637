using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using RalreLin.Common.Links;
using RalreLin.Common.Properties;

namespace RalreLin.Common.Services.LexApi.Adapters
{
    /// <summary>
    /// Turns the Lex API's events of a document into the changes of a link. An event is
    /// {"date": "2021-03-01", "type": "UNIT_CHANGE" | "UNIT_REPEALED" | "DOCUMENT_CHANGE" |
    /// "ACT_EXECUTING", "unitId": "art(5)ust(2)", "actSignature": "Dz.U.2021.11"}.
    /// </summary>
    public class LinkChangesAdapter
    {
        public const string UnitChange = "UNIT_CHANGE";
        public const string UnitRepealed = "UNIT_REPEALED";
        public const string DocumentChange = "DOCUMENT_CHANGE";
        public const string ActExecuting = "ACT_EXECUTING";

        public static readonly string[] EventTypes = { UnitChange, UnitRepealed, DocumentChange, ActExecuting };

        /// <summary>
        /// Adds a change for each event that concerns the link: every document change and new
        /// implementing act, and unit events of the link's unit, of a unit within it or of a unit
        /// containing it. A change the link already has (same date and text) is not added again.
        /// </summary>
        public void Adapt(List<object> events, Link link)
        {
            var unitId = link.Unit?.ConvertLinkUnitsToApiIdFormat() ?? string.Empty;

            foreach (var item in events.OfType<JObject>())
            {
                var date = (DateTime?)item["date"];
                var type = (string)item["type"];
                var eventUnit = (string)item["unitId"] ?? string.Empty;
                var act = (string)item["actSignature"] ?? string.Empty;

                if (!date.HasValue)
                {
                    continue;
                }

                string description;
                switch (type)
                {
                    case DocumentChange:
                        description = string.Format(Resources.LinkChangesAdapter_DocumentChange, act);
                        break;
                    case ActExecuting:
                        description = string.Format(Resources.LinkChangesAdapter_ActExecuting, act);
                        break;
                    case UnitChange when Concerns(unitId, eventUnit):
                        description = string.Format(Resources.LinkChangesAdapter_UnitChange, new LinkUnit(eventUnit), act);
                        break;
                    case UnitRepealed when Concerns(unitId, eventUnit):
                        description = string.Format(Resources.LinkChangesAdapter_UnitRepealed, new LinkUnit(eventUnit), act);
                        break;
                    default:
                        continue;
                }

                link.Changes = link.Changes ?? new List<Change>();
                if (link.Changes.Any(c => c.Date == date.Value.Date && c.Description == description))
                {
                    continue;
                }

                link.Changes.Add(new Change { Date = date.Value.Date, Description = description });
            }
        }

        private static bool Concerns(string linkUnit, string eventUnit)
        {
            return linkUnit.Length == 0 || eventUnit.StartsWith(linkUnit) || linkUnit.StartsWith(eventUnit);
        }
    }
}
