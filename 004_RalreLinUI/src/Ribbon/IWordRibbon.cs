using System.ComponentModel;
using NetOffice.OfficeApi;

namespace RalreLin.UI.Ribbon
{
    /// <summary>
    /// The ribbon's state: its groups are the targets of the ribbon callbacks, and a change event
    /// with a null property name asks for the whole ribbon to be refreshed.
    /// </summary>
    public interface IWordRibbon : INotifyPropertyChanged
    {
        /// <summary>
        /// Whether a control that names no enabled member of its own is enabled.
        /// </summary>
        bool GetEnabled(IRibbonControl control);
    }
}
