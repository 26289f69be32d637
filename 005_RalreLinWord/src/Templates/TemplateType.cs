/*
 * Enumerates the document templates that ITemplateLogic.LoadDocumentFile selects from. Each
 * carries a Polish display name in its Description attribute, covering two powers of attorney, a
 * settlement and many kinds of contract. Values are explicit and run from 1 to 29 with no gaps.
 */
using System.ComponentModel;

namespace RalreLin.Word.Templates
{
    public enum TemplateType
    {
        /// <summary>
        /// Numbering starts at 1, so an unset TemplateType field holds 0, which matches no member
        /// and is rejected by Enum.IsDefined.
        /// </summary>
        [Description("Pełnomocnictwo ogólne")]
        PelnomocnictwoOgolne = 1,

        [Description("Pełnomocnictwo szczególne")]
        PelnomocnictwoSzczegolne = 2,

        [Description("Ugoda")]
        Ugoda = 3,

        [Description("Umowa darowizny nieruchomości")]
        UmowaDarowiznyNieruchomosci = 4,

        [Description("Umowa darowizny ruchomości")]
        UmowaDarowiznyRuchomosci = 5,

        [Description("Umowa licencyjna")]
        UmowaLicencyjna = 6,

        [Description("Umowa najmu lokalu mieszkalnego")]
        UmowaNajmuLokaluMieszkalnego = 7,

        [Description("Umowa najmu lokalu użytkowego")]
        UmowaNajmuLokaluUzytkowego = 8,

        [Description("Umowa o dzieło")]
        UmowaODzielo = 9,

        [Description("Umowa o pracę")]
        UmowaOPrace = 10,

        [Description("Umowa o prowadzenie rachunku bieżącego")]
        UmowaOProwadzenieRachunkuBiezacego = 11,

        [Description("Umowa o stworzenie utworu")]
        UmowaOStworzenieUtworu = 12,

        [Description("Umowa o zakazie konkurencji")]
        UmowaOZakazieKonkurencji = 13,

        [Description("Umowa o świadczenie usług")]
        UmowaOSwiadczenieUslug = 14,

        [Description("Umowa pożyczki")]
        UmowaPozyczki = 15,

        [Description("Umowa przechowania ruchomości")]
        UmowaPrzechowaniaRuchomosci = 16,

        [Description("Umowa przedwstępna sprzedaży nieruchomości")]
        UmowaPrzedwstepnaSprzedazyNieruchomosci = 17,

        [Description("Umowa przewłaszczenia na zabezpieczenie")]
        UmowaPrzewlaszczeniaNaZabezpieczenie = 18,

        [Description("Umowa sprzedaży nieruchomości gruntowej")]
        UmowaSprzedazyNieruchomosciGruntowej = 19,

        [Description("Umowa sprzedaży nieruchomości lokalowej")]
        UmowaSprzedazyNieruchomosciLokalowej = 20,

        [Description("Umowa sprzedaży ruchomości")]
        UmowaSprzedazyRuchomosci = 21,

        /// <summary>
        /// The member name is a transliteration without Polish diacritics, and the readable text
        /// comes from Description, read through reflection or TypeDescriptor.
        /// </summary>
        [Description("Umowa sprzedaży udziałów w spółce z ograniczoną odpowiedzialnością")]
        UmowaSprzedazyUdzialowWSpolceZOgraniczonaOdpowiedzialnoscia = 22,

        [Description("Umowa spółki cywilnej")]
        UmowaSpolkiCywilnej = 23,

        [Description("Umowa spółki kapitałowej (sp. z o.o.)")]
        UmowaSpolkiKapitalowejSpZOO = 24,

        [Description("Umowa spółki osobowej (sp. j.)")]
        UmowaSpolkiOsobowejSpJ = 25,

        [Description("Umowa ustanowienia ograniczonego prawa rzeczowego")]
        UmowaUstanowieniaOgraniczonegoPrawaRzeczowego = 26,

        [Description("Umowa użyczenia")]
        UmowaUzyczenia = 27,

        [Description("Umowa zastawu rejestrowego")]
        UmowaZastawuRejestrowego = 28,

        /// <summary>
        /// Because every value is explicit, reordering members keeps each number, and a new
        /// template needs the next unused value, 30.
        /// </summary>
        [Description("Umowa zlecenia")]
        UmowaZlecenia = 29
    }
}
