using System.ComponentModel;

namespace RalreLin.Common.BorgWebService
{
    /// <summary>
    /// Base of the licence service's data classes: they report each property change.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://telrovo.pl/wk.borg/")]
    public abstract class Base : INotifyPropertyChanged
    {
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
