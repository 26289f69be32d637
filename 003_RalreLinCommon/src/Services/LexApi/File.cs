namespace RalreLin.Common.Services.LexApi
{
    /// <summary>
    /// A document file downloaded from the Lex API.
    /// </summary>
    public class File
    {
        public string Name { get; set; }
        public byte[] Data { get; set; }
    }
}
