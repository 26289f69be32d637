// Stand-in for Word and the NetOffice wrappers (not served here): Word's application, its
// documents and windows, and the events Word raises.
// new Application() starts an in-memory Word with no document. Documents.Add / Documents.Open
// (the user creating or opening a document), Document.Activate, Document.Save / SaveAs2 / Close,
// selecting (Range.Select, Selection.SetRange and the like) and deleting content controls raise
// the events Word raises for them. Exceptions thrown by event handlers do not reach the caller,
// as with COM events; they go to the trace.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using NetOffice.WordApi.Enums;

namespace NetOffice.WordApi
{
    /// <summary>
    /// Every wrapper here (Application, Documents, Window, View, Options, Windows) holds only a
    /// reference to an in-process core object, so two wrappers of one Word, window or document
    /// share its state; NetOffice's wrappers instead hold COM proxies to a running Word process,
    /// and no such process is started or used here.
    /// </summary>
    public delegate void Application_DocumentOpenEventHandler(Document doc);

    public delegate void Application_NewDocumentEventHandler(Document doc);

    public delegate void Application_DocumentBeforeSaveEventHandler(Document doc, ref bool saveAsUI, ref bool cancel);

    public delegate void Application_DocumentBeforeCloseEventHandler(Document doc, ref bool cancel);

    public delegate void Application_DocumentChangeEventHandler();

    public delegate void Application_WindowActivateEventHandler(Document doc, Window wn);

    public delegate void Application_WindowSelectionChangeEventHandler(Selection sel);

    internal sealed class ApplicationCore
    {
        private int _nextHandle = 0x00A10000;
        private int _newDocuments;

        public readonly List<DocumentCore> Documents = new List<DocumentCore>();
        public WindowCore ActiveWindow;
        /// <summary>
        /// Word's Application.Version is read-only and reports the installed Word; here it is a
        /// plain field that the Version property below can also set.
        /// </summary>
        public string Version = "16.0";
        public bool Visible;
        public bool ScreenUpdating = true;
        public bool PrintPreview;
        public bool BackgroundSave = true;
        public object WordBasic;

        public Application_DocumentOpenEventHandler DocumentOpen;
        public Application_NewDocumentEventHandler NewDocument;
        public Application_DocumentBeforeSaveEventHandler DocumentBeforeSave;
        public Application_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        public Application_DocumentChangeEventHandler DocumentChange;
        public Application_WindowActivateEventHandler WindowActivate;
        public Application_WindowSelectionChangeEventHandler WindowSelectionChange;

        /// <summary>
        /// Each document gets exactly one window, made when it is added, whereas Word can show one
        /// document in several windows, so this yields one entry per open document.
        /// </summary>
        public IEnumerable<WindowCore> Windows => Documents.Select(d => d.Window).Where(w => w != null);

        /// <summary>
        /// Hwnd values come from this counter (0x00A10010, then 0x00A10020 and so on) and are not
        /// handles of operating-system windows, unlike Word's Window.Hwnd.
        /// </summary>
        public int NextHandle() => _nextHandle += 0x10;

        public string NextDocumentName() => "Document" + (++_newDocuments);

        private static readonly HashSet<Type> RunningEvents = new HashSet<Type>();

        /// <summary>
        /// Calls every handler on its own; a handler's exception goes to the trace. As in Word, an
        /// event is not raised again while its handlers are still running.
        /// </summary>
        public static void Raise(Delegate handlers, Action<Delegate> call)
        {
            if (handlers == null || !RunningEvents.Add(handlers.GetType()))
            {
                return;
            }

            try
            {
                foreach (var handler in handlers.GetInvocationList())
                {
                    try
                    {
                        call(handler);
                    }
                    catch (Exception e)
                    {
                        Trace.TraceError("Word event handler failed: {0}", e);
                    }
                }
            }
            finally
            {
                RunningEvents.Remove(handlers.GetType());
            }
        }

