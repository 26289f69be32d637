using System;
using System.IO;
using Autofac;
using NetOffice.WordApi;
using RalreLin.Word;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// Builds the container as Addin.OnConnection does for Common and Word (Common.IoC, Word.IoC
    /// and the Word application registered as itself), hands the stand-in Word to IApplication and
    /// connects the document events. Each test gets its own Word and container.
    /// </summary>
    public abstract class WordTest : IDisposable
    {
        protected readonly Application Word = new Application { Visible = true };
        protected readonly IContainer Container;
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "RalreLinWordTests", Guid.NewGuid().ToString("N"));

        protected WordTest()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<Common.IoC>();
            builder.RegisterModule<IoC>();
            builder.RegisterInstance(Word).AsSelf().SingleInstance();
            Container = builder.Build();

            Container.Resolve<IApplication>().SetApplication(Word);
            Container.Resolve<IRalreLinDocument>().ConnectEvents();
            Directory.CreateDirectory(Folder);
        }

        protected T Resolve<T>() => Container.Resolve<T>();

        /// <summary>
        /// A new document holding the text ("\r" between paragraphs), with the cursor at its end.
        /// </summary>
        protected Document NewDocument(string text = "")
        {
            var document = Word.Documents.Add();
            document.Range(0, 0).Text = text;
            var end = document.Content.End - 1;
            document.Range(end, end).Select();
            return document;
        }

        /// <summary>
        /// The first occurrence of text in the document as a range (Word's Find).
        /// </summary>
        protected Range Find(Document document, string text)
        {
            var range = document.Content;
            range.Find.Execute(text);
            return range;
        }

        /// <summary>
        /// Puts the cursor before the first occurrence of text in the document.
        /// </summary>
        protected void PlaceCursorBefore(Document document, string text)
        {
            var start = Find(document, text).Start;
            document.Range(start, start).Select();
        }

        protected string Text(Document document) => document.Content.Text;

        public void Dispose()
        {
            Container.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
