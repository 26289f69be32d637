/*
 * Runs ILinksLogic end to end against a local LexApiServer on a free loopback port. The
 * constructor starts the server, points Settings.Default.LexApiUrl at it and logs on. Dispose
 * restores the previous URL and stops the server. The shared text cites three acts: two are known
 * to the server and the third comes back marked incorrect. The tests follow the flow of finding,
 * mapping to content controls and updating data, and also check removing all links and linking
 * only within a selection.
 */
using System;
using System.Linq;
using NetOffice.WordApi.Enums;
using RalreLin.Common.Properties;
using RalreLin.Common.Authentication;
using RalreLin.Tests;
using RalreLin.Word.Logic;
using Xunit;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// Finding and checking the links of a document against the Lex API stand-in and its data
    /// file (stubs/LexApiServer/LexApiData.json), signed in as its user.
    /// </summary>
    public class LexApiLinksTests : WordTest, IDisposable
    {
        /// <summary>
        /// Three citations: two known to the server's data and one, Dz.U.2018.999, that it does not
        /// know.
        /// </summary>
        private const string Text =
            "Zgodnie z art. 5 ust. 2 ustawy z dnia 12 marca 2015 r. o ochronie danych w rejestrach publicznych " +
            "(Dz. U. z 2020 r. poz. 1740), art. 3 pkt 1 ustawy z dnia 20 czerwca 1997 r. o porządku w sprawach " +
            "lokalnych (Dz. U. z 1997 r. Nr 98, poz. 602) oraz art. 7 ustawy z dnia 5 maja 2018 r. (Dz. U. z 2018 r. poz. 999).";

        private readonly LexApiServer.LexApiServer _server = new LexApiServer.LexApiServer(Loopback.FreePort());
        /// <summary>
        /// Settings.Default is shared by the whole process, so the old URL is kept to be put back
        /// in Dispose.
        /// </summary>
        private readonly string _previousUrl = Settings.Default.LexApiUrl;

        public LexApiLinksTests()
        {
            _server.Start();
            Settings.Default.LexApiUrl = _server.ApiUrl;
            Resolve<IAuthenticationContext>().LogOn("jan.kowalski", "Haslo-1234");
        }

        [Fact]
        public void LinksFoundAreCheckedInLexMarkedAsContentControlsAndVerifiedAgain()
        {
            var document = NewDocument(Text);
            var linksLogic = Resolve<ILinksLogic>();

            // FindLinksInDocument returns lists grouped under keys; they are flattened into one
            // list of found links.
            var found = linksLogic.FindLinksInDocument().Values.SelectMany(l => l).ToList();
            // Finding alone has already wrapped a recognised unit in a content control; the first
            // one is taken.
            var marked = document.ContentControls.First();

            var act = found.Single(l => l.Signature.ToString() == "Dz.U.2020.1740");
            Assert.Equal(("17100001", 2L), (act.Nro, act.Version));
            Assert.Contains("za pomocą środków komunikacji elektronicznej", act.PreviewText);
            var otherAct = found.Single(l => l.Signature.ToString() == "Dz.U.1997.98.602");
            Assert.Equal(("17100002", 1L), (otherAct.Nro, otherAct.Version));
            Assert.Contains("utrzymanie czystości", otherAct.PreviewText);
            var unknown = found.Single(l => l.Signature.ToString() == "Dz.U.2018.999");
            Assert.False(act.Incorrect || otherAct.Incorrect);
            Assert.True(unknown.Incorrect);
            Assert.NotEmpty(unknown.ErrorMessage);
            // The light green the finder gives a unit it marks.
            Assert.Equal(("art. 5 ust. 2", (WdColor)(0x36 + 0xB0 * 256 + 0x4B * 65536)), (marked.Range.Text, marked.Range.Font.Color));

            // Mapping stores each found link in CurrentDocument.Links with a content control over
            // its text in the document.
            linksLogic.MapLinksToContentControlsInDocument(found);

            Assert.Equal(found.Count, Resolve<IRalreLinDocument>().CurrentDocument.Links.Count());
            Assert.All(found, l => Assert.Contains(l.ContentControl.Range.Text, Text));

            var verified = Resolve<IRalreLinDocument>().CurrentDocument.Links.Single(l => l.Nro == "17100001");
            // Cleared so that the next assertion can only pass if UpdateLinksData fetches the
            // preview text again.
            verified.PreviewText = null;

            // The date passed is the point from which changes are fetched; all three changes
            // asserted below fall after it.
            linksLogic.UpdateLinksData(new DateTime(2022, 1, 1));

            Assert.Contains("za pomocą środków komunikacji elektronicznej", verified.PreviewText);
            // Its unit's and its document's change of 2022-03-01 and the implementing act of 2023.
            Assert.Equal(new[] { "2022-03-01", "2022-03-01", "2023-06-15" }, verified.Changes.Select(c => c.Date.ToString("yyyy-MM-dd")).OrderBy(d => d).ToArray());
        }

        [Fact]
        public void AfterAllLinksAreRemovedCheckingTheDocumentAgainLinksThemAgain()
        {
            var document = NewDocument(Text);
            var linksLogic = Resolve<ILinksLogic>();
            linksLogic.MapLinksToContentControlsInDocument(linksLogic.FindLinksInDocument().Values.SelectMany(l => l).ToList());
            var linked = document.ContentControls.Select(c => c.Range.Text).ToArray();

            // Removing all links removes their content controls, leaving none.
            Resolve<ILinksRemovalLogic>().RemoveAllLinks();
            var left = document.ContentControls.Count;
            // Finding and mapping again restores the same controls over the same text.
            linksLogic.MapLinksToContentControlsInDocument(linksLogic.FindLinksInDocument().Values.SelectMany(l => l).ToList());

            Assert.Equal(0, left);
            Assert.Equal(linked, document.ContentControls.Select(c => c.Range.Text));
        }

        [Fact]
        public void OnlyTheReferencesInTheSelectionAreLinkedAndItsMarkersLeave()
        {
            const string citations =
                "Zgodnie z art. 5 ust. 1 ustawy (Dz. U. z 2020 r. poz. 1740) oraz art. 3 ustawy (Dz. U. z 1997 r. Nr 98, poz. 602), " +
                "jak orzekł Sąd Najwyższy w wyroku I CSK 12/20, dane się udostępnia.";
            var document = NewDocument(citations);
            // Selects only the second citation, with its unit and its source.
            Find(document, "oraz art. 3 ustawy (Dz. U. z 1997 r. Nr 98, poz. 602)").Select();
            var linksLogic = Resolve<ILinksLogic>();

            // minIndex comes back from finding and is passed on to mapping so both work on the
            // same position within the selection.
            var found = linksLogic.FindLinksInSelection(out var minIndex);
            linksLogic.MapLinksToContentControlsInSelection(found.Values.SelectMany(l => l).ToList(), minIndex);

            // Only the link inside the selection is kept, with the number the server gives that
            // act.
            Assert.Equal(new[] { "art. 3 17100002" }, Resolve<IRalreLinDocument>().CurrentDocument.Links.Select(l => l.ContentControl.Range.Text + " " + l.Nro));
            // Two controls appear: one over the unit and one over the source citation.
            Assert.Equal(new[] { "art. 3", "Dz. U. z 1997 r. Nr 98, poz. 602" }, document.ContentControls.Select(c => c.Range.Text));
            // Linking adds controls and markers only; the text itself is unchanged.
            Assert.Equal(citations + "\r", document.Content.Text);
            // No bookmark is left behind after linking the selection.
            Assert.Empty(document.Bookmarks);
        }

        void IDisposable.Dispose()
        {
            Settings.Default.LexApiUrl = _previousUrl;
            _server.Dispose();
            // The URL and server are restored before the base cleanup runs.
            base.Dispose();
        }
    }
}
