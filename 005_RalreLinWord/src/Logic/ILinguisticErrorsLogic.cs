/*
 * Finds LinguisticError items and applies found and ignored lists back to the document;
 * IgnoreLinguisticError takes a single dictionary word.
 */
using System.Collections.Generic;
using RalreLin.Common.LinguisticErrors;
using RalreLin.Word.Logic.Data;

namespace RalreLin.Word.Logic
{
    public interface ILinguisticErrorsLogic : IRalreLinLogic
    {
        List<LinguisticError> FindLinguisticErrors();
        void UpdateDocument(List<LinguisticError> linguisticErrors, List<LinguisticError> ignoredLinguisticErrors);
        void IgnoreLinguisticError(LinguisticErrorsDictionaryWord wordToIgnore);
    }
}
