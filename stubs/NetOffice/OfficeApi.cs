// Stand-in for Word and the NetOffice wrappers (not served here): the Office types the add-in
// uses - custom XML parts (kept as customXml parts of the package, so they travel with the
// file), custom task panes and their factory, and the ribbon's control and UI objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using DocumentFormat.OpenXml.CustomXmlDataProperties;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.OfficeApi.Enums;
using NetOffice.WordApi;

namespace NetOffice.OfficeApi
{
    public class CustomXMLParts : COMObject, IEnumerable<CustomXMLPart>
    {
        private readonly DocumentCore _document;
        private readonly string _namespace;

        internal CustomXMLParts(DocumentCore document, string namespaceUri)
        {
            _document = document;
            _namespace = namespaceUri;
        }

        internal override object Underlying => this;

        private List<CustomXmlPart> Items => _document.MainPart.CustomXmlParts
            .Where(p => _namespace == null || CustomXMLPart.NamespaceOf(p) == _namespace)
            .ToList();

        public int Count => Items.Count;

        public CustomXMLPart this[object index]
        {
            get
            {
                var items = Items;
                int i = Convert.ToInt32(index);
                if (i < 1 || i > items.Count)
                {
                    throw new COMException("The requested member of the collection does not exist.", unchecked((int)0x800A1735));
                }

                return new CustomXMLPart(_document, items[i - 1]);
            }
        }

        /// <summary>Adds a part holding the XML (well-formed, else the COM error Word gives).</summary>
        public CustomXMLPart Add(string XML)
        {
            try
            {
                XDocument.Parse(XML);
            }
            catch (Exception)
            {
                throw new COMException("The XML is not well formed.", unchecked((int)0x80004005));
            }

            var part = _document.MainPart.AddCustomXmlPart(CustomXmlPartType.CustomXml);
            CustomXMLPart.Write(part, XML);
            var properties = part.AddNewPart<CustomXmlPropertiesPart>();
            properties.DataStoreItem = new DataStoreItem(new SchemaReferences()) { ItemId = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}" };
            _document.MarkChanged();
            return new CustomXMLPart(_document, part);
        }

        public CustomXMLPart SelectByID(string Id)
        {
            var part = _document.MainPart.CustomXmlParts.FirstOrDefault(p => string.Equals(CustomXMLPart.IdOf(p), Id, StringComparison.OrdinalIgnoreCase));
            return part == null ? null : new CustomXMLPart(_document, part);
        }

        public CustomXMLParts SelectByNamespace(string NamespaceURI)
        {
            return new CustomXMLParts(_document, NamespaceURI ?? string.Empty);
        }

        public IEnumerator<CustomXMLPart> GetEnumerator() => Items.Select(p => new CustomXMLPart(_document, p)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CustomXMLPart : COMObject
    {
        private readonly DocumentCore _document;
        private readonly CustomXmlPart _part;

        internal CustomXMLPart(DocumentCore document, CustomXmlPart part)
        {
            _document = document;
            _part = part;
        }

        internal override object Underlying => _part;

        internal static string IdOf(CustomXmlPart part)
        {
            return part.CustomXmlPropertiesPart?.DataStoreItem?.ItemId?.Value;
        }

        internal static string Read(CustomXmlPart part)
        {
            using (var reader = new StreamReader(part.GetStream(FileMode.Open, FileAccess.Read), Encoding.UTF8, true))
            {
                return reader.ReadToEnd();
            }
        }

        internal static void Write(CustomXmlPart part, string xml)
        {
            using (var writer = new StreamWriter(part.GetStream(FileMode.Create, FileAccess.Write), new UTF8Encoding(false)))
            {
                writer.Write(xml);
            }
        }

        internal static string NamespaceOf(CustomXmlPart part)
        {
            try
            {
                return XDocument.Parse(Read(part)).Root?.Name.NamespaceName ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private CustomXmlPart Part
        {
            get
            {
                if (!_document.MainPart.CustomXmlParts.Contains(_part))
                {
                    throw new COMException("The object has been deleted.", unchecked((int)0x800A16C1));
                }

                return _part;
            }
        }

        public string Id => IdOf(Part);

        public string NamespaceURI => NamespaceOf(Part);

        public bool BuiltIn => false;

        /// <summary>The part's XML, as Word gives it (without an XML declaration).</summary>
        public string XML => XDocument.Parse(Read(Part)).Root.ToString(SaveOptions.DisableFormatting);

        public bool LoadXML(string XML)
        {
            XDocument.Parse(XML);
            Write(Part, XML);
            _document.MarkChanged();
            return true;
        }

        public void Delete()
        {
            _document.MainPart.DeletePart(Part);
            _document.MarkChanged();
        }
    }

    /// <summary>The host's task pane factory: it makes a pane holding the control registered under a ProgID.</summary>
    public class ICTPFactory : COMObject
    {
        private readonly WordApi.Application _application;

        /// <summary>The stand-in Word's factory for its active window.</summary>
        public ICTPFactory(WordApi.Application application)
        {
            _application = application;
        }

        internal override object Underlying => this;

        public _CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle)
        {
            return CreateCTP(CTPAxID, CTPTitle, null);
        }

        /// <summary>
        /// Makes a task pane in the window: the control is an instance of the COM-visible class
        /// whose ProgId attribute is CTPAxID, found among the loaded assemblies.
        /// </summary>
        public _CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle, object CTPParentWindow)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a =>
                {
                    try
                    {
                        return a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        return e.Types.Where(t => t != null).ToArray();
                    }
                })
                .FirstOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>(false)?.Value == CTPAxID);
            if (type == null)
            {
                throw new COMException("Class not registered: " + CTPAxID, unchecked((int)0x80040154));
            }

