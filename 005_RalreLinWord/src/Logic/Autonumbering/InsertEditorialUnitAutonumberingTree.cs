/*
 * Declares an empty public class with no members or behaviour.
 */
using DocumentFormat.OpenXml.Wordprocessing;

namespace RalreLin.Word.Logic.Autonumbering
{
    public class InsertEditorialUnitAutonumberingTree
    {
    }
}
