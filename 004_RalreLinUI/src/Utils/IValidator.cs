/*
 * Validates a value against an object and returns a string. Both type parameters are
 * contravariant, so a validator written for base types can serve derived ones.
 */
namespace RalreLin.UI.Utils
{
    public interface IValidator<in T, in TU>
    {
        string Validate(T obj, TU value);
    }
}
