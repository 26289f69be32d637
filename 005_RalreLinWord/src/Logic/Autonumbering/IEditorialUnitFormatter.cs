/*
 * Applies an editorial-unit style to one Open XML SdtElement. Style is fully qualified because the
 * imported Wordprocessing namespace also defines a Style class.
 */
using DocumentFormat.OpenXml.Wordprocessing;
using RalreLin.Common.EditorialUnits;

namespace RalreLin.Word.Logic.Autonumbering
{
    public interface IEditorialUnitFormatter : IRalreLinSublogic
    {
        void SetStyle(SdtElement contentControl, RalreLin.Common.EditorialUnits.Style style);
    }
}