        public DocumentCore Add(DocumentCore document, bool opened)
        {
            Documents.Add(document);
            document.Window = new WindowCore(this, document);
            var previous = ActiveWindow;
            ActiveWindow = document.Window;
            if (opened)
            {
                Raise(DocumentOpen, h => ((Application_DocumentOpenEventHandler)h)(new Document(document)));
            }
            else
            {
                Raise(NewDocument, h => ((Application_NewDocumentEventHandler)h)(new Document(document)));
            }

            Activated(previous, document.Window);
            return document;
        }

        public void Activate(WindowCore window)
        {
            if (ReferenceEquals(ActiveWindow, window))
            {
                return;
            }

            var previous = ActiveWindow;
            ActiveWindow = window;
            Activated(previous, window);
        }

        private void Activated(WindowCore previous, WindowCore window)
        {
            Raise(DocumentChange, h => ((Application_DocumentChangeEventHandler)h)());
            if (window != null)
            {
                Raise(WindowActivate, h => ((Application_WindowActivateEventHandler)h)(new Document(window.Document), new Window(window)));
            }
        }

        /// <summary>A closed document leaves; DocumentChange follows, and the next window activates.</summary>
        public void Closed(DocumentCore document)
        {
            Documents.Remove(document);
            if (ReferenceEquals(ActiveWindow, document.Window))
            {
                ActiveWindow = Documents.LastOrDefault()?.Window;
                Activated(null, ActiveWindow);
            }
            else
            {
                Raise(DocumentChange, h => ((Application_DocumentChangeEventHandler)h)());
            }
        }

        public WindowCore RequireWindow()
        {
            if (ActiveWindow == null)
            {
                throw new COMException("This command is not available because no document is open.", unchecked((int)0x800A1098));
            }

            return ActiveWindow;
        }
    }

    /// <summary>Word's _Application interface; Application derives from it (as in NetOffice).</summary>
    public class _Application : COMObject
    {
        internal readonly ApplicationCore Core;

        internal _Application(ApplicationCore core)
        {
            Core = core;
        }

        internal _Application(COMObject parentObject, object comProxy)
            : base(parentObject, comProxy)
        {
            Core = (comProxy as _Application)?.Core ?? new ApplicationCore();
        }

        internal override object Underlying => Core;

        public Application Application => new Application(Core);
    }

    public class Application : _Application
    {

        /// <summary>Starts a new in-memory Word with no document open.</summary>
        public Application()
            : this(new ApplicationCore())
        {
        }

        /// <summary>Wraps a Word: a stand-in Application passed as comProxy is the same Word.</summary>
        public Application(COMObject parentObject, object comProxy)
            : base(parentObject, comProxy)
        {
        }

        internal Application(ApplicationCore core)
            : base(core)
        {
        }

        public Documents Documents => new Documents(Core);

        public Document ActiveDocument => new Document(Core.RequireWindow().Document);

        public Window ActiveWindow => new Window(Core.RequireWindow());

        public Selection Selection => new Selection(Core.RequireWindow());

        /// <summary>
        /// Word's Windows collection is live; this one is a list taken when the property is read,
        /// so windows opened or closed afterwards do not show in its Count or enumeration.
        /// </summary>
        public Windows Windows => new Windows(Core.Windows.ToList());

        /// <summary>The stand-in opens no document in Protected View, so there is never such a window.</summary>
        public ProtectedViewWindow ActiveProtectedViewWindow => null;

        /// <summary>Word's version, "16.0" unless set (a test may set an older one).</summary>
        public string Version
        {
            get => Core.Version;
            set => Core.Version = value;
        }

        /// <summary>False as for a Word started by automation; a host showing Word sets it.</summary>
        public bool Visible
        {
            get => Core.Visible;
            set => Core.Visible = value;
        }

        public bool ScreenUpdating
        {
            get => Core.ScreenUpdating;
            set => Core.ScreenUpdating = value;
        }

        public bool PrintPreview
        {
            get => Core.PrintPreview;
            set => Core.PrintPreview = value;
        }

        public Options Options => new Options(Core);

