namespace RalreLin.Word.Logic
{
    /// <summary>
    /// Marks a part that only other logic classes call; the IoC module registers each one as its
    /// interfaces.
    /// </summary>
    public interface IRalreLinSublogic
    {
    }
}
