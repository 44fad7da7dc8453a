/*
 * Simulation modes with explicit values 0 to 10; Undefined is the zero default.
 */
namespace Common.Interfaces.Enums
{
    public enum SimulationMode
    {
        Undefined = 0,
        Mild = 1,
        Moderate = 2,
        Normal = 3,
        Pronounced = 4,
        Aggressive = 5,
        Speech = 6,
        ConstantLevel = 7,
        Static = 8,
        DynamicContinuous = 9,
        DynamicPeriodic = 10
    }
}
