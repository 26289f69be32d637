/*
 * Builds a new CustomXmlWrapper bound to a Word document on each call, each keyed by a
 * VariableKeys value. One holds the linguistic-errors dictionary words, and the other holds the
 * list of once-ignored errors that IgnoredBookmarks reads and overwrites.
 */
using System.Collections.Generic;
using RalreLin.Common.LinguisticErrors;
using RalreLin.Word.Enums;
using RalreLin.Word.Keys;
using RalreLin.Word.Logic.Data;
using NetOffice.OfficeApi;
using NetOffice.WordApi;

namespace RalreLin.Word.Logic.LinguisticErrors
{
    public class XmlWrappers : IXmlWrappers, IRalreLinSublogic
    {
        public CustomXmlWrapper<List<LinguisticErrorsDictionaryWord>> CreateErrorsXmlWrapper(Document document)
        {
            return new CustomXmlWrapper<List<LinguisticErrorsDictionaryWord>>(document,
                VariableKeys.LinguisticErrors);
        }

        public CustomXmlWrapper<List<IgnoredLinguisticError>> CreateOnceIgnoredErrorsXmlWrapper(Document document)
        {
            return new CustomXmlWrapper<List<IgnoredLinguisticError>>(document,
                VariableKeys.IgnoredOnceLinguisticErrors);
        }
    }
}
