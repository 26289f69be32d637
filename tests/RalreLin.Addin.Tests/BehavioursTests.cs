/*
 * Tests the add-in's document behaviours end to end. The base constructor builds a fresh container
 * and the constructor here connects the add-in to Word. Each test then drives Word by typing,
 * selecting, deleting, saving or opening, so that Word's events start the behaviours. It then
 * checks the document, the add-in's links, its notifications or the file written to disk, which it
 * reads with the Open XML SDK. Links come from MarkLinks. Saves go through SaveAs, which reports
 * each save through SaveEvents after Word has written the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using RalreLin.Common.EditorialUnits;
using RalreLin.Common.Notifications;
using RalreLin.Word;
using RalreLin.Word.Keys;
using RalreLin.Word.Logic;
using RalreLin.Word.Logic.Links;
using Xunit;
using Document = NetOffice.WordApi.Document;

namespace RalreLin.Addin.Tests
{
    /// <summary>
    /// The document behaviours, executed as the add-in executes them and started by the
    /// stand-in Word's events, each checked on the document that results.
    /// </summary>
    public class BehavioursTests : AddinTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so Connect runs once per test on its own
        /// container. The behaviours are therefore in place before the test opens its first
        /// document.
        /// </summary>
        public BehavioursTests()
        {
            Connect();
        }

        /// <summary>
        /// Gives the text of each content control in the order Word lists them. Comparing these
        /// arrays before and after an action shows whether any control was added or removed.
        /// </summary>
        private static string[] Texts(Document document) =>
            document.ContentControls.Select(c => c.Range.Text).ToArray();

        [Fact]
        public void LinksAreSavedToTheDocumentWhenItIsSaved()
        {
            var document = NewDocument(ActReference);
            MarkLinks();
            // These are the Ids of the links marked in memory. The assertion compares them, in the
            // same order, with what ILinksXmlStorage restores.
            var marked = Current.Links.Select(l => l.Id).ToArray();
            var path = SaveAs(document, "a.docx");
            Close(document);

            // The document was closed without saving changes, so the Ids that Restore returns
            // after this reopening must have come through the saved file.
            Word.Documents.Open(path);

            // Without this check, an empty list on both sides would let the comparison pass with
            // nothing saved.
            Assert.NotEmpty(marked);
            Assert.Equal(marked, Resolve<ILinksXmlStorage>().Restore().Select(l => l.Id));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ACopiedLinkControlIsRemovedWhenEnteredOrBeforeSave(bool save)
        {
            var document = NewDocument(ActReference + " Art. 5 ust. 1 też.");
            MarkLinks();
            Current.LinksLoaded = true;
            // These are the controls as they stand before the copy exists. Once the copy is
            // removed, exactly this list should remain.
            var linked = Texts(document);
            // A copy of the link's control, around the "Art. 5 ust. 1" of the last sentence.
            var end = document.Content.End - " też.\r".Length;
            // The range ends just before " też.\r", which is 6 characters, and starts 13
            // characters earlier, the length of "Art. 5 ust. 1". It therefore wraps exactly the
            // words of the last sentence.
            var copy = document.ContentControls.Add(WdContentControlType.wdContentControlRichText, document.Range(end - "Art. 5 ust. 1".Length, end));
            // Sharing the first link's tag is what makes this control a copy of that link rather
            // than a new control.
            copy.Tag = document.ContentControls.First().Tag;
            // The behaviours after the removal are not given the deleted control to read.
            var errors = new MemoryAppender { Threshold = log4net.Core.Level.Error };
            var log = (Hierarchy)LogManager.GetRepository();
            // The appender on the root logger collects every error-level event logged while the
            // behaviours run.
            log.Root.AddAppender(errors);
            log.Configured = true;

            if (save)
            {
                // The save path: the control must be gone from the document that Word writes.
                SaveAs(document, "a.docx");
            }
            else
            {
                // The other path: selecting the copy's range puts the cursor inside the control.
                copy.Range.Select();
            }

            // The appender is detached before the assertions, so a failing assertion cannot leave
            // it on the root logger for later tests.
            log.Root.RemoveAppender(errors);
            Assert.Empty(errors.GetEvents());
            Assert.Equal(linked, Texts(document));
            // Only the control is removed: its words stay at the end of the text.
            Assert.EndsWith("Art. 5 ust. 1 też.\r", document.Content.Text);
        }

        [Fact]
        public void UnitsAreRenumberedAfterOneIsDeleted()
        {
            var document = NewDocument("");
            var units = new EditorialUnits();
            // Each pass inserts an article unit at the cursor, types its text and starts a new
            // paragraph, which leaves three numbered articles.
            foreach (var text in new[] { " Pierwszy.", " Drugi.", " Trzeci." })
            {
                Resolve<IAutonumberingLogic>().InsertEditorialUnit(units.GetUnit("artykul"));
                Word.Selection.TypeText(text);
                Word.Selection.TypeParagraph();
            }

            document.Paragraphs.First().Range.Select();
            // Deleting the whole first paragraph removes the first article together with its
            // number control.
            Word.Selection.Delete();
            // A selection change follows the deletion. After it, the two remaining units are
            // expected to be numbered 1 and 2.
            document.Range(0, 0).Select();

            Assert.Equal(new[] { "Art. 1.", "Art. 2." }, Texts(document));
        }

        [Fact]
        public void EnteringAUnitsNumberLeavesTheCursorAfterIt()
        {
            var document = NewDocument("");
            Resolve<IAutonumberingLogic>().InsertEditorialUnit(new EditorialUnits().GetUnit("artykul"));
            Word.Selection.TypeText(" Pierwszy.");
            var number = document.ContentControls.Single();

            // Start + 1 falls inside the number control. For a control spanning 1 to 8, the cursor
            // is set at 2.
            document.Range(number.Range.Start + 1, number.Range.Start + 1).Select();

            // In that example the cursor must end at 9, one character past the control's end.
            Assert.Equal(number.Range.End + 1, Word.Selection.Start);
        }

        [Fact]
        public void DeletingTheSignatureRemovesItsLinks()
        {
            var document = NewDocument(ActReference);
            MarkLinks();
            // This picks the control that wraps the act's journal reference.
            var signature = document.ContentControls.Single(c => c.Range.Text == "Dz. U. z 2020 r. poz. 1740");

            signature.Delete();

            // Deleting that one control leaves no links at all, not only its own.
            Assert.Empty(Current.Links);
        }

        [Fact]
        public void TheFirstDocumentChecksForAnUpdateAndNotifiesIt()
        {
            var updateXml = Path.Combine(Folder, "update.xml");
            // The feed lists a version far above any real one, and UpdateUrl points at this local
            // file.
            File.WriteAllText(updateXml, "<item><version>99.0.0.0</version><url>RalreLin.msi</url></item>");
            var updateUrl = Common.Properties.Settings.Default.UpdateUrl;
            Common.Properties.Settings.Default.UpdateUrl = updateXml;
            // The updaters of earlier tests' add-ins stay on the updater's static event and, under
            // Mono, stop at DispatcherHelper before this add-in's updater is reached: only it stays.
            var updates = typeof(AutoUpdaterDotNET.AutoUpdater).GetField("CheckForUpdateEvent", BindingFlags.NonPublic | BindingFlags.Static);
            // GetInvocationList returns subscribers in the order they were added, so Last is the
            // subscriber added most recently, by this test's add-in.
            updates.SetValue(null, ((Delegate)updates.GetValue(null)).GetInvocationList().Last());
            // The finally block puts the URL back even when opening the document throws.
            try
            {
                // Showing the update task pane goes through DispatcherHelper and WPF: only the
                // flag and the notification set before it are checked.
                NewDocument("Umowa");
            }
            finally
            {
                Common.Properties.Settings.Default.UpdateUrl = updateUrl;
            }

            Assert.True(Resolve<IRalreLinWindow>().UpdateAvailable);
            Assert.Contains(Resolve<INotificationCenter>().CurrentNotifications, n => n.Type == NotificationType.Info);
        }

        [Fact]
        public void AbsoluteAttachmentPathsBecomeRelativeWhenTheDocumentIsSaved()
        {
            var document = NewDocument("Umowa ");
            // Saving first gives the document a Path, which the attachment's path is made relative
            // to.
            SaveAs(document, "umowa.docx");
            var attachment = Path.Combine(Folder, "zalaczniki", "skan.pdf");
            Directory.CreateDirectory(Path.GetDirectoryName(attachment));
            File.WriteAllText(attachment, "skan");
            var logic = Resolve<IAttachmentsLogic>();
            logic.InsertAttachment(1, "Skan", attachment);
            // After this call the hyperlink holds an absolute path, so any relative address found
            // later must have come from the save.
            logic.ConvertAllToAbsolutePaths(document, document.Path);

            // This is Word's own Save, with no SaveEvents.Saved call, so the conversion has to
            // follow Word's save event.
            document.Save();

            // The expected address is relative to the document's folder and uses forward slashes.
            Assert.Equal("zalaczniki/skan.pdf", document.Hyperlinks.Single().Address);
        }

        [Fact]
        public void ANewDocumentIsStampedWithTheLinkChangesDate()
        {
            var document = NewDocument("Umowa");

            // The stamp holds today's date written as yyyy-MM-dd.
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"),
                document.Variables.Single(v => v.Name == VariableKeys.LinkChangesUpdateDate).Value);
        }

        [Theory]
        [InlineData("a.docx", false, null)]
        [InlineData("a.doc", false, "UnsupportedFile")]
        [InlineData("a.docx", true, "ProtectedFile")]
        public void OpeningAnUnsupportedOrProtectedFileIsNotified(string name, bool protect, string notification)
        {
            // Saving as .docx and closing leaves a file that the cases below copy or alter.
            var path = SaveAs(NewDocument("Umowa"), "saved.docx");
            Close(Word.ActiveDocument);
            if (protect)
            {
                using (var package = WordprocessingDocument.Open(path, true))
                {
                    var settings = package.MainDocumentPart.DocumentSettingsPart.Settings;
                    // This writes read-only protection with enforcement on into the settings part,
                    // so Word opens the file as protected.
                    settings.PrependChild(new DocumentProtection { Edit = DocumentProtectionValues.ReadOnly, Enforcement = true });
                }
            }

            // The copy takes the case's name. With "a.doc", a .docx file is opened under a .doc
            // name.
            File.Copy(path, Path.Combine(Folder, name));
            Word.Documents.Open(Path.Combine(Folder, name));

            // No notification is expected when the name is null, and one otherwise. Only the two
            // file notifications are compared, so other notifications do not affect the result.
            Assert.Equal(new[] { notification }.Where(n => n != null),
                Resolve<INotificationCenter>().CurrentNotifications.Select(n => n.Type.ToString())
                    .Where(t => t == "UnsupportedFile" || t == "ProtectedFile"));
        }

        [Fact]
        public void SavingToAnUnsupportedFormatClearsTheLinksAndNotifies()
        {
            var document = NewDocument(ActReference);
            MarkLinks();

            // Only the file name, ending in .doc, differs from a normal save; the format is left
            // null.
            SaveAs(document, "a.doc");

            Assert.Empty(Current.Links);
            Assert.Contains(Resolve<INotificationCenter>().CurrentNotifications, n => n.Type == NotificationType.UnsupportedFile);
        }

        [Fact]
        public void LinksStyleIsLeftOutOfTheSavedFileAndRestoredAfterSave()
        {
            var document = NewDocument(ActReference);
            MarkLinks();
            // These are the font colours of the linked controls in the open document, taken before
            // saving.
            var styled = Current.Links.Select(l => (int)l.ContentControl.Range.Font.Color).ToArray();

            var path = SaveAs(document, "a.docx");

            using (var package = WordprocessingDocument.Open(path, false))
            {
                // No run-level content control in the saved file may carry a colour.
                Assert.Empty(package.MainDocumentPart.Document.Descendants<SdtRun>().SelectMany(sdt => sdt.Descendants<Color>()));
            }

            // After the save, every link shows its earlier colour again.
            Assert.Equal(styled, Current.Links.Select(l => (int)l.ContentControl.Range.Font.Color));
            // This proves the links were coloured, so the empty check above could not have passed
            // trivially.
            Assert.DoesNotContain((int)WdColor.wdColorAutomatic, styled);
        }
    }
}
