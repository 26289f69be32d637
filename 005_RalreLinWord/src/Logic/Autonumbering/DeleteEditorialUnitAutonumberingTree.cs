/*
 * Declares an empty public class with no fields or methods.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Word.Keys;
using RalreLin.Word.Logic.Data;
using RalreLin.Word.Utils;

namespace RalreLin.Word.Logic.Autonumbering
{
    public class DeleteEditorialUnitAutonumberingTree
    {
    }
}
