/*
 * Carries an operation's current ProgressState and a completion value named Precentage, both
 * settable.
 */
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    public interface IProgress
    {
        ProgressState ProgressState { get; set; }
        double Precentage { get; set; }
    }
}
