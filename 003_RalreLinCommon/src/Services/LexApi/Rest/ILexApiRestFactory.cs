using System.Net;
using RalreLin.Common.Links;

namespace RalreLin.Common.Services.LexApi.Rest
{
    /// <summary>
    /// Requests to the Lex API at Settings.LexApiUrl, carrying the signed-in user's token.
    /// </summary>
    public interface ILexApiRestFactory
    {
        /// <summary>
        /// POST documents/search; the caller writes the Search body.
        /// </summary>
        HttpWebRequest CreateDocumentsRequest();

        /// <summary>
        /// GET documents/events followed by parameters, a query string starting with "?".
        /// </summary>
        HttpWebRequest CreateEventsRequest(string parameters);

        /// <summary>
        /// GET documents/{nro}/docx of the link's document and version.
        /// </summary>
        HttpWebRequest CreateDocxDocumentRequest(Link link);

        /// <summary>
        /// GET documents/{nro}/pdf of the link's document and version.
        /// </summary>
        HttpWebRequest CreatePdfDocumentRequest(Link link);
    }
}
