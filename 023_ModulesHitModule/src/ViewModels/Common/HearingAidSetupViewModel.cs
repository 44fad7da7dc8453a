using Common.Config;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.SuiteTools;

namespace Modules.HitModule.ViewModels.Common
{
    /// <summary>
    /// The hearing-aid setup tab of a module: the hearing aid under test (one for both ears), as
    /// the program's hearing-aid manager holds it.
    /// </summary>
    public class HearingAidSetupViewModel : Settings
    {
        public HearingAidSetupViewModel(string moduleName)
        {
            ModuleName = moduleName;
        }

        [DoNotShow]
        public string ModuleName { get; }

        private static HearingAidManager Manager => SuiteProps.Resolve<HearingAidManager>();

        public HearingAidSettings HearingAid
        {
            get => Manager?.LeftHearingAid;
            set
            {
                if (value == null || value == HearingAid) return;
                Manager?.SetHearingAid(Earside.Both, value);
                OnPropertyChanged(nameof(HearingAid));
            }
        }
    }
}
