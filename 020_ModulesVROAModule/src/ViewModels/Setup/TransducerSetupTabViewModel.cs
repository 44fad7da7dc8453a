using System.Collections.Generic;
using System.Windows;
using Common.Config.TestSettings.Aud.Common;
using Common.Icons;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.SettingsUi;

namespace Modules.VROAModule.ViewModels.Setup
{
    /// <summary>
    /// Setup tab of the transducers the tests use: the audiometer's outputs offered, the used ones kept
    /// in the transducer settings.
    /// </summary>
    public class TransducerSetupTabViewModel : GenericSetupTabViewModel
    {
        private readonly IAudiometer m_audiometer;

        public TransducerSetupTabViewModel(TransducerSettings settings, IAudiometer audiometer, UIElement icon = null, string name = null)
            : base(name, null, icon ?? new TransducerIcon(), settings)
        {
            m_audiometer = audiometer;
        }

        /// <summary>The outputs of the audiometer; none without one.</summary>
        public IList<OutputType> AvailableOutputs => m_audiometer?.Outputs ?? new List<OutputType>();
    }
}
