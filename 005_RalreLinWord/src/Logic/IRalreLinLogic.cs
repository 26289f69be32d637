namespace RalreLin.Word.Logic
{
    /// <summary>
    /// Marks a logic class that the UI and the add-in call; the IoC module registers each one as
    /// its interfaces.
    /// </summary>
    public interface IRalreLinLogic
    {
    }
}
