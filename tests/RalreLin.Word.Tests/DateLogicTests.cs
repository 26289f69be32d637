/*
 * Checks IDateLogic, which keeps two dates in document variables. The document date is written as
 * dd.MM.yyyy text and read back as a nullable DateTime that is null while unset. The link-changes
 * date falls back to today's date while unset and loses its time of day. Two tests set the
 * variable directly to show which stored text the reader accepts.
 */
using System;
using System.IO;
using RalreLin.Word.Keys;
using RalreLin.Word.Logic;
using Xunit;

namespace RalreLin.Word.Tests
{
    /// <summary>
    /// The document date of the ribbon and the date links' changes were last fetched, both kept in
    /// document variables.
    /// </summary>
    public class DateLogicTests : WordTest
    {
        [Fact]
        public void TheDocumentDateIsSetKeptInTheFileAndCleared()
        {
            var document = NewDocument("Umowa");
            var logic = Resolve<IDateLogic>();
            var unset = logic.GetDocumentDate();

            // Reopen then shows the value is stored in the file, not only kept in memory.
            logic.SetDocumentDate(new DateTime(2021, 3, 5));
            Reopen(document);
            var reopened = Tuple.Create(logic.GetDocumentDateAsText(), logic.GetDocumentDate());
            // Passing null clears the date, which then reads back as an empty text and null.
            logic.SetDocumentDate(null);

            Assert.Null(unset);
            // Text form uses day.month.year with leading zeros and dots.
            Assert.Equal(Tuple.Create("05.03.2021", (DateTime?)new DateTime(2021, 3, 5)), reopened);
            Assert.Equal(Tuple.Create("", (DateTime?)null), Tuple.Create(logic.GetDocumentDateAsText(), logic.GetDocumentDate()));
        }

        [Fact]
        public void TheLinkChangesDateIsTodayUntilSet()
        {
            NewDocument();
            var logic = Resolve<IDateLogic>();
            var unset = logic.GetLinkChangesUpdateDate();

            // The time of day given here is dropped when the date is read back.
            logic.SetLinkChangesUpdateDate(new DateTime(2020, 1, 2, 13, 45, 0));

            // Nothing stored yet, so the date is today's date with no time part.
            Assert.Equal(DateTime.Now.Date, unset);
            Assert.Equal(new DateTime(2020, 1, 2), logic.GetLinkChangesUpdateDate());
        }

        [Theory]
        [InlineData("05-03-2021")]
        public void ADateStoredInAnotherFormatIsRead(string text)
        {
            // Dashes instead of dots in the stored text still parse to the same day.
            NewDocument().Variables.Add(VariableKeys.DocumentDate, text);

            Assert.Equal(new DateTime(2021, 3, 5), Resolve<IDateLogic>().GetDocumentDate());
        }

        [Fact]
        public void AStoredTextThatIsNoDateFails()
        {
            NewDocument().Variables.Add(VariableKeys.DocumentDate, "wczoraj");

            // Text that is no date is not treated as unset; reading it throws FormatException.
            Assert.Throws<FormatException>(() => Resolve<IDateLogic>().GetDocumentDate());
        }
    }
}
