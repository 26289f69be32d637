/*
 * Declares opening a document copy and copying a template, given by path, into the current
 * document.
 */
namespace RalreLin.Word.Logic
{
    public interface IDocumentCopyLogic : IRalreLinLogic
    {
        void OpenDocumentCopy();
        void CopyTemplateToCurrentDocument(string templatePath);
    }
}
