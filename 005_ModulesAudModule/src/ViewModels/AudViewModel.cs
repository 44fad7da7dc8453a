using Modules.AudModule.ACT.ViewModels;
using Modules.AudModule.ViewModels.Ablb;
using Modules.BaseModule;

namespace Modules.AudModule.ViewModels
{
    /// <summary>
    /// View model of the audiometer module: the AUD shell of BaseAudViewModel with the module's tests.
    /// </summary>
    public class AudViewModel : BaseAudViewModel
    {
        public AudViewModel(Module module) : base(module)
        {
            ShownTestSettings = m_audSettings.ShownTestSettings;
            Tests.Add(new AblbTestViewModel(m_moduleController, this));
            Tests.Add(new ActTestViewModel(m_moduleController, this));
        }
    }
}
