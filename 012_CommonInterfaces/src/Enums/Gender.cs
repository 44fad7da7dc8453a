/*
 * Patient gender; Unknown is zero and so the default value.
 */
namespace Common.Interfaces.Enums
{
    public enum Gender
    {
        Unknown = 0,
        Male = 1,
        Female = 2
    }
}
