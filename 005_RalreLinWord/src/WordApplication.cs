using System.Globalization;
using NetOffice.WordApi;

namespace RalreLin.Word
{
    /// <summary>
    /// Holds the Word application the add-in is loaded into and hands out its active window,
    /// document and selection, each read anew on every call.
    /// </summary>
    public class WordApplication : IApplication
    {
        public Application Word { get; private set; }

        /// <summary>
        /// Null when no window is open.
        /// </summary>
        public Window Window => Word.Windows.Count > 0 ? Word.ActiveWindow : null;

        /// <summary>
        /// Null when no document is open.
        /// </summary>
        public Document Document => Word.Documents.Count > 0 ? Word.ActiveDocument : null;

        public Selection Selection => Word.Selection;

        /// <summary>
        /// Word reports its version as text such as "16.0".
        /// </summary>
        public float Version => float.Parse(Word.Version, NumberStyles.Any, CultureInfo.InvariantCulture);

        public void SetApplication(Application application)
        {
            Word = application;
        }
    }
}
