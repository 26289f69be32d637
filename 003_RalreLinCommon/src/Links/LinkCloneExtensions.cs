namespace RalreLin.Common.Links;

public static class LinkCloneExtensions
{
    /// <summary>
    /// A copy of the link of the link's own type (see Link.CloneLink).
    /// </summary>
    public static T Clone<T>(this T link) where T : Link
    {
        return (T)link.CloneLink();
    }
}
