/*
 * Ranks access levels from 0 to 9; Lowest and Highest alias the two ends, Restricted and Analyst.
 */
namespace Common.Interfaces.Enums
{
    public enum AccessLevel
    {
        Restricted = 0,
        User = 1,
        Administrator = 2,
        Technician = 3,
        Supervisor = 4,
        Calibrator = 5,
        Manager = 6,
        Developer = 7,
        Research = 8,
        Analyst = 9,

        Lowest = Restricted,
        Highest = Analyst
    }
}
