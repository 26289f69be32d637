using System.ComponentModel;

namespace RalreLin.Word.Enums
{
    public enum LinkPartType
    {
        [Description("S")] Signature = 0, //S - Signature (sygnatura | sygnatura adnotacyjna skrócona | sygnatura adnotacyjna | sygnatura ze skancalizowanego wyroku)
        [Description("U")] EditorialUnit = 1, //U - Editorial unit (jednostka redakcyjna (systemowa) JR)
        /// <summary>
        /// Shares the code "S" with Signature, so the Description code alone cannot tell these two
        /// apart.
        /// </summary>
        [Description("S")] DocumentReference = 2, //S- Document reference (odwołanie do dokumentu w treści wyroku)
        [Description("O")] Others = 3 //O - Others (inne numery [dzienniki urzednie])
    }

}
