using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using RalreLin.Common;
using RalreLin.Common.Authentication;
using RalreLin.Common.Properties;
using RalreLin.Tests;
using RalreLin.UI.TaskPanes;
using RalreLin.UI.Utils;
using RalreLin.Word;
using RalreLin.Word.Logic;

namespace RalreLin.Addin.Tests
{
    /// <summary>
    /// Joins the add-in as Addin.OnConnection does: the Common, Word and add-in modules, the add-in
    /// as IAddin and the stand-in Word; Connect then hands Word to IApplication, connects the
    /// document events and executes the behaviours as RalreLin.Init does. UI.IoC scans the UI
    /// assembly, whose windows need WPF, so the UI services the behaviours take are registered
    /// alone, with stand-ins where they need WPF (task panes) or user32 (the save-events wrapper).
    /// </summary>
    public abstract class AddinTest : IDisposable
    {
        protected const string ActReference = "Zgodnie z art. 5 ust. 1 ustawy z dnia 12 marca 2015 r. o ochronie danych " +
                                              "w rejestrach publicznych (Dz. U. z 2020 r. poz. 1740) rejestr jest jawny.";

        protected readonly Application Word = new Application { Visible = true };
        protected readonly IContainer Container;
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "RalreLinAddinTests", Guid.NewGuid().ToString("N"));
        internal readonly SaveEvents SaveEvents = new SaveEvents();
        private LexApiServer.LexApiServer _lex;
        private string _lexApiUrl;

        protected AddinTest()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Common.IoC>();
            builder.RegisterModule<Word.IoC>();
            builder.RegisterType<AuthenticatedInvoker>().As<IAuthenticatedInvoker>().SingleInstance();
            builder.RegisterInstance(new NoTaskPanes()).As<ITaskPanesManager>();
            builder.RegisterModule<IoC>();
            builder.RegisterInstance(new Addin()).As<IAddin>().SingleInstance();
            builder.RegisterInstance(Word).AsSelf().SingleInstance();
            builder.RegisterInstance(SaveEvents).As<IWordSaveEventsWrapper>();
            Container = builder.Build();
            Global.Container = Container;
            Directory.CreateDirectory(Folder);
        }

        protected T Resolve<T>() => Container.Resolve<T>();

        protected IOpenedDocument Current => Resolve<IRalreLinDocument>().CurrentDocument;

        /// <summary>
        /// OnConnection's steps after the runtime checks, up to RalreLin.Init's ExecuteBehaviours.
        /// </summary>
        protected void Connect()
        {
            Resolve<IApplication>().SetApplication(Word);
            Resolve<IRalreLinDocument>().ConnectEvents();
            typeof(RalreLin).GetMethod("ExecuteBehaviours", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(Resolve<RalreLin>(), null);
        }

        /// <summary>
        /// A new document holding the text, with the cursor at its start.
        /// </summary>
        protected Document NewDocument(string text)
        {
            var document = Word.Documents.Add();
            document.Range(0, 0).Text = text;
            document.Range(0, 0).Select();
            return document;
        }

        /// <summary>
        /// Finding references in Word, signed in to the Lex API stand-in: the references found in
        /// the document, checked in Lex and marked as linked content controls.
        /// </summary>
        protected void MarkLinks()
        {
            _lex = new LexApiServer.LexApiServer(Loopback.FreePort());
            _lex.Start();
            _lexApiUrl = Settings.Default.LexApiUrl;
            Settings.Default.LexApiUrl = _lex.ApiUrl;
            Resolve<IAuthenticationContext>().LogOn("jan.kowalski", "Haslo-1234");

            var logic = Resolve<ILinksLogic>();
            var links = logic.FindLinksInDocument().SelectMany(found => found.Value).ToList();
            logic.MapLinksToContentControlsInDocument(links);
            logic.AdjustContentControls(links);
        }

        /// <summary>
        /// The user's Save As: Word raises DocumentBeforeSave, writes the file, and the save-events
        /// wrapper reports the save.
        /// </summary>
        protected string SaveAs(Document document, string name, WdSaveFormat? format = null)
        {
            var path = Path.Combine(Folder, name);
            var firstSave = string.IsNullOrEmpty(document.Path);
            document.SaveAs2(path, format);
            SaveEvents.Saved(document, firstSave);
            return path;
        }

        protected void Close(Document document) => document.Close(WdSaveOptions.wdDoNotSaveChanges);

        public void Dispose()
        {
            if (_lex != null)
            {
                Resolve<IAuthenticationContext>().Clear();
                Settings.Default.LexApiUrl = _lexApiUrl;
                _lex.Dispose();
            }

            Container.Dispose();

            Directory.Delete(Folder, true);
        }
    }
}
