/*
 * Messenger payload describing a file dialog: its type, initial directory, preselected file name,
 * title, filter and default extension.
 */
using System;
using System.Windows;

namespace RalreLin.UI.Messages
{
    public class OpenDialogMessage
    {
        public Type DialogType { get; set; }
        public string InitialDirectory { get; set; }
        public string SelectedFilename { get; set; }
        public string WindowTitle { get; set; }
        public string Filter { get; set; }
        public string DefaultExt { get; set; }
    }
}
