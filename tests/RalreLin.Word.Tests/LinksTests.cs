/*
 * Checks the link features of the Word add-in against real documents built by the shared base:
 * saved links restored onto their content controls, removal of one link, a range or all links,
 * finding links, hyperlinks added after a link, and colours picked from link state. Most tests
 * start from LinkedDocument, which saves two article links sharing one signature and restores
 * them. They then read the current state back through the Links and Controls helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using RalreLin.Common.Links;
using RalreLin.Word.Enums;
using RalreLin.Word.Logic;
using RalreLin.Word.Logic.Links;
using Xunit;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// Links on a document: restored on opening, removed, followed by hyperlinks to Lex, styled.
    /// </summary>
    public class LinksTests : WordTest
    {
        /// <summary>
        /// The sentence LinkedDocument writes, plus the closing paragraph mark that Word's Content
        /// text always ends with. Tests compare against it to prove that removing links or controls
        /// leaves the wording untouched.
        /// </summary>
        private const string Original = "Zgodnie z art. 5 i art. 7 ustawy (Dz. U. z 2020 r. poz. 1740) strony mogą.\r";

        /// <summary>
        /// Resolved on every access, so each read shows the document's link list at that moment
        /// rather than a snapshot.
        /// </summary>
        private List<DocumentLink> Links => Resolve<IRalreLinDocument>().CurrentDocument.Links.ToList();

        /// <summary>
        /// Texts of all content controls in the document, in the order Word returns them.
        /// </summary>
        private static string[] Controls(Document document) => document.ContentControls.Select(c => c.Range.Text).ToArray();

        [Fact]
        public void SavedLinksAreRestoredOntoTheirContentControls()
        {
            LinkedDocument();

            var links = Links;

            Assert.Equal(new[] { "art. 5", "art. 7" }, links.Select(l => l.ContentControl.Range.Text));
            Assert.Equal("Dz. U. z 2020 r. poz. 1740", links[0].Signature.ContentControl.Range.Text);
            // Both units were tagged with the same signature Id, so restoring must hand them one
            // shared signature object.
            Assert.Same(links[0].Signature, links[1].Signature);
        }

        [Fact]
        public void LinksAreRemovedOneByOneAndInARange()
        {
            var document = LinkedDocument();
            var removal = Resolve<ILinksRemovalLogic>();

            // Art. 7 still uses the signature, so only the art. 5 control goes and the signature
            // control stays.
            removal.RemoveLink(Links[0]);
            var afterOne = Controls(document);
            // The range covers only "art. 7", not the signature. Yet the signature control is
            // expected to vanish once its last link is gone.
            var lowestIndex = removal.RemoveLinksInRange(Find(document, "i art. 7 ustawy"));

            Assert.Equal(new[] { "art. 7", "Dz. U. z 2020 r. poz. 1740" }, afterOne);
            // Zero is expected even though the art. 7 control was tagged with index 1.
            Assert.Equal(0, lowestIndex);
            Assert.Empty(Controls(document));
            Assert.Empty(Links);
            Assert.Equal(Original, Text(document));
        }

        [Fact]
        public void FindingLinksInASelectionLeavesTheLinksAfterIt()
        {
            var document = LinkedDocument();
            // The selection "Zgodnie z " holds no link, so nothing inside it can be replaced.
            Find(document, "Zgodnie z ").Select();

            Resolve<ILinksLogic>().FindLinksInSelection(out var minIndex);

            // No link was touched in the selection, so the minimum stays at its int.MaxValue
            // starting value.
            Assert.Equal(int.MaxValue, minIndex);
            Assert.Equal(new[] { "art. 5", "art. 7" }, Links.Select(l => l.ContentControl.Range.Text));
            Assert.Equal(new[] { "art. 5", "art. 7", "Dz. U. z 2020 r. poz. 1740" }, Controls(document));
            Assert.Equal(Original, Text(document));
        }

        /// <summary>
        /// A list number with a tab, or a tab and a manual line break (\v), sit in the same
        /// paragraph as the citations. Finding must still wrap exactly the unit and the signature
        /// and leave the text as it was.
        /// </summary>
        [Theory]
        [InlineData("1.\tZgodnie z art. 5 ustawy (Dz. U. z 2020 r. poz. 1740) strony mogą.")]
        [InlineData("Zgodnie z art. 5 ustawy (Dz. U. z 2020 r. poz. 1740)\tstrony\vmogą.")]
        public void LinksAreFoundInARunWithTabsAndBreaks(string text)
        {
            var document = NewDocument(text);

            Resolve<ILinksLogic>().FindLinksInDocument();

            Assert.Equal(new[] { "art. 5", "Dz. U. z 2020 r. poz. 1740" }, Controls(document));
            Assert.Equal(text + "\r", Text(document));
        }

        [Fact]
        public void AllLinksAreRemovedAndAControlNoLinkOwnsIsInvalid()
        {
            var document = LinkedDocument();
            // The Guid matches no saved signature, so no link owns this control and it counts as
            // invalid.
            var stray = AddLinkControl(document, "strony", LinkPartType.EditorialUnit, Guid.NewGuid(), 0);
            var removal = Resolve<ILinksRemovalLogic>();

            removal.RemoveInvalidLinks(stray);
            var afterInvalid = Controls(document);
            removal.RemoveAllLinks();

            Assert.Equal(new[] { "art. 5", "art. 7", "Dz. U. z 2020 r. poz. 1740" }, afterInvalid);
            Assert.Empty(Links);
            Assert.Empty(Controls(document));
        }

        [Fact]
        public void AHyperlinkToLexFollowsALinkOnceAndIsRemovedWithIt()
        {
            var document = LinkedDocument();
            var link = Links[0];
            var hyperlinks = Resolve<IHyperlinkLogic>();

            Resolve<ILinksLogic>().InsertHyperlinkAfterLink(link);
            // A second insert for the same link must not add another hyperlink; exactly one is
            // expected.
            Resolve<ILinksLogic>().InsertHyperlinkAfterLink(link);
            var inserted = document.Hyperlinks.Select(h => h.TextToDisplay + " -> " + h.Address).ToArray();
            var found = hyperlinks.AnyLinksToLexHyperlinksExists();
            // Removing the link must also remove its hyperlink and restore the original text.
            Resolve<ILinksRemovalLogic>().RemoveLink(link);

            Assert.Equal(new[] { "Zmieniony tekst hipertekstu -> http://127.0.0.1:5080/lex/dokument/16798613?unitId=art(5)" }, inserted);
            Assert.True(found);
            Assert.False(hyperlinks.AnyLinksToLexHyperlinksExists());
            Assert.Equal(Original, Text(document));
        }

        [Fact]
        public void LinksAreStyledByTheirState()
        {
            LinkedDocument();
            // Without this flag every link gets the grey not-loaded style, not the valid one.
            Resolve<IRalreLinDocument>().CurrentDocument.LinksLoaded = true;

            Resolve<ILinksStyleLogic>().StylizeLinks();

            Assert.All(Links, l => Assert.Equal(
                Tuple.Create((WdColor)(128 * 256), WdUnderline.wdUnderlineDotted),
                Tuple.Create(l.ContentControl.Range.Font.Color, l.ContentControl.Range.Font.Underline)));
        }

        /// <summary>
        /// Each colour is written as red + 256·green + 65536·blue, Word's RGB packing. For example,
        /// valid is 128*256 = 32768, green 128 with no red or blue.
        /// </summary>
        [Theory]
        [InlineData("not loaded", 166 + 256 * 166 + 65536 * 166)]
        [InlineData("incorrect", (int)WdColor.wdColorRed)]
        [InlineData("changed", 220 + 256 * 137 + 65536 * 23)]
        [InlineData("archive", 182 + 256 * 122 + 65536 * 229)]
        [InlineData("pending", 101 + 256 * 172 + 65536 * 226)]
        [InlineData("valid", 128 * 256)]
        public void ALinksStyleComesFromItsState(string state, int color)
        {
            LinkedDocument();
            var link = Links[0];
            // Only one state is switched on per case, so each row checks that state's colour on
            // its own.
            Resolve<IRalreLinDocument>().CurrentDocument.LinksLoaded = state != "not loaded";
            link.Incorrect = state == "incorrect";
            link.Changes = state == "changed" ? new List<Change> { new Change { Date = DateTime.Today } } : null;
            link.IsVersionArchive = state == "archive";
            link.IsVersionPending = state == "pending";

            Assert.Equal((WdColor)color, Resolve<ILinksStyleLogic>().GetStyleForLink(link).Color);
        }
    }
}
