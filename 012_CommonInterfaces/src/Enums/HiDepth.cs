/*
 * Depth choices for the Hi settings; Undefined is the zero default.
 */
namespace Common.Interfaces.Enums
{
    public enum HiDepth
    {
        Undefined = 0,
        Standard = 1,
        Deep = 2,
        Shallow = 3
    }
}
