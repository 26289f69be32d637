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
    public class CustomXMLParts : COMObject
    {
        private readonly DocumentCore _document;

        internal CustomXMLParts(DocumentCore document)
        {
            _document = document;
        }

        internal override object Underlying => this;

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

        /// <summary>Stores the XML as UTF-8 (whatever encoding its declaration named).</summary>
        internal static void Write(CustomXmlPart part, string xml)
        {
            var document = XDocument.Parse(xml);
            document.Declaration = new XDeclaration("1.0", "utf-8", null);
            using (var stream = part.GetStream(FileMode.Create, FileAccess.Write))
            using (var writer = System.Xml.XmlWriter.Create(stream, new System.Xml.XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                document.Save(writer);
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

        /// <summary>The part's XML, as Word gives it (without an XML declaration).</summary>
        public string XML => XDocument.Parse(Read(Part)).Root.ToString(SaveOptions.DisableFormatting);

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

        /// <summary>
        /// Makes a task pane in the active window: the control is an instance of the COM-visible
        /// class whose ProgId attribute is CTPAxID, found among the loaded assemblies.
        /// </summary>
        public _CustomTaskPane CreateCTP(string CTPAxID, string CTPTitle)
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

            var window = _application.Documents.Count > 0 ? _application.ActiveWindow : null;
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

        public void Invalidate()
        {
        }

    }
}
