/*
 * A link tied to a Word content control. It reports unacknowledged changes, disposes its control
 * at most once, and sets properties by name through reflection, falling back to its Unit when the
 * link has no such property.
 */
using RalreLin.Common.Services.LexApi;
using Newtonsoft.Json;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace RalreLin.Common.Links;

public class DocumentLink : Link, IDisposable
{
    private bool _disposed;

    private ContentControl _contentControl;

    public bool Hyperlink { get; set; }
    
    [XmlIgnore]
    public ContentControl ContentControl
    {
        // Only Document links keep their own control; other types read the signature's control.
        // The setter writes the private field in every case.
        get => Type == LinkType.Document ? _contentControl : Signature.ContentControl;
        set => _contentControl = value;
    }

    [XmlIgnore]
    public bool HasUnacknowledgedChanges => Changes != null && Changes.Any(c => !c.Acknowledged);

    [XmlIgnore]
    public ObservableCollection<Change> UnacknowledgedChangesToShow { get; set; }
    [XmlIgnore]
    public ObservableCollection<Change> UnacknowledgedChanges { get; set; }

    public void Dispose()
    {
        // Disposes whichever control the getter returns. When there is no control the flag stays
        // false, so a later call can still dispose one.
        if (_disposed || ContentControl == null) return;

        ContentControl.Dispose();
        _disposed = true;
    }

    public void SetProperty(string propertyName, object value)
    {
        object target = this;
        PropertyInfo property = GetType().GetProperty(propertyName);
        if (property == null)
        {
            // A name not found on the link is looked up on Unit, which must then be non-null. A
            // name found on neither is ignored, and a value of the wrong type makes SetValue
            // throw.
            target = Unit;
            property = target.GetType().GetProperty(propertyName);
        }

        property?.SetValue(target, value, null);
    }
}