        /// <summary>The WordBasic object: the stand-in has none unless one is given.</summary>
        public object WordBasic
        {
            get => Core.WordBasic;
            set => Core.WordBasic = value;
        }

        public event Application_DocumentOpenEventHandler DocumentOpenEvent
        {
            add => Core.DocumentOpen += value;
            remove => Core.DocumentOpen -= value;
        }

        public event Application_NewDocumentEventHandler NewDocumentEvent
        {
            add => Core.NewDocument += value;
            remove => Core.NewDocument -= value;
        }

        public event Application_DocumentBeforeSaveEventHandler DocumentBeforeSaveEvent
        {
            add => Core.DocumentBeforeSave += value;
            remove => Core.DocumentBeforeSave -= value;
        }

        public event Application_DocumentBeforeCloseEventHandler DocumentBeforeCloseEvent
        {
            add => Core.DocumentBeforeClose += value;
            remove => Core.DocumentBeforeClose -= value;
        }

        public event Application_DocumentChangeEventHandler DocumentChangeEvent
        {
            add => Core.DocumentChange += value;
            remove => Core.DocumentChange -= value;
        }

        public event Application_WindowActivateEventHandler WindowActivateEvent
        {
            add => Core.WindowActivate += value;
            remove => Core.WindowActivate -= value;
        }

        public event Application_WindowSelectionChangeEventHandler WindowSelectionChangeEvent
        {
            add => Core.WindowSelectionChange += value;
            remove => Core.WindowSelectionChange -= value;
        }
    }

    public class Options : COMObject
    {
        private readonly ApplicationCore _core;

        internal Options(ApplicationCore core)
        {
            _core = core;
        }

        internal override object Underlying => _core;

        public bool BackgroundSave
        {
            get => _core.BackgroundSave;
            set => _core.BackgroundSave = value;
        }
    }

    public class Documents : COMObject, IEnumerable<Document>
    {
        private readonly ApplicationCore _core;

        internal Documents(ApplicationCore core)
        {
            _core = core;
        }

        internal override object Underlying => this;

        public int Count => _core.Documents.Count;

        /// <summary>A new blank document (the user's File > New); raises NewDocument.</summary>
        public Document Add()
        {
            return new Document(_core.Add(DocumentCore.CreateBlank(_core), false));
        }

        /// <summary>Opens a document file (the user's File > Open); raises DocumentOpen.</summary>
        public Document Open(object fileName)
        {
            // Word's Documents.Open takes many optional arguments (read-only, password, format and
            // more); here only the file name is taken.
            string path = Path.GetFullPath((string)fileName);
            var open = _core.Documents.FirstOrDefault(d => string.Equals(d.FullPath, path, StringComparison.OrdinalIgnoreCase));
            if (open != null)
            {
                _core.Activate(open.Window);
                return new Document(open);
            }

            var document = DocumentCore.Load(_core, path);
            return new Document(_core.Add(document, true));
        }

