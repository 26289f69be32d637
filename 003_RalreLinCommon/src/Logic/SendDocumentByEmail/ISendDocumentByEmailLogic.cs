using RalreLin.Common.Links;

namespace RalreLin.Common.Logic.SendDocumentByEmail
{
    /// <summary>
    /// Hands files to the system's mail client in a new message. Each call returns the Simple
    /// MAPI result: 0 sent, 1 cancelled by the user, 2 and above failed (2 also when there is
    /// no mail client).
    /// </summary>
    public interface ISendDocumentByEmailLogic
    {
        /// <summary>
        /// Downloads the link's document from Lex in the given format and attaches it.
        /// </summary>
        int SendDocumentByEmail(Link link, ConvertFileType fileType);

        /// <summary>
        /// Attaches a judgment file already written to documentPath. Throws
        /// FileNotFoundException when there is no such file.
        /// </summary>
        int SendJudgemntDocumentByEmail(string documentPath, JudgmentHeader judgmentHeader, ConvertFileType fileType);

        /// <summary>
        /// Attaches the file at path under the name fileName.
        /// </summary>
        int SendCurrentDocumentByEmail(string path, string fileName);

        /// <summary>
        /// Packs the files of a directory into one zip and sends it to recipient.
        /// </summary>
        int SendZipFileFromDirectory(string subject, string body, string directoryPath, string recipient, string senderName);
    }
}
