/*
 * Gives ribbon groups one PropertyChanged event with a single RaisePropertyChanged that reports
 * every property as changed.
 */
using System.ComponentModel;

namespace RalreLin.UI.Ribbon
{
    public abstract class RibbonGroup : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged()
        {
            // The handler is copied to a local first, so a subscriber leaving between the null
            // check and the call cannot cause a null call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                // A null property name signals that all properties changed, so listeners re-read
                // every value instead of a single one.
                handler(this, new PropertyChangedEventArgs(null));
            }
        }
    }
}
