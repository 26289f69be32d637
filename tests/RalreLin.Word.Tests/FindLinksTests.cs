using System.Linq;
using System.Net;
using System.Net.Sockets;
using RalreLin.Common.Authentication;
using RalreLin.Common.Properties;
using RalreLin.Word.Logic;
using RalreLin.Word.Logic.Links;
using Xunit;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// Finding the references to acts and judgments in a document, checking them in Lex (the Lex
    /// API stand-in and its data file) and marking them with link content controls.
    /// </summary>
    public class FindLinksTests : WordTest
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private const string Citations =
            "Zgodnie z art. 5 ust. 1 ustawy (Dz. U. z 2020 r. poz. 1740) oraz art. 3 ustawy (Dz. U. z 1997 r. Nr 98, poz. 602), " +
            "jak orzekł Sąd Najwyższy w wyroku I CSK 12/20, dane się udostępnia.";

        /// <summary>
        /// Runs the find with the Lex API stand-in serving the signed-in user; returns the links
        /// mapped, each as its control's text and its Lex number.
        /// </summary>
        private string[] FindLinks(bool inSelection)
        {
            var previous = Settings.Default.LexApiUrl;
            using (var lex = new LexApiServer.LexApiServer(FreePort()))
            {
                lex.Start();
                Settings.Default.LexApiUrl = lex.ApiUrl;
                try
                {
                    Resolve<IAuthenticationContext>().LogOn("jan.kowalski", "Haslo-1234");
                    var logic = Resolve<ILinksLogic>();
                    if (inSelection)
                    {
                        var found = logic.FindLinksInSelection(out var minIndex);
                        logic.MapLinksToContentControlsInSelection(found.Values.SelectMany(l => l).ToList(), minIndex);
                    }
                    else
                    {
                        var found = logic.FindLinksInDocument();
                        logic.MapLinksToContentControlsInDocument(found.Values.SelectMany(l => l).ToList());
                    }

                    return Resolve<IRalreLinDocument>().CurrentDocument.Links.Select(l => l.ContentControl.Range.Text + " " + l.Nro).ToArray();
                }
                finally
                {
                    Settings.Default.LexApiUrl = previous;
                }
            }
        }

        [Fact]
        public void ReferencesInTheDocumentBecomeLinksCheckedInLex()
        {
            var document = NewDocument(Citations);

            var links = FindLinks(false);

            Assert.Equal(new[] { "art. 5 ust. 1 17100001", "art. 3 17100002", "I CSK 12/20 17200001" }, links);
            Assert.Equal(new[] { "art. 5 ust. 1", "Dz. U. z 2020 r. poz. 1740", "art. 3", "Dz. U. z 1997 r. Nr 98, poz. 602", "I CSK 12/20" },
                document.ContentControls.Select(c => c.Range.Text));
            Assert.Equal(Citations + "\r", Text(document));
        }

        [Fact]
        public void OnlyTheReferencesInTheSelectionAreLinkedAndItsMarkersLeave()
        {
            var document = NewDocument(Citations);
            Find(document, "oraz art. 3 ustawy (Dz. U. z 1997 r. Nr 98, poz. 602)").Select();

            var links = FindLinks(true);

            Assert.Equal(new[] { "art. 3 17100002" }, links);
            Assert.Equal(Citations + "\r", Text(document));
            Assert.Empty(document.Bookmarks);
        }

        [Theory]
        [InlineData("ustawy (Dz. U. z 2020 r. poz. 1740)", "Dz.U.2020.1740")]
        [InlineData("ustawy (Dz.U. z 1997 r. Nr 98, poz. 602 z późn. zm.)", "Dz.U.1997.98.602")]
        [InlineData("obwieszczenia (M. P. z 2019 r. poz. 12)", "M.P.2019.12")]
        [InlineData("ustawy Dz.U.2020.1740", "Dz.U.2020.1740")]
        [InlineData("wyroku z dnia 5 listopada 2020 r., I CSK 12/20", "I CSK 12/20")]
        [InlineData("uchwały (OSNC 2005, nr 1, poz. 5)", "OSNC 2005, nr 1, poz. 5")]
        [InlineData("art. 5 ust. 1 pkt 2", null)]
        public void SignaturesAreFoundInTheirUsualForms(string text, string signature)
        {
            var document = NewDocument("Na podstawie " + text + " orzeczono.");
            var finder = Resolve<ISignaturesFinder>();

            finder.Find(document.Content);

            Assert.Equal(signature == null ? new string[0] : new[] { signature }, finder.LinksParts.Select(p => p.Signature.ToString()));
        }
    }
}
