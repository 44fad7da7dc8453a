/*
 * QuickSin severity grades, from Normal to Severe as values 1 to 4.
 */
namespace Common.Interfaces.Enums
{
    public enum QuickSinSeverity
    {
        Undefined = 0,
        Normal = 1,
        Mild = 2,
        Moderate = 3,
        Severe = 4
    }
}
