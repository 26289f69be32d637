/*
 * Reads template content controls, replaces them with a given list, and loads a document file
 * chosen by TemplateType.
 */
using System.Collections.Generic;
using RalreLin.Word.Logic.Data;
using RalreLin.Word.Templates;

namespace RalreLin.Word.Logic
{
    public interface ITemplateLogic : IRalreLinLogic
    {
        List<ContentControl> GetTemplateContentControls();
        void ReplaceContentControls(List<ContentControl> contentControls);
        void LoadDocumentFile(TemplateType templateType);
    }
}
