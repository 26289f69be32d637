/*
 * Creates CustomXmlWrapper instances over a NetOffice Document, one for a list of dictionary words
 * and one for a list of ignored linguistic errors.
 */
using RalreLin.Common.LinguisticErrors;
using RalreLin.Word.Logic.Data;
using System.Collections.Generic;
using NetOffice.WordApi;

namespace RalreLin.Word.Logic.LinguisticErrors
{
    public interface IXmlWrappers : IRalreLinSublogic
    {
        CustomXmlWrapper<List<LinguisticErrorsDictionaryWord>> CreateErrorsXmlWrapper(Document document);
        CustomXmlWrapper<List<IgnoredLinguisticError>> CreateOnceIgnoredErrorsXmlWrapper(Document document);
    }
}