            var window = CTPParentWindow ?? (_application.Documents.Count > 0 ? _application.ActiveWindow : null);
            return new CustomTaskPane(CTPTitle, window, Activator.CreateInstance(type));
        }
    }

    public class _CustomTaskPane : COMObject
    {
        private bool _visible;
        private MsoCTPDockPosition _dockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;

        internal _CustomTaskPane(string title, object window, object contentControl)
        {
            Title = title;
            Window = window;
            ContentControl = contentControl;
        }

        internal override object Underlying => this;

        public string Title { get; }

        /// <summary>The Word window the pane belongs to.</summary>
        public object Window { get; private set; }

        /// <summary>The control shown in the pane.</summary>
        public object ContentControl { get; private set; }

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    VisibleStateChangeEvent?.Invoke(this);
                }
            }
        }

        public int Width { get; set; } = 400;

        public int Height { get; set; } = 200;

        public MsoCTPDockPosition DockPosition
        {
            get => _dockPosition;
            set
            {
                if (_dockPosition != value)
                {
                    _dockPosition = value;
                    DockPositionStateChangeEvent?.Invoke(this);
                }
            }
        }

        public MsoCTPDockPositionRestrict DockPositionRestrict { get; set; }

        public void Delete()
        {
            Visible = false;
            Window = null;
            ContentControl = null;
        }

        public event CustomTaskPane_VisibleStateChangeEventHandler VisibleStateChangeEvent;

        public event CustomTaskPane_DockPositionStateChangeEventHandler DockPositionStateChangeEvent;
    }

    public delegate void CustomTaskPane_VisibleStateChangeEventHandler(_CustomTaskPane customTaskPaneInst);

    public delegate void CustomTaskPane_DockPositionStateChangeEventHandler(_CustomTaskPane customTaskPaneInst);

    public class CustomTaskPane : _CustomTaskPane
    {
        internal CustomTaskPane(string title, object window, object contentControl)
            : base(title, window, contentControl)
        {
        }
    }

    /// <summary>The ribbon control a callback is called for.</summary>
    public class IRibbonControl : COMObject
    {
        /// <summary>A control of the ribbon (the host makes these); context is the window it is in.</summary>
        public IRibbonControl(string id, string tag, object context)
        {
            Id = id;
            Tag = tag;
            Context = context;
        }

        internal override object Underlying => this;

        public string Id { get; }

        public string Tag { get; }

        public object Context { get; }
    }

    /// <summary>The loaded ribbon: invalidating makes the host ask the callbacks again.</summary>
    public class IRibbonUI : COMObject
    {
        internal override object Underlying => this;

        /// <summary>The controls invalidated since the host last asked ("*" for all of them).</summary>
        public List<string> Invalidated { get; } = new List<string>();

        public void Invalidate()
        {
            Invalidated.Add("*");
        }

        public void InvalidateControl(string ControlID)
        {
            Invalidated.Add(ControlID);
        }

        public void InvalidateControlMso(string ControlID)
        {
            Invalidated.Add(ControlID);
        }

        public void ActivateTab(string ControlID)
        {
        }
    }
}
