/*
 * Each case puts one citation into a sentence and expects ISignaturesFinder to report exactly that
 * signature in its normalised form, or none at all.
 */
using System.Linq;
using RalreLin.Word.Logic.Links;
using Xunit;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// Finding the signatures of acts and judgments cited in a document.
    /// </summary>
    public class FindLinksTests : WordTest
    {
        /// <summary>
        /// Journal citations collapse to dotted form, with "Nr" becoming a middle part and "z późn.
        /// zm." ignored. Court signatures and report citations are kept as written. A bare unit
        /// reference with no source gives no signature.
        /// </summary>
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

            // Scans the given range; the results are read from LinksParts afterwards.
            finder.Find(document.Content);

            Assert.Equal(signature == null ? new string[0] : new[] { signature }, finder.LinksParts.Select(p => p.Signature.ToString()));
        }
    }
}
