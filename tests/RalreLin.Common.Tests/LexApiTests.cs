/*
 * Runs the Lex API client from Common's container against LexStandIn, which serves the data file
 * on a loopback port. The tests check sign-in, the access check, content, file names, change
 * events, and judgment and bibliography lookups. Disposing each LexStandIn signs out and restores
 * the LexApiUrl setting, so the tests do not affect one another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using RalreLin.Common.Authentication;
using RalreLin.Common.Links;
using RalreLin.Common.Services.LexApi;
using Xunit;

namespace RalreLin.Common.Tests
{
    /// <summary>
    /// The Lex API client and the sign-in, as the container joins them, against the Lex API
    /// stand-in and its data file (stubs/LexApiServer/LexApiData.json).
    /// </summary>
    public class LexApiTests
    {
        /// <summary>
        /// These are document numbers that the tests expect the data file to hold: Act as an act
        /// with a version 2, and Judgment as the judgment that both signature searches find.
        /// </summary>
        private const string Act = "17100001";
        private const string Judgment = "17200001";

        [Fact]
        public void SignInOpensTheApiToTheUserAndSignOutClosesIt()
        {
            // The tests start without sign-in, so LogOn is the step under test.
            using (var lex = new LexStandIn(signIn: false))
            {
                lex.Authentication.LogOn(LexStandIn.Login, LexStandIn.Password);

                Assert.Equal(LexStandIn.Login, lex.Authentication.Login);
                Assert.True(lex.Authentication.HasPrivilege(Privilege.LexApi));
                Assert.NotNull(lex.Api.GetContent(Act, 2));

                // After Clear, the same content call must throw WebException rather than return
                // null.
                lex.Authentication.Clear();

                Assert.False(lex.Authentication.Authenticated);
                Assert.Throws<WebException>(() => lex.Api.GetContent(Act, 2));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AccessCheckRefusesTheSignedInUserAndOneTheApiAnswers401(bool signIn)
        {
            // Both cases expect CheckIfUserIsAuthorized to return false, whether the user is
            // signed in or not.
            using (var lex = new LexStandIn(signIn))
            {
                Assert.Equal(signIn, lex.Authentication.Authenticated);
                Assert.False(lex.Api.CheckIfUserIsAuthorized());
            }
        }

        [Theory]
        [InlineData(Act, 2, true)]
        [InlineData("16785996", 1, null)]
        public void ContentIsThatOfTheVersionAndNoneForAnUnknownDocument(string nro, long version, bool? hasArticle5A)
        {
            using (var lex = new LexStandIn())
            {
                var content = lex.Api.GetContent(nro, version);

                // For an unknown document the content is null, and the null-conditional call
                // carries that null through to match the expected null. For the act, version 2
                // must contain the element id of article 5a.
                Assert.Equal(hasArticle5A, content?.Contains("id='art(5(a))'"));
            }
        }

        [Fact]
        public void DocxAndPdfFilesOfALinkAreNamedByItsSignature()
        {
            // The file names are built from the signature's publisher, year and position, joined
            // by dots, followed by the extension.
            var link = new Link
            {
                Nro = Act,
                Version = 2,
                Signature = new LinkActSignature { Publisher = "Dz.U.", Year = "2020", Position = "1740" }
            };

            using (var lex = new LexStandIn())
            {
                var docx = lex.Api.GetDocxFile(link);
                var pdf = lex.Api.GetPdfFile(link);

                Assert.Equal("Dz.U.2020.1740.docx", docx.Name);
                Assert.Equal("Dz.U.2020.1740.pdf", pdf.Name);
            }
        }

        [Fact]
        public void ChangesSinceADateAreTheDocumentsEventsThatConcernTheLinkedUnit()
        {
            var changedUnit = new Link { Nro = Act, Unit = new LinkUnit("art(5)ust(2)") };
            var otherUnit = new Link { Nro = Act, Unit = new LinkUnit("art(1)") };

            using (var lex = new LexStandIn())
            {
                // UpdateLinksChangesData writes into the Link objects themselves, so the
                // assertions can run after the container is gone.
                lex.Api.UpdateLinksChangesData(new List<Link> { changedUnit, otherUnit }, new DateTime(2022, 1, 1), new DateTime(2022, 12, 31));
            }

            // The unit's change and the document's change of 2022-03-01; the implementing act of
            // 2023 is later than the period.
            Assert.Equal(2, changedUnit.Changes.Count);
            // The link to the other unit receives only the change that concerns the whole
            // document.
            Assert.Single(otherUnit.Changes);
            Assert.All(changedUnit.Changes.Concat(otherUnit.Changes), c => Assert.Equal(new DateTime(2022, 3, 1), c.Date));
        }

        [Theory]
        [InlineData("I CSK 12/20", null)]
        [InlineData(null, "OSNC")]
        public void JudgmentIsFoundByCaseSignatureOrByPublicationPlaceWithItsTheses(string caseSignature, string publisher)
        {
            // Case one searches by case signature alone. Case two leaves CaseSignature null and
            // sets a publication place together with the SignatureType that selects it.
            var signature = new LinkJudgmentSignature { CaseSignature = caseSignature };
            if (publisher != null)
            {
                signature.PublicationPlace = new PublicationPlace { PublisherName = publisher, Year = "2021", Issue = "6", Position = "64" };
                signature.Type = Signatures.SignatureType.OrzeczenieMiejscePublikacji;
            }

            IList<Link> links = new List<Link> { new Link { Signature = signature } };

            using (var lex = new LexStandIn())
            {
                // UpdateLinksData takes the list by ref and returns a dictionary. Its single value
                // holds the single found link, which is read from there.
                var found = lex.Api.UpdateLinksData(ref links).Values.Single().Single();

                Assert.Null(found.ErrorMessage);
                Assert.Equal(Judgment, found.Nro);
                Assert.Equal("Sądu Najwyższego", found.JudgmentHeader.Court);
                // The theses must come in this order: valid first, then repealed.
                Assert.Equal(new[] { ObjectValidityType.Valid, ObjectValidityType.Repealed }, found.Thesises.Select(t => t.Validity).ToArray());
                Assert.Contains("wymaga wykazania interesu prawnego", found.Thesises[0].Content);
            }
        }

        [Fact]
        public void AJudgmentTheSearchFindsOnlyUnderAnotherSignatureIsNotFound()
        {
            // This case signature differs from the one in the first theory case only in letter
            // case, and the result must be JudgmentNotFound rather than a match.
            IList<Link> links = new List<Link> { new Link { Signature = new LinkJudgmentSignature { CaseSignature = "I Csk 12/20" } } };

            using (var lex = new LexStandIn())
            {
                var found = lex.Api.UpdateLinksData(ref links).Values.Single().Single();

                Assert.Equal(Properties.Resources.LexApiService_ErrorMessage_JudgmentNotFound, found.ErrorMessage);
            }
        }

        [Theory]
        [InlineData("jan kowalski", "501|502")]
        [InlineData("REJESTR", "501|503")]
        [InlineData("prawo karne", "")]
        public void BibliographyEntriesMatchTheFilterByAuthorOrByTitle(string filter, string nros)
        {
            using (var lex = new LexStandIn())
            {
                // The filter matches author or title without regard to letter case, as the
                // upper-case "REJESTR" case shows. No match gives an empty list, which joins to
                // "". The numbers are sorted, so the order of the results does not matter.
                var entries = lex.Api.GetBibliographyEntries(filter);

                Assert.Equal(nros, string.Join("|", entries.Select(e => e.Nro).OrderBy(n => n)));
            }
        }
    }
}
