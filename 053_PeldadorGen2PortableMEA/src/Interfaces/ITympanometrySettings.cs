using WelvoVex;

namespace Peldador.Gen2.PortableMEA.Interfaces
{
    /// <summary>
    /// Read-only view, so consumers can read the evaluation settings but cannot change them through
    /// this interface.
    /// </summary>
    public interface ITympanometrySettings
    {
        /// <summary>
        /// Gets the tympanometry normality range.
        /// </summary>
        TympanometryNormalityRange NormalityRange { get; }

        /// <summary>
        /// Gets a value indicating whether to show peak evaluation
        /// </summary>
        bool ShowPeakEvaluation { get; }
    }
}
