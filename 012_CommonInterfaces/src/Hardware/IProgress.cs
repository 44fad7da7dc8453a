using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    public interface IProgress
    {
        ProgressStates ProgressState { get; set; }
        /// <summary>
        /// The member is spelled Precentage, and implementers and callers must use that exact name.
        /// </summary>
        double Precentage { get; set; }
    }
}
