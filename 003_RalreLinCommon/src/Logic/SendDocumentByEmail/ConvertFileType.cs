namespace RalreLin.Common.Logic.SendDocumentByEmail
{
    /// <summary>
    /// The format a document is fetched or saved in for sending.
    /// </summary>
    public enum ConvertFileType
    {
        Docx,
        Pdf
    }
}
