/*
 * One inflected form, with a flag that marks it as a boundary character.
 */
namespace RalreLin.Common.LinkUnits
{
    public class LinkUnitInflection
    {
        public string Text { private set; get; }

        public bool Boundary { set; get; }
    }
}
