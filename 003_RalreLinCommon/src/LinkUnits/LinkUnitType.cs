namespace RalreLin.Common.LinkUnits
{
    /// <summary>
    /// Levels of a reference inside an act. Each name is also a placeholder ({Artykul}, ...) and a
    /// group name in the regex that LinkUnits.CreateRegex builds, and a property of Links.LinkUnit.
    /// </summary>
    public enum LinkUnitType
    {
        Artykul,
        Paragraf,
        Ustep,
        Punkt,
        Litera
    }
}
