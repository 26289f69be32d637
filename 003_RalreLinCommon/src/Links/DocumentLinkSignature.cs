/*
 * Holds a Word content control, kept out of XML, and disposes it at most once. While the control
 * is null, Dispose leaves the object undisposed.
 */
using NetOffice.WordApi;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace RalreLin.Common.Links;

public class DocumentLinkSignature : IDisposable
{
    private bool _disposed;
    
    [XmlIgnore]
    public ContentControl ContentControl { get; set; }
    
    public void Dispose()
    {
        if (_disposed || ContentControl == null) return;

        ContentControl.Dispose();
        _disposed = true;
    }
}
