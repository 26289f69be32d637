/*
 * Keeps a most-recent-first list of template type names in the shared application settings, capped
 * at ten entries, and reads it back as TemplateType values. Add changes the settings list in place
 * and saves it, while GetTemplates only reads it.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Threading;
using RalreLin.UI.Helpers;
using RalreLin.UI.Messages;
using RalreLin.UI.Properties;
using RalreLin.Word.Templates;
using Keyboard = System.Windows.Input.Keyboard;

namespace RalreLin.UI.Utils
{
    public class RecentTemplates
    {
        private const int MaxSize = 10;

        public void Add(TemplateType templateType)
        {
            var recentTemplates = 
                Common.Properties.Settings.Default.RecentTemplates;
            if (recentTemplates == null)
            {
                recentTemplates = new List<string>();
                Common.Properties.Settings.Default.RecentTemplates = recentTemplates;
            }

            var typeName = templateType.ToString();

            // Removing and then inserting at 0 moves a reused type to the front instead of adding
            // it twice; for example, [B, A, C] after Add(A) becomes [A, B, C].
            if (recentTemplates.Contains(typeName))
            {
                recentTemplates.Remove(typeName);
            }
            recentTemplates.Insert(0, typeName);
            
            // Removes entries from the end, the least recent ones, until exactly MaxSize remain.
            if (recentTemplates.Count > MaxSize)
            {
                for (int i = recentTemplates.Count; i > MaxSize; i--)
                {
                    recentTemplates.RemoveAt(i-1);
                }
            }

            Common.Properties.Settings.Default.Save();
        }

        public List<TemplateType> GetTemplates()
        {
            List<string> recentTemplates =
                Common.Properties.Settings.Default.RecentTemplates;
            if (recentTemplates == null
                || recentTemplates.Count == 0)
            {
                return new List<TemplateType>();
            }

            List<TemplateType> templates = 
                new List<TemplateType>();
            foreach (string typeName in recentTemplates)
            {
                TemplateType type;
                // Names are matched case-sensitively, and any that fail to parse are skipped
                // rather than failing the whole list.
                if (!System.Enum.TryParse(typeName, false, out type))
                {
                    continue;
                }
                templates.Add(type);
            }

            return templates;
        }
    }
}