        public IEnumerator<Document> GetEnumerator()
        {
            return _core.Documents.ToList().Select(d => new Document(d)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal sealed class WindowCore
    {
        public WindowCore(ApplicationCore application, DocumentCore document)
        {
            Application = application;
            Document = document;
            Handle = application.NextHandle();
            Selection = new SelectionCore(document.Main);
        }

        public ApplicationCore Application { get; }
        public DocumentCore Document { get; }
        public int Handle { get; }
        public SelectionCore Selection { get; }
        public bool Visible = true;
        public WdViewType ViewType = WdViewType.wdPrintView;
        public bool ReadingLayout;
        private DocumentFormat.OpenXml.Wordprocessing.SdtElement _control;

        /// <summary>
        /// Moves the selection as the user does: entering a content control raises
        /// ContentControlOnEnter, then WindowSelectionChange follows.
        /// </summary>
        public void Select(Story story, int start, int end)
        {
            Selection.Move(story, start, end);

            var control = ControlAt(Selection.Story, Selection.SpanStart, Selection.SpanEnd);
            if (!SameControl(control, _control))
            {
                _control = control;
                if (control != null)
                {
                    var entered = new ContentControl(control, Selection.Story);
                    ApplicationCore.Raise(Document.ContentControlOnEnter, h => ((Document_ContentControlOnEnterEventHandler)h)(entered));
                }
            }

            if (ReferenceEquals(Application.ActiveWindow, this))
            {
                ApplicationCore.Raise(Application.WindowSelectionChange, h => ((Application_WindowSelectionChangeEventHandler)h)(new Selection(this)));
            }
        }

        /// <summary>The same control: the same w:sdt, or one InsertXML put back with the same ID.</summary>
        private static bool SameControl(DocumentFormat.OpenXml.Wordprocessing.SdtElement a, DocumentFormat.OpenXml.Wordprocessing.SdtElement b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            var id = a?.SdtProperties?.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.SdtId>()?.Val?.Value;
            return id != null && id == b?.SdtProperties?.GetFirstChild<DocumentFormat.OpenXml.Wordprocessing.SdtId>()?.Val?.Value;
        }

        /// <summary>The innermost content control whose content holds [start, end].</summary>
        private static DocumentFormat.OpenXml.Wordprocessing.SdtElement ControlAt(Story story, int start, int end)
        {
            DocumentFormat.OpenXml.Wordprocessing.SdtElement found = null;
            int size = int.MaxValue;
            foreach (var sdt in story.Root.Descendants<DocumentFormat.OpenXml.Wordprocessing.SdtElement>())
            {
                var (s, e) = story.SpanOf(sdt);
                if (s >= 0 && s + 1 <= start && end <= e - 1 && e - s < size)
                {
                    found = sdt;
                    size = e - s;
                }
            }

            return found;
        }
    }

    internal sealed class SelectionCore : ISpan
    {
        public SelectionCore(Story story)
        {
            Story = story;
            story.Track(this);
        }

        public Story Story { get; private set; }
        public int SpanStart { get; set; }
        public int SpanEnd { get; set; }

        public void Move(Story story, int start, int end)
        {
            if (!ReferenceEquals(story, Story))
            {
                Story.Untrack(this);
                Story = story;
                story.Track(this);
            }

            start = story.Clamp(start);
            end = story.Clamp(end);
            if (end < start)
            {
                end = start;
            }

            SpanStart = start;
            SpanEnd = end;
        }
    }

    public class Window : COMObject
    {
        internal readonly WindowCore Core;

        internal Window(WindowCore core)
        {
            Core = core;
        }

        internal override object Underlying => Core;

        public Document Document => new Document(Core.Document);

        public string Caption => Core.Document.Name;

        public int Hwnd => Core.Handle;

        /// <summary>False as for a Word started by automation; a host showing Word sets it.</summary>
        public bool Visible
        {
            get => Core.Visible;
            set => Core.Visible = value;
        }

        public View View => new View(Core);

        /// <summary>Gives the window the focus: it becomes the active window.</summary>
        public void SetFocus()
        {
            Core.Application.Activate(Core);
        }
    }

    /// <summary>A Protected View window (the stand-in never has one).</summary>
    public class ProtectedViewWindow : COMObject
    {
        private ProtectedViewWindow()
        {
        }

        internal override object Underlying => this;
    }

    public class View : COMObject
    {
        private readonly WindowCore _window;

        internal View(WindowCore window)
        {
            _window = window;
        }

        internal override object Underlying => _window;

        public WdViewType Type => _window.ViewType;

        public bool ReadingLayout => _window.ReadingLayout;
    }

    public class Windows : COMObject, IEnumerable<Window>
    {
        private readonly List<WindowCore> _windows;

        internal Windows(List<WindowCore> windows)
        {
            _windows = windows;
        }

        internal override object Underlying => this;

        public int Count => _windows.Count;

        public IEnumerator<Window> GetEnumerator() => _windows.Select(w => new Window(w)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Word's task panes collection (the add-in names only its type).</summary>
    public class TaskPanes : COMObject
    {
        internal override object Underlying => this;
    }
}
