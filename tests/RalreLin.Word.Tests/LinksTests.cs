using System.Linq;
using RalreLin.Word.Logic;
using Xunit;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// Links on a document: restored on opening, removed, followed by hyperlinks to Lex, styled.
    /// </summary>
    public class LinksTests : WordTest
    {
        [Fact]
        public void SavedLinksAreRestoredOntoTheirContentControls()
        {
            var document = LinkedDocument();

            var links = Resolve<IRalreLinDocument>().CurrentDocument.Links.ToList();

            Assert.Equal(new[] { "art. 5", "art. 7" }, links.Select(l => l.ContentControl.Range.Text));
            Assert.Equal("Dz. U. z 2020 r. poz. 1740", links[0].Signature.ContentControl.Range.Text);
            Assert.Same(links[0].Signature, links[1].Signature);
        }
    }
}
