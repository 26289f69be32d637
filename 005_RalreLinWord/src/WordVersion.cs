/*
 * Pairs Word releases with their major version numbers, which skip 13.
 */
namespace RalreLin.Word
{
    public enum WordVersion
    {
        Word2007 = 12,
        Word2010 = 14,
        Word2013 = 15,
        Word2016 = 16
    }
}
