/*
 * Keeps the list of output types offered to audiometry tests; replacing the list goes through
 * SetProperty, while edits inside it do not.
 */
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;

namespace Common.Config.TestSettings.Aud.Common
{
    /// <summary>
    /// The outputs (transducers) that the audiometry tests offer.
    /// </summary>
    public class TransducerSettings : Settings
    {
        /// <summary>
        /// Starts empty rather than null, so callers can add outputs before anything is assigned.
        /// </summary>
        private ObservableCollection<OutputType> m_usedOutputs = new ObservableCollection<OutputType>();

        public ObservableCollection<OutputType> UsedOutputs
        {
            get => m_usedOutputs;
            set => SetProperty(value, ref m_usedOutputs);
        }
    }
}
