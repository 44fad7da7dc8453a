/*
 * Reflex outcome; the default, Undefined (0), is kept apart from NotFound (2).
 */
namespace Common.Interfaces.Enums
{
    public enum ReflexStatus
    {
        Undefined = 0,
        Found = 1,
        NotFound = 2
    }
}
