using Common.Config.TestSettings;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.BaseModule.ViewModels.Common
{
    /// <summary>
    /// The ear chosen in the program, shared by the modules. While both ears are disabled a
    /// single ear is kept; the default ear comes from the general settings.
    /// </summary>
    public class EarsideController : PropertyChangeHelper, IEarsideController
    {
        private Earside m_earside = DefaultEarside;
        private bool m_isBothDisabled;

        private static Earside DefaultEarside => SuiteProps.GetSetting<GeneralSettings>()?.DefaultEarside == Earside.Left ? Earside.Left : Earside.Right;

        public Earside Earside
        {
            get => m_earside;
            set
            {
                if (m_isBothDisabled && value != Earside.Left && value != Earside.Right)
                    return;
                SetProperty(value, ref m_earside);
            }
        }

        public bool IsBothDisabled
        {
            get => m_isBothDisabled;
            set
            {
                if (SetProperty(value, ref m_isBothDisabled) && value)
                    MakeSingleEarside();
            }
        }

        public void MakeSingleEarside()
        {
            if (m_earside != Earside.Left && m_earside != Earside.Right)
                Earside = DefaultEarside;
        }

        public void MakeDefaultEarside() => Earside = DefaultEarside;

        /// <summary>Switches between the ears; from both ears an active toggle goes to the default ear.</summary>
        public void Toggle(bool active)
        {
            if (m_earside == Earside.Left)
                Earside = Earside.Right;
            else if (m_earside == Earside.Right)
                Earside = Earside.Left;
            else if (active)
                Earside = DefaultEarside;
        }
    }

    /// <summary>The key modifiers the modules ask for: those of the keyboard (registered by the program).</summary>
    public class KeyboardModifierSource : IKeyboardModifierSource
    {
    }
}
